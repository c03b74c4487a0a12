/*
 * Single config at Configs/Camera/CameraFactory naming the camera prefab that CameraFactory
 * instantiates.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Camera
{
    [Config("Configs/Camera/CameraFactory")]
    [CreateAssetMenu(fileName = "CameraFactorySettings", menuName = "Configs/Camera/CameraFactory")]
    public class CameraFactorySettings : ScriptableObject
    {
        public AssetReference Camera;
    }
}
