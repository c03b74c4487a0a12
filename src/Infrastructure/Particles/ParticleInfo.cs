// Particle prefab config; the pair names a pool.
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Particles
{
    [Config("Configs/Particles/ParticleInfo", true)]
    [CreateAssetMenu(fileName = "ParticleInfo", menuName = "Configs/Particles/ParticleInfo")]
    public class ParticleInfo : ScriptableObject
    {
        public ParticlePartition partition;
        /// <summary>
        /// Pools are keyed by partition and id, so a second info with the same pair replaces the
        /// first one's pool.
        /// </summary>
        public int id;
        public AssetReference prefab;
    }

    /// <summary>
    /// ParticleService takes this pair to pick the pool an effect comes from.
    /// </summary>
    public struct ParticlePartitionIDPair
    {
        public ParticlePartition Partition;
        public int ID;
    }
}
