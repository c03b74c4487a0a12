/*
 * Runs a first-person free-look camera state and connects it to the player.
 * OpenMovementCameraState binds look input while it is active. On each LateUpdate it moves the
 * camera to its target and turns it by yaw and pitch built up from the last mouse delta.
 * PlayerCameraTarget gives its own transform to that state when it is injected.
 */
using Code.Infrastructure.Camera;
using Code.Infrastructure.Camera.CameraStates;
using Code.Infrastructure.Generators;
using Code.Infrastructure.Input;
using Cysharp.Threading.Tasks;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Game.Gameplay.Player
{
    /// <summary>
    /// Registers this class as the OpenMovement state of CameraMode within the
    /// CameraStateMachineContext machine.
    /// </summary>
    [State(typeof(CameraMode), typeof(CameraStateMachineContext), false, ManualInherit = true)]
    public class OpenMovementCameraState : BaseCameraState
    {
        private Transform _target;
        
        /// <summary>
        /// Stores yaw in x and pitch in y, in degrees. It starts at zero and is not read from the
        /// target's rotation.
        /// </summary>
        private Vector2 _rotation = Vector2.zero;
        private float _sensitivityX = 0.1f;
        private float _sensitivityY = 0.1f;
        /// <summary>
        /// Holds the last performed delta until a cancel resets it to zero, and it is applied again
        /// on every LateUpdate until then.
        /// </summary>
        private Vector2 _mouseDelta;

        public OpenMovementCameraState(CameraStateMachineContext context) : base(context)
        {
        }

        public void SetTarget(Transform target)
        {
            _target = target;
            // Snaps the camera onto the target at once. From the next LateUpdate on, the rotation
            // comes from _rotation instead of the target.
            Context.cameraLoadedData.Camera.transform.position = _target.position;
            Context.cameraLoadedData.Camera.transform.rotation = _target.rotation;
        }

        private void LookCancelled(InputAction.CallbackContext obj)
        {
            _mouseDelta = Vector2.zero;
        }

        private void LookPerformed(InputAction.CallbackContext obj)
        {
            _mouseDelta = obj.ReadValue<Vector2>();
        }

        public override CameraMode MyState => CameraMode.OpenMovement;
        
        public override UniTask EnterState()
        {
            Context.InputService.BindActionPerformed((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Watchment, LookPerformed);
            Context.InputService.BindActionCancelled((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Watchment, LookCancelled);
            return UniTask.CompletedTask;
        }
        
        public override UniTask ExitState()
        {
            Context.InputService.UnbindActionPerformed((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Watchment, LookPerformed);
            Context.InputService.UnbindActionCancelled((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Watchment, LookCancelled);
            return UniTask.CompletedTask;
        }
        
        public override void Update()
        {
        }

        public override void LateUpdate()
        {
            // LateUpdate does nothing until SetTarget has been called.
            if (_target is null)
                return;
            
            // Получаем текущую камеру
            var cam = Context.cameraLoadedData.Camera;
            Transform camTransform = cam.transform;

            // Синхронизируем позицию камеры с целью
            camTransform.position = _target.position;

            // Масштабируем
            float deltaX = _mouseDelta.x * _sensitivityX;
            // With 0.1 sensitivity, a delta of (10, 5) turns the camera 1° in yaw and -0.5° in
            // pitch.
            float deltaY = _mouseDelta.y * _sensitivityY;
            
            
            // Обновляем углы и ограничиваем Y (вертикаль)
            _rotation.x += deltaX;
            _rotation.y -= deltaY; // минус для привычного FPS-управления
            // Pitch stays within straight up and straight down, so the view cannot flip over; yaw
            // has no limit.
            _rotation.y = Mathf.Clamp(_rotation.y, -90f, 90f);

            // Применяем вращение к объекту камеры
            camTransform.localRotation = Quaternion.Euler(_rotation.y, _rotation.x, 0f);
        }
    }
    
    public class PlayerCameraTarget : MonoBehaviour
    {
        [Inject]
        private void Construct(CameraStateMachine cameraStateMachine)
        {
            // The cast succeeds only while the camera machine's current state is
            // OpenMovementCameraState; in any other state it throws InvalidCastException.
            ((OpenMovementCameraState)cameraStateMachine.CurrentBaseState).SetTarget(transform);
        }
    }
}
