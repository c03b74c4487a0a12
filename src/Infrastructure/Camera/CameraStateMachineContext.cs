/*
 * Data shared by camera states: the injected input service, plus camera data from CameraFactory
 * that is assigned without injection.
 */
using Code.Infrastructure.Input;
using Reflex.Attributes;

namespace Code.Infrastructure.Camera
{
    public class CameraStateMachineContext
    {
        public CameraLoadedData cameraLoadedData;
        [Inject] public IInputService InputService;

        public class CameraLoadedData
        {
            public UnityEngine.Camera Camera;
        }
    }
}
