/*
 * Loads, on first use, all assets of a config type under the label given by the config locator,
 * which is resolved from the root container. The handle is cached in a field, so later calls reuse
 * it instead of loading again. Dispose releases it.
 */
using System;
using System.Collections.Generic;
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Utils
{
    public class MultipleConfig<TConfig> : IDisposable where TConfig : ScriptableObject
    {
        private AsyncOperationHandle<IList<TConfig>> _configsHandle;
        /// <summary>
        /// Reads the handle's result directly, so it only has meaning once LoadConfigs has
        /// completed.
        /// </summary>
        public IList<TConfig> Configs => _configsHandle.Result;
        
        public async UniTask<IList<TConfig>> LoadConfigs()
        {
            // A second call awaits the existing handle, even one still loading, instead of
            // starting another load.
            if (_configsHandle.IsValid()) return await _configsHandle;
            
            var configLocator = Container.RootContainer.Resolve<IConfigLocator>();
            var configsLabel = configLocator.TryGetManyConfigAssetReferences<TConfig>();
            _configsHandle = Addressables.LoadAssetsAsync<TConfig>(configsLabel);
            await _configsHandle;
            return _configsHandle.Result;
        }

        public void Dispose()
        {
            if (_configsHandle.IsValid())
            {
                _configsHandle.Release();
            }
        }
    }
}
