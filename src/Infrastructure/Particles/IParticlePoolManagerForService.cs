/*
 * Takes a particle system from the pool keyed by partition and id, and hands it back to that pool.
 */
using UnityEngine;

namespace Code.Infrastructure.Particles
{
    public interface IParticlePoolManagerForService
    {
        ParticleSystem GetParticleSystem(ParticlePartition partition, int id);
        void ReleaseParticleSystem(ParticlePartition partition, int id, ParticleSystem particleSystem);
    }
}
