/*
 * A ScriptableObject asset pairing a SceneId with the Addressable scene to load;
 * CustomSceneManager keys its configs by that id.
 */
using Code.Infrastructure.Generators;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.SceneLoader
{
    [Config("Configs/SceneLoader/SceneSettings", true)]
    [CreateAssetMenu(fileName = "SceneSettings", menuName = "Configs/SceneLoader/SceneSettings")]
    public class SceneSettings : ScriptableObject
    {
        public SceneId id;
        public AssetReference scene;
    }
}
