// Plays clips in mixer groups; eases mixer parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;

namespace Code.Infrastructure.Audio
{
    /// <summary>
    /// Plays clips from partitions the factory has loaded, through a given source or one from the
    /// pool; looping plays are tracked by partition and id.
    /// </summary>
    public class AudioService : IAudioService, IAudioServiceInitializer
    {
        private readonly IAudioFactory _factory;
        private readonly IAudioSourcePool _pool;
        /// <summary>
        /// A later loop with the same partition and id replaces the stored token source.
        /// </summary>
        private readonly Dictionary<(AudioPartition, int), CancellationTokenSource> _loops = new();
        private AudioMixer _mixer;
        private AudioListener _listener;

        public AudioService(IAudioFactory factory, IAudioSourcePool pool)
        {
            _factory = factory;
            _pool = pool;
        }

        public async UniTask LoadMixerAsset()
        {
            // This must run before any play or parameter change, because both of those use _mixer.
            var config = await new SingleConfig<AudioServiceSettings>().LoadConfig();
            _mixer = await Addressables.LoadAssetAsync<AudioMixer>(config.mixer);
        }

        public void SetAudioListener(AudioListener listener) => _listener = listener;

        public UniTaskVoid PlayOneShot(AudioPartition p, int id, AudioGroupType g, Vector3 position, AudioSourceType t, AudioSource s, bool isLOD) =>
            Play(p, id, g, t, s, null, position, isLOD);

        public UniTaskVoid PlayOneShot(AudioPartition p, int id, AudioGroupType g, Transform parent, AudioSourceType t, AudioSource s) =>
            Play(p, id, g, t, s, parent);

        public UniTaskVoid PlayRepeatedly(AudioPartition p, int id, AudioGroupType g, Vector3 position, AudioSourceType t, AudioSource s,
            CancellationTokenSource cts) => Play(p, id, g, t, s, null, position, false, cts ?? new());

        public UniTaskVoid PlayRepeatedly(AudioPartition p, int id, AudioGroupType g, Transform parent, AudioSourceType t, AudioSource s,
            CancellationTokenSource cts) => Play(p, id, g, t, s, parent, default, false, cts ?? new());

        public void CancelMusic(AudioPartition partition, int id)
        {
            // Cancelling keeps the entry; ReleaseCancellationSource also disposes the source and
            // removes the entry.
            if (_loops.TryGetValue((partition, id), out var cts)) cts.Cancel();
        }

        public void ReleaseCancellationSource(AudioPartition partition, int id)
        {
            CancelMusic(partition, id);
            if (_loops.Remove((partition, id), out var cts)) cts.Dispose();
        }

        public async UniTask ApplyParameter(string effectName, float value, float time, Action callback, CancellationTokenSource cts)
        {
            _mixer.GetFloat(effectName, out var from);
            // Linear ease from the current value: going from -20 to 0 over 1 s sets -10 at t =
            // 0.5. A time of zero or less skips the loop and sets the value at once. Cancelling
            // returns with neither the final value nor the callback.
            for (var t = 0f; t < time; t += Time.deltaTime)
            {
                _mixer.SetFloat(effectName, from + (value - from) * t / time);
                await UniTask.Yield();
                if (cts?.IsCancellationRequested == true) return;
            }

            _mixer.SetFloat(effectName, value);
            callback?.Invoke();
        }

        public UniTask ChangeGroupVolume(AudioGroupType group, float value, float time, Action callback, CancellationTokenSource cts) =>
            ApplyParameter($"{group}Volume", value, time, callback, cts);

        private async UniTaskVoid Play(AudioPartition partition, int id, AudioGroupType group, AudioSourceType type, AudioSource given,
            Transform parent, Vector3 position = default, bool isLOD = false, CancellationTokenSource loop = null)
        {
            // Throws KeyNotFoundException if the partition's clips have not been loaded.
            var clips = _factory.ReferenceDictionary[partition][id].Clips;
            // Unity's bool test sends a null given source to the pool.
            var source = given ? given : _pool.GetSource(type);
            if (!given)
            {
                source.transform.SetParent(parent);
                source.transform.position = parent ? parent.position : position;
            }

            // Distance is measured only for LOD plays with a listener set. Under 5 picks index 1,
            // under 15 picks 2, under 40 picks 3, and anything else picks 4, capped at Count - 1:
            // with 3 clips, d = 20 gives 2. Non-LOD plays use index 0.
            var d = isLOD && _listener ? Vector3.Distance(_listener.transform.position, source.transform.position) : -1;
            source.clip = clips[d < 0 ? 0 : Math.Min(clips.Count - 1, d < 5 ? 1 : d < 15 ? 2 : d < 40 ? 3 : 4)];
            source.loop = loop != null;
            // With no group matching the name, the output group is null.
            source.outputAudioMixerGroup = _mixer.FindMatchingGroups(group.ToString()).FirstOrDefault();
            source.Play();
            if (loop != null) _loops[(partition, id)] = loop;

            while (source && (loop == null ? source.isPlaying : !loop.IsCancellationRequested)) await UniTask.Yield();

            if (!source) return;
            // A given source is only stopped, while a pooled source goes back to the pool.
            if (source == given) source.Stop();
            else _pool.ReleaseSource(source);
        }
    }
}
