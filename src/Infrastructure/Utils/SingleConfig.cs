/*
 * Loads, on first use, the single asset of a config type through the reference given by the config
 * locator, which is resolved from the root container. The handle is cached, so repeated calls
 * share one load. Dispose releases it.
 */
using System;
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Utils
{
    public class SingleConfig<TConfig> : IDisposable where TConfig : ScriptableObject
    {
        private AsyncOperationHandle<TConfig> _configHandle;

        /// <summary>
        /// Returns null until a load has been started and has finished, so callers can read it
        /// without awaiting.
        /// </summary>
        public TConfig Config => _configHandle.IsValid() && _configHandle.IsDone ? _configHandle.Result : null;
        
        public async UniTask<TConfig> LoadConfig()
        {
            // A second call awaits the existing handle, even one still loading, instead of loading
            // again.
            if (_configHandle.IsValid()) return await _configHandle;
            
            var configLocator = Container.RootContainer.Resolve<IConfigLocator>();
            var configReference = configLocator.TryGetConfigAssetReference<TConfig>();
            _configHandle = Addressables.LoadAssetAsync<TConfig>(configReference);
            await _configHandle;
            return _configHandle.Result;
        }
        
        public void Dispose()
        {
            if (_configHandle.IsValid())
            {
                _configHandle.Release();
            }
        }
    }
}
