// Loads audio references and a partition's clips.
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Code.Infrastructure.Audio
{
    /// <summary>
    /// Loads all AudioReference configs once; then, per partition, loads their clips and keeps
    /// every handle so that unloading can release each one.
    /// </summary>
    public class AudioFactory : IAudioFactory, IAudioFactoryInitializer
    {
        /// <summary>
        /// The label comes from the AudioReference Config attribute; it is null if that attribute
        /// is not a many-config.
        /// </summary>
        private readonly string _configsLabel;
        /// <summary>
        /// Empty until LoadConfigs runs; loading a partition before that stores an empty dictionary
        /// for it.
        /// </summary>
        private IList<AudioReference> _configs = new AudioReference[0];
        private readonly Dictionary<AudioPartition, List<AsyncOperationHandle<AudioClip>>> _handles = new();

        public Dictionary<AudioPartition, Dictionary<int, AudioReference>> ReferenceDictionary { get; } = new();

        public AudioFactory(IConfigLocator configLocator)
        {
            _configsLabel = configLocator.TryGetManyConfigAssetReferences<AudioReference>();
        }

        public async UniTask LoadConfigs()
        {
            // Checking the label first leaves the configs empty, instead of failing, when no asset
            // carries it.
            if (await AddressablesUtilities.CheckLabelExists(_configsLabel))
                _configs = await Addressables.LoadAssetsAsync<AudioReference>(_configsLabel);
        }

        public async UniTask LoadAudioClips(AudioPartition partition)
        {
            if (_handles.ContainsKey(partition)) return;
            // The entry is stored before the first await, so an overlapping call for the same
            // partition returns early, before ReferenceDictionary holds that partition.
            var handles = _handles[partition] = new();
            // ToDictionary throws if two references in one partition share an id.
            var references = _configs.Where(c => c.partition == partition).ToDictionary(r => r.id);
            foreach (var reference in references.Values)
            {
                reference.Clips = new();
                // The base clip comes first, then the LOD clips in lodClips order, so Clips[0] is
                // always the full clip; each load is awaited in turn.
                foreach (var clip in reference.lodClips.Prepend(reference.clip))
                {
                    handles.Add(Addressables.LoadAssetAsync<AudioClip>(clip));
                    reference.Clips.Add(await handles[^1]);
                }
            }

            ReferenceDictionary[partition] = references;
        }

        public void UnloadAudioClips(AudioPartition partition)
        {
            // An unloaded partition is left alone. The references keep their Clips lists, while
            // the handles behind those clips are released.
            if (!_handles.Remove(partition, out var handles)) return;
            ReferenceDictionary.Remove(partition);
            handles.ForEach(h => Addressables.Release(h));
        }
    }
}
