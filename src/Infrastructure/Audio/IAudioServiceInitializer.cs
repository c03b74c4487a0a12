/*
 * Declares one awaitable LoadMixerAsset step for setting up the audio service.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Audio
{
    public interface IAudioServiceInitializer
    {
        UniTask LoadMixerAsset();
    }
}
