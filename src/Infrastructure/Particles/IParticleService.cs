/*
 * Starts particle emission as UniTaskVoid, which callers cannot await: one call emits a set
 * particle count, the other keeps emitting until its token is cancelled.
 */
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

namespace Code.Infrastructure.Particles
{
    public interface IParticleService
    {
        UniTaskVoid EmitOneShot(ParticlePartitionIDPair pair, int particleCount, Vector3 position, Quaternion rotation);
        UniTaskVoid EmitTillCancelled(ParticlePartitionIDPair pair, CancellationToken token, 
                Vector3 position, Quaternion rotation);
    }
}
