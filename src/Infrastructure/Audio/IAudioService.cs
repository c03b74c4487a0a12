/*
 * Audio playback contract: sounds are addressed by an AudioPartition plus an integer id and routed
 * to an AudioGroupType mixer group, either at a world position or under a parent Transform. Group
 * volume and named mixer parameters change over a given time, with an optional callback and
 * cancellation source.
 */
using System;
using System.Threading;
using Code.Game.OfficeGame;
using Cysharp.Threading.Tasks;
using R3;
using UnityEngine;
using UnityEngine.Audio;

namespace Code.Infrastructure.Audio
{
    public interface IAudioService
    {
        UniTaskVoid PlayRepeatedly(AudioPartition groupPartition, int id, AudioGroupType audioGroupType, UnityEngine.Vector3 position = default,
            AudioSourceType sourceType = AudioSourceType.NoBlend, AudioSource audioSource = null, CancellationTokenSource cancellationTokenSource = null);

        /// <summary>
        /// Only this position overload of PlayOneShot takes isLOD.
        /// </summary>
        UniTaskVoid PlayOneShot(AudioPartition groupPartition, int id,
            AudioGroupType audioGroupType, UnityEngine.Vector3 position = default, AudioSourceType sourceType = AudioSourceType.NoBlend, AudioSource audioSource = null, bool isLOD = false);

        /// <summary>
        /// CancelMusic and ReleaseCancellationSource address a sound by the same partition and id
        /// pair the play methods take.
        /// </summary>
        void CancelMusic(AudioPartition groupPartition, int id);
        void ReleaseCancellationSource(AudioPartition groupPartition, int id);
        UniTask ApplyParameter(string effectName, float value, float time, Action callback = null, CancellationTokenSource cts = null);
        UniTask ChangeGroupVolume(AudioGroupType groupType, float value, float time, Action callback = null, CancellationTokenSource cts = null);
        void SetAudioListener(AudioListener listener);
        
        /// <summary>
        /// The Transform-parent overloads otherwise mirror the position overloads.
        /// </summary>
        UniTaskVoid PlayRepeatedly(AudioPartition groupPartition, int id, AudioGroupType audioGroupType, UnityEngine.Transform parent,
            AudioSourceType sourceType = AudioSourceType.NoBlend, AudioSource audioSource = null, CancellationTokenSource cancellationTokenSource = null);

        UniTaskVoid PlayOneShot(AudioPartition groupPartition, int id,
            AudioGroupType audioGroupType, Transform parent, AudioSourceType sourceType = AudioSourceType.NoBlend, AudioSource audioSource = null);
    }
}
