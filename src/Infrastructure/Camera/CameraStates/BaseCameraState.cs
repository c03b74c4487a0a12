/*
 * Base for camera states: adds per-frame Update and LateUpdate hooks, which
 * CameraStateMachineRunner calls on whichever state is current.
 */
using Code.Infrastructure.StateMachine;

namespace Code.Infrastructure.Camera.CameraStates
{
    public abstract class BaseCameraState : BaseState<CameraMode, CameraStateMachineContext>
    {
        protected BaseCameraState(CameraStateMachineContext context) : base(context) { }

        public abstract void Update();
        public abstract void LateUpdate();
    }
}
