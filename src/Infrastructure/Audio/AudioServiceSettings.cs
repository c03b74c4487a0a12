// Config of the mixer and the source prefabs (by AudioSourceType).
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Audio
{
    [Config("Configs/Audio/AudioServiceSettings")]
    [CreateAssetMenu(fileName = "AudioServiceSettings", menuName = "Configs/Audio/AudioServiceSettings")]
    public class AudioServiceSettings : ScriptableObject
    {
        public AssetReference mixer;
        public AssetReference[] sourcePrefabs;
    }
}
