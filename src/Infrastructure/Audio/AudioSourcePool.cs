// Audio sources pooled per AudioSourceType.
using System.Collections.Generic;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.Audio
{
    /// <summary>
    /// Keeps a stack of free sources per type; new sources come from the prefabs and persist across
    /// scene loads.
    /// </summary>
    public class AudioSourcePool : IAudioSourcePool, IAudioSourcePoolInitializer
    {
        private readonly Dictionary<AudioSourceType, (AudioSource prefab, Stack<AudioSource> free)> _pools = new();
        private readonly Dictionary<AudioSource, AudioSourceType> _types = new();

        public async UniTask LoadConfigs()
        {
            var config = await new SingleConfig<AudioServiceSettings>().LoadConfig();
            for (var i = 0; i < config.sourcePrefabs.Length; i++)
            {
                var prefab = await Addressables.LoadAssetAsync<GameObject>(config.sourcePrefabs[i]);
                // Index i becomes AudioSourceType i, so sourcePrefabs must follow the enum order.
                _pools[(AudioSourceType)i] = (prefab.GetComponent<AudioSource>(), new());
            }
        }

        public AudioSource GetSource(AudioSourceType sourceType)
        {
            var (prefab, free) = _pools[sourceType];
            if (free.TryPop(out var source)) return source;

            source = Object.Instantiate(prefab);
            Object.DontDestroyOnLoad(source.gameObject);
            _types[source] = sourceType;
            return source;
        }

        public void ReleaseSource(AudioSource source)
        {
            source.Stop();
            // A source this pool did not create is stopped but not pooled.
            if (!_types.TryGetValue(source, out var type)) return;
            // Unparenting comes first because DontDestroyOnLoad applies only to root objects; a
            // source left under a scene object would be destroyed with that scene.
            source.transform.SetParent(null);
            Object.DontDestroyOnLoad(source.gameObject);
            _pools[type].free.Push(source);
        }
    }
}
