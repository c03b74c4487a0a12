/*
 * Groups of particle effects, used to key loading and pooling.
 */
namespace Code.Infrastructure.Particles
{
    public enum ParticlePartition
    {
        ProjectileExplosions    = 0,
        DestroyExplosions       = 1,
    }
}
