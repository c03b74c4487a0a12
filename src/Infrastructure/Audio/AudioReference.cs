// Clip config; Clips: the loaded clip, then one per AudioLODLevel.
using System.Collections.Generic;
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Audio
{
    /// <summary>
    /// Marked as a many-config: every asset with this label is loaded. Partition and id key it in
    /// AudioFactory, and Clips is filled only when its partition's clips load.
    /// </summary>
    [Config("Configs/Audio/AudioReference", true)]
    [CreateAssetMenu(fileName = "AudioReference", menuName = "Configs/Audio/AudioReference")]
    public class AudioReference : ScriptableObject
    {
        public AudioPartition partition;
        public int id;
        public AssetReference clip;
        public AssetReference[] lodClips = { };

        public List<AudioClip> Clips { get; set; }
    }
}
