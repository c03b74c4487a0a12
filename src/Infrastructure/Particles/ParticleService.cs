// Emits pooled particle systems.
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.Particles
{
    public class ParticleService : IParticleService
    {
        private readonly IParticlePoolManagerForService _pools;

        public ParticleService(IParticlePoolManagerForService pools)
        {
            _pools = pools;
        }

        /// <summary>
        /// The system goes back to its pool once IsAlive turns false, after the emitted particles
        /// have all died.
        /// </summary>
        public UniTaskVoid EmitOneShot(ParticlePartitionIDPair pair, int particleCount, Vector3 position, Quaternion rotation) =>
            Emit(pair, position, rotation, s => s.Emit(particleCount), s => s.IsAlive());

        /// <summary>
        /// Plays until the token is cancelled. The system is then stopped, deactivated and returned
        /// within a frame, so its live particles vanish at once.
        /// </summary>
        public UniTaskVoid EmitTillCancelled(ParticlePartitionIDPair pair, CancellationToken token, Vector3 position, Quaternion rotation) =>
            Emit(pair, position, rotation, s => s.Play(), _ => !token.IsCancellationRequested);

        private async UniTaskVoid Emit(ParticlePartitionIDPair pair, Vector3 position, Quaternion rotation,
            Action<ParticleSystem> start, Func<ParticleSystem, bool> running)
        {
            var system = _pools.GetParticleSystem(pair.Partition, pair.ID);
            system.transform.SetPositionAndRotation(position, rotation);
            start(system);
            while (running(system)) await UniTask.Yield();
            _pools.ReleaseParticleSystem(pair.Partition, pair.ID, system);
        }
    }
}
