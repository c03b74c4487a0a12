/*
 * Camera state machine whose Camera property reads the context's loaded data, so reading it before
 * cameraLoadedData is set throws.
 */
using Code.Infrastructure.StateMachine;

namespace Code.Infrastructure.Camera
{
    public class CameraStateMachine : AbstractStateMachine<CameraMode, CameraStateMachineContext>
    {
        public UnityEngine.Camera Camera => StateMachineContext.cameraLoadedData.Camera;

        public CameraStateMachine(CameraStateMachineContext context) : base(context) { }
    }
}
