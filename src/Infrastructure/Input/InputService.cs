using System;
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;

namespace Code.Infrastructure.Input
{
    public class InputService : IInputService, IInputServiceInitializer
    {
        private readonly AssetReference _configReference;
        private InputActionAsset _asset;

        public InputService(IConfigLocator configLocator)
        {
            _configReference = configLocator.TryGetConfigAssetReference<InputSettings>();
        }

        public async UniTask LoadConfigs()
        {
            var config = await Addressables.LoadAssetAsync<InputSettings>(_configReference).ToUniTask();
            _asset = config.InputActions;
        }

        public void EnableMap(ActionMappings actionMap) => _asset.actionMaps[(int)actionMap].Enable();
        public void DisableMap(ActionMappings actionMap) => _asset.actionMaps[(int)actionMap].Disable();

        public void BindActionPerformed(int mapId, int actionId, Action<InputAction.CallbackContext> action) =>
            GetAction(mapId, actionId).performed += action;

        public void BindActionCancelled(int mapId, int actionId, Action<InputAction.CallbackContext> action) =>
            GetAction(mapId, actionId).canceled += action;

        public void UnbindActionPerformed(int mapId, int actionId, Action<InputAction.CallbackContext> action) =>
            GetAction(mapId, actionId).performed -= action;

        public void UnbindActionCancelled(int mapId, int actionId, Action<InputAction.CallbackContext> action) =>
            GetAction(mapId, actionId).canceled -= action;

        private InputAction GetAction(int mapId, int actionId) => _asset.actionMaps[mapId].actions[actionId];
    }
}
