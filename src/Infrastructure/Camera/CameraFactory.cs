using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Code.Infrastructure.Camera
{
    public class CameraFactory : ICameraFactory
    {
        private readonly AssetReference _configReference;

        public CameraFactory(IConfigLocator configLocator)
        {
            _configReference = configLocator.TryGetConfigAssetReference<CameraFactorySettings>();
        }

        public async UniTask<CameraStateMachineContext.CameraLoadedData> CreateCameraStateMachine()
        {
            var config = await Addressables.LoadAssetAsync<CameraFactorySettings>(_configReference).ToUniTask();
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
