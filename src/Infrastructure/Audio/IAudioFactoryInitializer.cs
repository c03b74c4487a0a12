/*
 * Declares one awaitable LoadConfigs step for setting up the audio factory.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Audio
{
    public interface IAudioFactoryInitializer
    {
        UniTask LoadConfigs();
    }
}
