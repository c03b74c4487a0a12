// Loads particle configs and a partition's pools.
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Particles
{
    /// <summary>
    /// Loads every ParticleInfo under one config label once. Then, for each partition, it loads
    /// each prefab and has the pool manager build its pool. Releasing a partition deletes those
    /// pools and frees their prefabs.
    /// </summary>
    public class ParticleLoader : IParticleLoader, IParticleLoaderInitializer
    {
        private readonly IParticlePoolManagerForFabric _pools;
        private readonly string _configsLabel;
        private AsyncOperationHandle<IList<ParticleInfo>> _configsHandle;
        private readonly Dictionary<ParticleInfo, AsyncOperationHandle<GameObject>> _prefabs = new();

        public ParticleLoader(IConfigLocator configLocator, IParticlePoolManagerForFabric pools)
        {
            _pools = pools;
            _configsLabel = configLocator.TryGetManyConfigAssetReferences<ParticleInfo>();
        }

        public async UniTask LoadConfigs()
        {
            if (!await AddressablesUtilities.CheckLabelExists(_configsLabel)) return;
            _configsHandle = Addressables.LoadAssetsAsync<ParticleInfo>(_configsLabel);
            await _configsHandle;
        }

        public async UniTask LoadParticleSystems(ParticlePartition partition)
        {
            // Nothing loads if LoadConfigs has not run or found no label, because the handle is
            // then invalid.
            if (!_configsHandle.IsValid()) return;
            // Infos whose prefab is already tracked are skipped, so calling this twice for one
            // partition builds no pool twice. Prefabs load one after another.
            foreach (var info in _configsHandle.Result.Where(c => c.partition == partition && !_prefabs.ContainsKey(c)))
            {
                var handle = _prefabs[info] = Addressables.LoadAssetAsync<GameObject>(info.prefab);
                _pools.CreatePoolOfParticles(info, (await handle).GetComponent<ParticleSystem>());
            }
        }

        public void ReleaseParticles(ParticlePartition partition)
        {
            // ToList copies the keys first, because the loop removes entries from the dictionary
            // it reads.
            foreach (var info in _prefabs.Keys.Where(i => i.partition == partition).ToList())
            {
                _pools.DeletePoolOfParticles(partition, info.id);
                Addressables.Release(_prefabs[info]);
                _prefabs.Remove(info);
            }
        }

        public void Dispose()
        {
            // Prefab handles are released per partition in ReleaseParticles, not here.
            if (_configsHandle.IsValid()) Addressables.Release(_configsHandle);
        }
    }
}
