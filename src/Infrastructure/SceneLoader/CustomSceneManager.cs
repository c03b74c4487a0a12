/*
 * Loads and unloads Addressable scenes by SceneId. Each scene's asset comes from SceneSettings
 * configs, which LoadConfigs must load first. A scene loads without activation, so its Reflex
 * container installs are queued against its handle before ActivateAsync lets the scene-loaded
 * event build the container. Handles are kept per id for GetScene and for unloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using ObservableCollections;
using Reflex.Core;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Code.Infrastructure.SceneLoader
{
    public class CustomSceneManager : ISceneLoader, ICustomSceneManagerInitializer, ISceneContainerManager
    {
        private Dictionary<SceneId, SceneSettings> _configs;
        private readonly Dictionary<SceneId, AsyncOperationHandle<SceneInstance>> _scenes = new();

        private readonly string _configsLabel;

        public ObservableDictionary<SceneId, Container> ScenesContainers { get; } = new();

        public CustomSceneManager(IConfigLocator configLocator)
        {
            _configsLabel = configLocator.TryGetManyConfigAssetReferences<SceneSettings>();
        }

        public async UniTask LoadConfigs()
        {
            if (!await AddressablesUtilities.CheckLabelExists(_configsLabel))
            {
                // With no label the map is empty, so a later LoadSceneAsync throws on the missing
                // id rather than on a null map.
                _configs = new Dictionary<SceneId, SceneSettings>();
                return;
            }

            var configs = await Addressables.LoadAssetsAsync<SceneSettings>(_configsLabel).ToUniTask();
            _configs = configs.ToDictionary(c => c.id);
        }

        public async UniTask LoadSceneAsync(SceneId id, LoadSceneMode loadMode, bool setActive = false,
            Action<Scene, ContainerBuilder> extraInstall = null,
            Action<Scene, ContainerBuilder> overrideParent = null)
        {
            var handle = Addressables.LoadSceneAsync(_configs[id].scene, loadMode, false);
            // The handle is stored before the await, so an unload of this id during loading finds
            // it. A second load of the same id replaces the stored handle.
            _scenes[id] = handle;
            var sceneInstance = await handle.ToUniTask();
            var scene = sceneInstance.Scene;

            ReflexSceneManager.PreInstallScene(scene, builder =>
            {
                extraInstall?.Invoke(scene, builder);
                // overrideParent runs after extraInstall on the same builder, so it can replace
                // the root parent set before the installs run.
                overrideParent?.Invoke(scene, builder);
            });

            await sceneInstance.ActivateAsync();
            if (setActive)
            {
                SceneManager.SetActiveScene(scene);
            }
        }

        public Scene GetScene(SceneId id) => _scenes[id].Result.Scene;

        public async UniTask UnloadSceneAsync(SceneId id)
        {
            if (_scenes.Remove(id, out var handle))
            {
                await Addressables.UnloadSceneAsync(handle).ToUniTask();
            }
        }
    }
}
