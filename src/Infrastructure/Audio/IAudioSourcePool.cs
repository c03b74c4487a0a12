/*
 * Pool contract that hands out AudioSources of Full3D or NoBlend kind and takes them back.
 */
using UnityEngine;

namespace Code.Infrastructure.Audio
{
    public enum AudioSourceType
    {
        Full3D,
        NoBlend,
    }
    
    public interface IAudioSourcePool
    {
        AudioSource GetSource(AudioSourceType sourceType);
        void ReleaseSource(AudioSource source);
    }
}
