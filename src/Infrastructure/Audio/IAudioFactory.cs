/*
 * Audio enums and the factory contract: clips are loaded and unloaded per AudioPartition, and
 * ReferenceDictionary exposes them by partition, then by integer id.
 */
using System.Collections.Generic;
using Code.Game.OfficeGame.Entities;
using Code.Infrastructure.Generators;
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Audio
{
    [AudioMixerEnum]
    public enum AudioGroupType
    {
        Master = 0,
        SFX = 1,
        Music = 2,
        UIFX = 3
    }

    public enum AudioLODLevel
    {
        Interior = 0,
        Close = 1,
        Distant = 2,
        Far = 3
    }

    public enum AudioPartition
    {
        Music = 0,
        UI = 1,
        SFX = 2
    }

    public interface IAudioFactory
    {
        void UnloadAudioClips(AudioPartition groupPartition);
        UniTask LoadAudioClips(AudioPartition groupPartition);
        
        /// <summary>
        /// The outer key is the partition and the inner key the clip id that IAudioService calls
        /// pass.
        /// </summary>
        Dictionary<AudioPartition, Dictionary<int, AudioReference>> ReferenceDictionary { get; }
    }
}
