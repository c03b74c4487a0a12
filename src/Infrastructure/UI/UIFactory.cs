/*
 * Creates UI panels from addressable prefabs. LoadConfigs has to run before panels are requested.
 * It loads the panel settings found under a label into a dictionary keyed by panel type. It also
 * loads the canvas settings and builds a persistent gameplay canvas from them. LoadPanel
 * instantiates the prefab configured for a panel type under an explicit parent, the gameplay
 * canvas, or the canvas passed to SetCanvas. Dispose releases both load handles and destroys the
 * gameplay canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Code.Infrastructure.Configs;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Code.Infrastructure.UI
{
    public class UIFactory : IUIFactory, IUIFactoryInitializer
    {
        private Dictionary<UIPanelType, UIPanelSettings> _configs;

        private readonly AssetReference _canvasConfigReference;
        private readonly string _configsLabel;
        private AsyncOperationHandle<IList<UIPanelSettings>> _configsHandle;
        private AsyncOperationHandle<CanvasSettings> _canvasSettingsHandle;
        
        private CanvasSettings _canvasConfig;
        
        private GameObject _gameplayCanvas;

        public Canvas GameplayCanvas { get; private set; }
        public Canvas Canvas { get; private set; }

        public UIFactory(IConfigLocator configLocator)
        {
            // This is a label, not a single reference. If it is null, CheckLabelExists returns
            // false and no panel settings are loaded.
            _configsLabel = configLocator.TryGetManyConfigAssetReferences<UIPanelSettings>();
            _canvasConfigReference = configLocator.TryGetConfigAssetReference<CanvasSettings>();
        }

        public void SetCanvas(Canvas canvas)
        {
            Canvas = canvas;
            UnityEngine.Object.DontDestroyOnLoad(canvas.gameObject);
        }

        /// <summary>
        /// Needs both SetCanvas and LoadConfigs to have run first, since it touches both canvases.
        /// Only the main canvas gets the fixed 0.1 plane distance; the gameplay canvas keeps the
        /// configured value.
        /// </summary>
        public void SetCanvasCamera(UnityEngine.Camera camera)
        {
            Canvas.worldCamera = camera;
            Canvas.planeDistance = 0.1f;
            GameplayCanvas.worldCamera = camera;
        }

        public async UniTask<UIPanel> LoadPanel(UIPanelType panelType, bool gameplayCanvas, Transform parent = null)
        {
            // Throws KeyNotFoundException for a panel type with no settings. If the label was
            // missing, _configs is still null.
            var panelPrefab = _configs[panelType].Prefab;
            var panelGameObject =
                await Addressables.InstantiateAsync(panelPrefab, parent ? parent : gameplayCanvas ? _gameplayCanvas.transform : Canvas.transform).ToUniTask();
            // The prefab root must carry a UIPanel. The requested type is written onto it so that
            // the panel knows which settings it came from.
            var panelController = panelGameObject.GetComponent<UIPanel>();
            panelController.PanelType = panelType;
            return panelController;
        }

        public async UniTask LoadConfigs()
        {
            // A missing label only skips the panel settings; the canvas settings and the gameplay
            // canvas are still set up.
            if (await AddressablesUtilities.CheckLabelExists(_configsLabel))
            {
                await LoadPanelConfigs();
            }
            
            // The handle is kept in a field so that Dispose can release the loaded asset.
            _canvasSettingsHandle = Addressables.LoadAssetAsync<CanvasSettings>(_canvasConfigReference);
            await _canvasSettingsHandle.ToUniTask();
            _canvasConfig = _canvasSettingsHandle.Result;
            
            _gameplayCanvas = new GameObject
            {
                name = "GameplayCanvas"
            };
            UnityEngine.Object.DontDestroyOnLoad(_gameplayCanvas);
            GameplayCanvas = _gameplayCanvas.AddComponent<Canvas>();
            GameplayCanvas.renderMode = _canvasConfig.RenderMode;
            GameplayCanvas.sortingOrder = _canvasConfig.OrderInLayer;
            GameplayCanvas.planeDistance = _canvasConfig.PlaneDistance;
            // The scaler applies the configured scale mode and resolution, and the raycaster lets
            // UI elements on this canvas receive pointer events.
            var scaler = GameplayCanvas.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = _canvasConfig.ScaleMode;
            scaler.referenceResolution = new Vector2(_canvasConfig.ReferenceResolutionX, _canvasConfig.ReferenceResolutionY);
            GameplayCanvas.AddComponent<GraphicRaycaster>();
        }

        private async UniTask LoadPanelConfigs()
        {
            _configsHandle = Addressables.LoadAssetsAsync<UIPanelSettings>(_configsLabel);
            await _configsHandle.ToUniTask();
            // ToDictionary throws if two settings assets share a UIPanelType.
            _configs = _configsHandle.Result.ToDictionary(c => c.UIPanelType);
        }

        public void Dispose()
        {
            // IsValid guards handles that were never started, such as when the label was missing
            // or LoadConfigs never ran.
            if (_configsHandle.IsValid())
            {
                Addressables.Release(_configsHandle);
            }
            
            if (_canvasSettingsHandle.IsValid())
            {
                Addressables.Release(_canvasSettingsHandle);
            }
            
            if (_gameplayCanvas)
            {
                UnityEngine.Object.Destroy(_gameplayCanvas);
            }
        }
    }
}
