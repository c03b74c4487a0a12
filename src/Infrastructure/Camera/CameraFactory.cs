/*
 * Builds the camera: loads CameraFactorySettings, instantiates its Camera prefab through
 * Addressables, keeps it across scene loads and returns its Camera component as loaded data. The
 * runner step needs that data already in the state machine's context, since the Camera property
 * reads it.
 */
using Code.Infrastructure.Utils;
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Code.Infrastructure.Camera
{
    public class CameraFactory : ICameraFactory
    {
        public async UniTask<CameraStateMachineContext.CameraLoadedData> CreateCameraStateMachine()
        {
            var config = await new SingleConfig<CameraFactorySettings>().LoadConfig();
            var camera = await Addressables.InstantiateAsync(config.Camera).ToUniTask();
            Object.DontDestroyOnLoad(camera);
            return new CameraStateMachineContext.CameraLoadedData { Camera = camera.GetComponent<UnityEngine.Camera>() };
        }

        public void CreateCameraStateMachineRunner(CameraStateMachine cameraStateMachine)
        {
            cameraStateMachine.Camera.gameObject.AddComponent<CameraStateMachineRunner>().StateMachine = cameraStateMachine;
        }
    }
}
