/*
 * Loads a post-processing Volume by VolumeId, optionally under a given transform, and releases
 * loaded volumes.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.Volume
{
    using Volume = UnityEngine.Rendering.Volume;

    public interface IVolumeFactory
    {
        UniTask<Volume> LoadVolume(VolumeId volumeId, Transform transform = null);
        void ReleaseVolume(Volume volume);
    }
}
