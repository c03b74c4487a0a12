/*
 * Turns player move input into movement commands that are relative to the camera. Construct takes
 * the camera transform from the camera state machine and binds move-performed and move-cancelled
 * handlers. Those handlers keep the latest stick or key vector. Every frame, Update packs that
 * vector and the camera's rotation into character inputs for MovementController. OnDestroy removes
 * the same handlers.
 */
using Code.Game.Gameplay.Player;
using Code.Infrastructure.Camera;
using Code.Infrastructure.Input;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.Game.Cleaning.Player
{
    public class PlayerControlsProvider : MonoBehaviour
    {
        [SerializeField] private MovementController movementController;
        
        private IInputService _inputService;
        
        /// <summary>
        /// Holds the last performed value until a cancel resets it to zero, so a held key keeps
        /// producing the same input each frame.
        /// </summary>
        private Vector2 _movementInput;
        
        private Transform _cameraTransform;

        [Inject]
        private void Construct(IInputService inputService, CameraStateMachine cameraStateMachine)
        {
            _cameraTransform = cameraStateMachine.Camera.transform;
            
            _inputService = inputService;
            
            _inputService.BindActionPerformed((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Movement,
                MovementPerformed);
            _inputService.BindActionCancelled((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Movement,
                MovementCancelled);
        }

        private void MovementCancelled(InputAction.CallbackContext obj)
        {
            _movementInput = Vector2.zero;
        }

        private void MovementPerformed(InputAction.CallbackContext obj)
        {
            _movementInput = obj.ReadValue<Vector2>();
        }

        private void Update()
        {
            // Unity's bool check on the transform stops input from being sent when the camera was
            // never captured or has been destroyed.
            if (!_cameraTransform)
                return;
            
            // Input y maps to forward and x maps to right; the camera rotation lets
            // MovementController turn these axes into world directions.
            var characterInputs = new PlayerCharacterInputs()
            {
                MoveAxisForward = _movementInput.y,
                MoveAxisRight = _movementInput.x,
                CameraRotation = _cameraTransform.rotation,
            };

            movementController.SetInputs(ref characterInputs);
        }

        private void OnDestroy()
        {
            // Unbinds the same method groups that were bound; the delegates compare equal, so the
            // bindings made in Construct are removed.
            _inputService.UnbindActionPerformed((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Movement,
                MovementPerformed);
            _inputService.UnbindActionCancelled((int)ActionMappings.OpenMovement, (int)OpenMovementActions.Movement,
                MovementCancelled);
        }
    }
}
