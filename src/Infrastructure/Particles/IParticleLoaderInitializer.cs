/*
 * One asynchronous step that loads the particle loader's configs.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Particles
{
    public interface IParticleLoaderInitializer
    {
        UniTask LoadConfigs();
    }
}
