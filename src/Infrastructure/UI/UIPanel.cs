/*
 * Base component for panels created by UIFactory. Subclasses implement async opening and closing,
 * and Dispose releases the addressable instance of this GameObject.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;

namespace Code.Infrastructure.UI
{
    public abstract class UIPanel : UnityEngine.MonoBehaviour, IDisposable
    {
        public UIPanelType PanelType { get; set; }
        
        public abstract UniTask Open(CancellationToken cts = default);
        public abstract UniTask Close(CancellationToken cts = default);

        public void Dispose()
        {
            Addressables.ReleaseInstance(gameObject);
        }
    }
}
