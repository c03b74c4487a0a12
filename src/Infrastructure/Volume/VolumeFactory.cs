/*
 * Creates post-processing volumes from addressable prefabs. LoadConfigs has to run first: it
 * indexes the volume settings found under a label by id, or leaves an empty index when the label
 * resolves to nothing. LoadVolume instantiates the prefab for an id, optionally under a transform,
 * and marks the object persistent when the settings ask for it. ReleaseVolume hands the instance
 * back to Addressables, and Dispose releases the settings handle.
 */
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Code.Infrastructure.Volume
{
    public class VolumeFactory : IVolumeFactory, IVolumeFactoryInitializer
    {
        private Dictionary<VolumeId, VolumeSettings> _configs;
        private AsyncOperationHandle<IList<VolumeSettings>> _configsHandle;
        
        private readonly string _configsLabel;
        
        public VolumeFactory(IConfigLocator configLocator)
        {
            _configsLabel = configLocator.TryGetManyConfigAssetReferences<VolumeSettings>();
        }

        public async UniTask LoadConfigs()
        {
            if (!await AddressablesUtilities.CheckLabelExists(_configsLabel))
            {
                // With an empty dictionary, LoadVolume fails with KeyNotFoundException rather than
                // a null reference.
                _configs = new Dictionary<VolumeId, VolumeSettings>();
                return;
            }
            
            _configsHandle = Addressables.LoadAssetsAsync<VolumeSettings>(_configsLabel);
            await _configsHandle.ToUniTask();
            // ToDictionary throws if two settings assets share an id.
            _configs = _configsHandle.Result.ToDictionary(c => c.id);
        }

        public async UniTask<UnityEngine.Rendering.Volume> LoadVolume(VolumeId volumeId, Transform transform = null)
        {
            // A null or destroyed transform counts as absent, so the prefab is instantiated at
            // scene root.
            var value = transform
                ? await Addressables
                    .InstantiateAsync(_configs[volumeId].prefab, transform).ToUniTask()
                : await Addressables
                    .InstantiateAsync(_configs[volumeId].prefab).ToUniTask();

            // The prefab root must carry a Volume component.
            var volumeComponent = value.GetComponent<UnityEngine.Rendering.Volume>();
            if (_configs[volumeId].doNotDestroyOnLoad)
            {
                Object.DontDestroyOnLoad(volumeComponent.gameObject);
            }
            
            return volumeComponent;
        }

        public void ReleaseVolume(UnityEngine.Rendering.Volume volume)
        {
            // Pairs with the InstantiateAsync call in LoadVolume, which created the instance.
            Addressables.ReleaseInstance(volume.gameObject);
        }

        public void Dispose()
        {
            if (_configsHandle.IsValid())
            {
                Addressables.Release(_configsHandle);
            }
        }
    }
}
