/*
 * Wraps the InputActionAsset named by InputSettings; LoadConfigs must run first, since every other
 * method reads the asset. Maps and actions are addressed by index, so ActionMappings values and
 * action ids must match the order of the asset's maps and of each map's actions. Bind and Unbind
 * add or remove handlers on an action's performed and canceled events, and unbinding needs the
 * same delegate that was bound.
 */
using System;
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine.InputSystem;

namespace Code.Infrastructure.Input
{
    public class InputService : IInputService, IInputServiceInitializer
    {
        private InputActionAsset _asset;

        public async UniTask LoadConfigs()
        {
            var config = await new SingleConfig<InputSettings>().LoadConfig();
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
