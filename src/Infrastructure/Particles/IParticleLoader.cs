/*
 * Loads a partition's particle systems asynchronously, releases a partition's particles, and
 * disposes the loader.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Particles
{
    public interface IParticleLoader
    {
        UniTask LoadParticleSystems(ParticlePartition partition);
        void ReleaseParticles(ParticlePartition partition);
        void Dispose();
    }
}
