/*
 * Camera state for CameraMode.None that does nothing each frame; its State attribute passes false
 * for the generated constructor, so the class writes its own.
 */
using Code.Infrastructure.Generators;

namespace Code.Infrastructure.Camera.CameraStates
{
    [State(typeof(CameraMode), typeof(CameraStateMachineContext), false, ManualInherit = true)]
    public class NoneCameraState : BaseCameraState
    {
        public NoneCameraState(CameraStateMachineContext context) : base(context) { }

        public override CameraMode MyState => CameraMode.None;

        public override void Update() { }
        public override void LateUpdate() { }
    }
}
