// Particle system pools by partition and id.
using System.Collections.Generic;
using UnityEngine;

namespace Code.Infrastructure.Particles
{
    public class ParticlePoolManager : IParticlePoolManagerForFabric, IParticlePoolManagerForService
    {
        /// <summary>
        /// The key is a ParticleInfo's partition and id. Each pool keeps the prefab to clone and a
        /// stack of inactive systems ready for reuse.
        /// </summary>
        private readonly Dictionary<(ParticlePartition, int), (ParticleSystem prefab, Stack<ParticleSystem> free)> _pools = new();

        public void CreatePoolOfParticles(ParticleInfo info, ParticleSystem prefab) => _pools[(info.partition, info.id)] = (prefab, new());

        public void DeletePoolOfParticles(ParticlePartition partition, int id)
        {
            if (!_pools.Remove((partition, id), out var pool)) return;
            foreach (var system in pool.free) Object.Destroy(system.gameObject);
        }

        public ParticleSystem GetParticleSystem(ParticlePartition partition, int id)
        {
            var (prefab, free) = _pools[(partition, id)];
            // An empty stack means every system is out, so a new clone is made and kept across
            // scene loads like the pooled ones.
            if (!free.TryPop(out var system))
            {
                system = Object.Instantiate(prefab);
                Object.DontDestroyOnLoad(system.gameObject);
            }

            system.gameObject.SetActive(true);
            return system;
        }

        public void ReleaseParticleSystem(ParticlePartition partition, int id, ParticleSystem system)
        {
            system.Stop();
            system.gameObject.SetActive(false);
            // If the pool was deleted while this system was out, it has nowhere to return to and
            // is destroyed.
            if (_pools.TryGetValue((partition, id), out var pool)) pool.free.Push(system);
            else Object.Destroy(system.gameObject);
        }
    }
}
