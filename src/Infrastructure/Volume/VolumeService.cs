/*
 * Keeps at most one live volume per id, loading through the factory and releasing the tracked
 * instance when it is removed.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

namespace Code.Infrastructure.Volume
{
    public class VolumeService : IVolumeService
    {
        private readonly IVolumeFactory _factory;
        private readonly Dictionary<VolumeId, UnityEngine.Rendering.Volume> _loadedVolumes = new();

        public VolumeService(IVolumeFactory factory)
        {
            _factory = factory;
        }

        public async UniTask LoadVolume(VolumeId volumeId)
        {
            var volume = await _factory.LoadVolume(volumeId);
            // Add throws for an id that is already loaded.
            _loadedVolumes.Add(volumeId, volume);
        }

        public void RemoveVolume(VolumeId volumeId)
        {
            // Throws KeyNotFoundException for an id that was never loaded. The instance is
            // released before its entry is dropped.
            _factory.ReleaseVolume(_loadedVolumes[volumeId]);
            _loadedVolumes.Remove(volumeId);
        }
    }
}
