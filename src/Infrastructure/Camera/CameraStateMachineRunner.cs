/*
 * MonoBehaviour that forwards Unity's Update and LateUpdate to the current state when it is a
 * BaseCameraState; any other state gets no calls.
 */
using Code.Infrastructure.Camera.CameraStates;
using UnityEngine;

namespace Code.Infrastructure.Camera
{
    public class CameraStateMachineRunner : MonoBehaviour
    {
        public CameraStateMachine StateMachine;

        private void Update() => (StateMachine.CurrentBaseState as BaseCameraState)?.Update();

        private void LateUpdate() => (StateMachine.CurrentBaseState as BaseCameraState)?.LateUpdate();
    }
}
