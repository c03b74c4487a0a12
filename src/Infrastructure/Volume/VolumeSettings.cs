/*
 * Asset describing one volume: the prefab to instantiate, the id VolumeFactory indexes it by, and
 * whether the instance persists across scene loads.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace Code.Infrastructure.Volume
{
    [Config("Configs/PostProcessing/VolumeSetting", true)]
    [CreateAssetMenu(fileName = "VolumeSettings", menuName = "Configs/PostProcessing/VolumeSetting")]
    public class VolumeSettings : ScriptableObject
    {
        public AssetReference prefab;
        public VolumeId id;
        public bool doNotDestroyOnLoad;
    }
}
