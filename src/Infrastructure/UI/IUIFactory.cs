/*
 * Exposes two canvases and asynchronously loads a panel of a given type, with a gameplay canvas
 * flag and an optional parent.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.UI
{
    public interface IUIFactory
    {
        Canvas GameplayCanvas { get; }
        Canvas Canvas { get; }
        UniTask<UIPanel> LoadPanel(UIPanelType panelType, bool gameplayCanvas, Transform parent = null);
    }
}
