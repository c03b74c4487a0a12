/*
 * Acts as the Kinematic Character Controller callback object for one motor, deciding each tick's
 * rotation and velocity. SetInputs, from the player or from AI, turns raw axes into world-space
 * move and look vectors on the character's plane. The motor then calls UpdateRotation and
 * UpdateVelocity, which ease toward those vectors with exponential smoothing of the form 1 -
 * exp(-sharpness * dt). On stable ground, velocity follows the slope toward a target speed. In the
 * air, input adds capped acceleration, then gravity and drag apply. AddVelocity queues an impulse
 * that the next velocity update uses up.
 */
using System.Collections.Generic;
using Alchemy.Inspector;
using KinematicCharacterController;
using Unity.VisualScripting;
using UnityEngine;

namespace Code.Game.Gameplay.Player
{
    public class MovementController : MonoBehaviour, ICharacterController
    {
        public KinematicCharacterMotor Motor;

        /// <summary>
        /// While true, UpdateVelocity returns straight away, so the motor keeps its current
        /// velocity and any queued AddVelocity impulse stays pending.
        /// </summary>
        [DoNotSerialize] public bool Freeze;
        
        [TabGroup("Stable Movement")]
        public float MaxStableMoveSpeed = 3f;
        [TabGroup("Stable Movement")]
        public float StableMovementSharpness = 15f;
        [TabGroup("Stable Movement")]
        public float OrientationSharpness = 10f;
        [TabGroup("Stable Movement")]
        public OrientationMethod OrientationMethod;

        [TabGroup("Air Movement")]
        public float MaxAirMoveSpeed = 15f;
        [TabGroup("Air Movement")]
        public float AirAccelerationSpeed = 15f;
        [TabGroup("Air Movement")]
        public float Drag = 0.1f;

        [TabGroup("Jumping")]
        public float BonusOrientationSharpness = 10f;
        [TabGroup("Jumping")]
        public Vector3 Gravity = new Vector3(0f, -30f, 0f);
        [TabGroup("Jumping")]
        public BonusOrientationMethod BonusOrientationMethod;
        [TabGroup("Jumping")]
        public float BonusOrientationGravitySharpness;

        [TabGroup("Misc")]
        public List<Collider> IgnoredColliders = new List<Collider>();
        
        /// <summary>
        /// World-space move direction whose length is the input strength from 0 to 1 for player
        /// input; AI input stores its vector without clamping.
        /// </summary>
        private Vector3 _moveInputVector;
        /// <summary>
        /// Target facing direction; a zero vector makes UpdateRotation leave the motor's facing
        /// unchanged.
        /// </summary>
        private Vector3 _lookInputVector;
        private Quaternion _tmpTransientRot;

        private LitMotion.MotionHandle _crouchTransition;

        /// <summary>
        /// Sum of AddVelocity calls since the last UpdateVelocity; it is applied once and then
        /// cleared.
        /// </summary>
        private Vector3 _internalVelocityAdd = Vector3.zero;

        /// <summary>
        /// Registering this component as the motor's controller is what makes the motor call the
        /// update methods below.
        /// </summary>
        private void Awake()
        {
            // Handle initial state
            Motor.CharacterController = this;
        }

        /// <summary>
        /// Clamping to length 1 keeps diagonals from being faster: input (1, 1) has length 1.414
        /// and becomes about (0.707, 0.707), while (0.5, 0) is left as it is.
        /// </summary>
        public void SetInputs(ref PlayerCharacterInputs inputs)
        {
            // Clamp input
            Vector3 moveInputVector =
                Vector3.ClampMagnitude(new Vector3(inputs.MoveAxisRight, 0f, inputs.MoveAxisForward), 1f);

            // Calculate camera direction and rotation on the character plane
            Vector3 cameraPlanarDirection = Vector3.ProjectOnPlane(
                    inputs.CameraRotation * Vector3.forward,
                    Motor.CharacterUp)
                .normalized;
            // When the camera looks straight along the character's up axis, its forward vector
            // projects to zero. The camera's up vector then lies flat and is used as the heading
            // instead.
            if (cameraPlanarDirection.sqrMagnitude == 0f)
            {
                cameraPlanarDirection = Vector3.ProjectOnPlane(
                        inputs.CameraRotation * Vector3.up,
                        Motor.CharacterUp)
                    .normalized;
            }

            Quaternion cameraPlanarRotation = Quaternion.LookRotation(cameraPlanarDirection, Motor.CharacterUp);

            // Move and look inputs
            _moveInputVector = cameraPlanarRotation * moveInputVector;

            // TowardsMovement with no input gives a zero look vector, so the character keeps its
            // last facing instead of snapping.
            switch (OrientationMethod)
            {
                case OrientationMethod.TowardsCamera:
                    _lookInputVector = cameraPlanarDirection;
                    break;
                case OrientationMethod.TowardsMovement:
                    _lookInputVector = _moveInputVector.normalized;
                    break;
            }
        }
        
        /// <summary>
        /// AI inputs give a look rotation and a move vector that is already in world space; only
        /// the look vector is flattened onto the character plane.
        /// </summary>
        public void SetInputs(ref AICharacterInputs inputs)
        {
            // Ideally, only do this if your AI character can't be sliding on walls
            Vector3 lookDirection;

            // Calculate the planar direction on the character plane
            lookDirection = Vector3.ProjectOnPlane(
                    inputs.Look * Vector3.forward, 
                    Motor.CharacterUp)
                .normalized;

            // If the resulting direction is zero, use the up vector projected on the character plane
            if (lookDirection.sqrMagnitude == 0f)
            {
                lookDirection = Vector3.ProjectOnPlane(
                        inputs.Look * Vector3.up, 
                        Motor.CharacterUp)
                    .normalized;
            }
            
            // Move and look inputs
            _moveInputVector = inputs.MoveVector;
            _lookInputVector = lookDirection;
        }

        public void BeforeCharacterUpdate(float deltaTime)
        {
        }

        public void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
        {
            // Slerp factor 1 - exp(-sharpness * dt) does not depend on frame rate: with sharpness
            // 10 and dt 0.02 it is about 0.18 of the remaining angle per tick.
            if (_lookInputVector.sqrMagnitude > 0f && OrientationSharpness > 0f)
            {
                // Smoothly interpolate from current to target look direction
                Vector3 smoothedLookInputDirection = Vector3.Slerp(Motor.CharacterForward, _lookInputVector,
                        1 - Mathf.Exp(-OrientationSharpness * deltaTime))
                    .normalized;

                // Set the current rotation (which will be used by the KinematicCharacterMotor)
                currentRotation = Quaternion.LookRotation(smoothedLookInputDirection, Motor.CharacterUp);
            }

            // Taken after the look rotation above, so the up-axis adjustment that follows builds
            // on the new facing.
            Vector3 currentUp = (currentRotation * Vector3.up);
            // With the default gravity (0, -30, 0), -Gravity.normalized is world up, so this
            // branch levels the character.
            if(BonusOrientationMethod == BonusOrientationMethod.TowardsGravity)
            {
                // Rotate from current up to invert gravity
                Vector3 smoothedGravityDir = Vector3.Slerp(currentUp, -Gravity.normalized, 1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime));
                currentRotation = Quaternion.FromToRotation(currentUp, smoothedGravityDir) * currentRotation;
            }
            else if (BonusOrientationMethod == BonusOrientationMethod.TowardsGroundSlopeAndGravity)
            {
                if (Motor.GroundingStatus.IsStableOnGround)
                {
                    // The bottom hemisphere center is saved before rotating, so the capsule can be
                    // moved afterward to pivot around its base instead of its origin.
                    Vector3 initialCharacterBottomHemiCenter = Motor.TransientPosition + (currentUp * Motor.Capsule.radius);

                    Vector3 smoothedGroundNormal =
                        Vector3.Slerp(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal,
                        1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime));
                    currentRotation = Quaternion.FromToRotation(currentUp, smoothedGroundNormal) * currentRotation;

                    // Move the position to create a rotation around the bottom hemi center instead of around the pivot
                    Motor.SetTransientPosition(initialCharacterBottomHemiCenter + (currentRotation * Vector3.down * Motor.Capsule.radius));
                }
                else
                {
                    // This branch writes 0.01 into the public field on every airborne tick, so the
                    // rate becomes BonusOrientationSharpness times dt times 0.01. With 10 and 0.02
                    // that is about 0.002 per tick, and the up axis turns only slowly toward the
                    // velocity direction.
                    BonusOrientationGravitySharpness = 0.01f;
                    Vector3 smoothedGravityDir = Vector3.Slerp(currentUp, Motor.Velocity.normalized, 1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime * BonusOrientationGravitySharpness));
                    currentRotation = Quaternion.FromToRotation(currentUp, smoothedGravityDir) * currentRotation;
                }
            }
            else
            {
                // For any other bonus method the up axis eases back toward world up, no matter
                // what Gravity is.
                Vector3 smoothedGravityDir = Vector3.Slerp(currentUp, Vector3.up, 1 - Mathf.Exp(-BonusOrientationSharpness * deltaTime));
                currentRotation = Quaternion.FromToRotation(currentUp, smoothedGravityDir) * currentRotation;
            }
        }

        public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            if (Freeze)
                return;
            
            // On stable ground, velocity is rebuilt along the slope toward a target speed.
            // Otherwise, air control, gravity and drag are applied to the existing velocity.
            if (Motor.GroundingStatus.IsStableOnGround)
            {
                float currentVelocityMagnitude = currentVelocity.magnitude;

                Vector3 effectiveGroundNormal = Motor.GroundingStatus.GroundNormal;
                
                // Reorient velocity on slope
                currentVelocity = Motor.GetDirectionTangentToSurface(currentVelocity, effectiveGroundNormal) *
                                  currentVelocityMagnitude;

                // Calculate target velocity
                Vector3 inputRight = Vector3.Cross(_moveInputVector, Motor.CharacterUp);
                // The cross of the ground normal with input-right gives the input direction along
                // the slope. Its length is input strength times MaxStableMoveSpeed, so full input
                // aims for 3 m/s by default.
                Vector3 reorientedInput = Vector3.Cross(effectiveGroundNormal, inputRight).normalized *
                                          _moveInputVector.magnitude * MaxStableMoveSpeed;
                Vector3 targetMovementVelocity = reorientedInput;

                // Smooth movement Velocity
                currentVelocity = Vector3.Lerp(currentVelocity, targetMovementVelocity,
                    1 - Mathf.Exp(-StableMovementSharpness * deltaTime));
            }
            else
            {
                // Add move input
                if (_moveInputVector.sqrMagnitude > 0f)
                {
                    // With AirAccelerationSpeed 15 and dt 0.02, full input adds 0.3 m/s per tick
                    // before the caps below.
                    Vector3 addedVelocity = _moveInputVector * (AirAccelerationSpeed * deltaTime);

                    Vector3 currentVelocityOnInputsPlane =
                        Vector3.ProjectOnPlane(currentVelocity, Motor.CharacterUp);

                    // Limit air velocity from inputs
                    if (currentVelocityOnInputsPlane.magnitude < MaxAirMoveSpeed)
                    {
                        // clamp addedVel to make total vel not exceed max vel on inputs plane
                        Vector3 newTotal = Vector3.ClampMagnitude(currentVelocityOnInputsPlane + addedVelocity,
                            MaxAirMoveSpeed);
                        // The added part is trimmed so that planar speed stops at the cap. At 14.9
                        // m/s forward plus 0.3 forward, the total would be 15.2; it clamps to 15,
                        // so only 0.1 is added.
                        addedVelocity = newTotal - currentVelocityOnInputsPlane;
                    }
                    else
                    {
                        // Make sure added vel doesn't go in the direction of the already-exceeding velocity
                        if (Vector3.Dot(currentVelocityOnInputsPlane, addedVelocity) > 0f)
                        {
                            // At or above the cap, only the part of the input that is not along
                            // the current planar velocity is kept, so steering still works but
                            // speed is not raised.
                            addedVelocity = Vector3.ProjectOnPlane(addedVelocity, currentVelocityOnInputsPlane.normalized);
                        }
                    }
                    // Prevent air-climbing sloped walls
                    if (Motor.GroundingStatus.FoundAnyGround)
                    {
                        // FoundAnyGround without stable ground means the character touches a
                        // surface too steep to stand on. Input that would push further along the
                        // combined velocity is handled below.
                        if (Vector3.Dot(currentVelocity + addedVelocity, addedVelocity) > 0f)
                        {
                            // The double cross gives the slope's horizontal outward normal.
                            // Projecting it out of the added velocity removes the part that would
                            // push up the wall.
                            Vector3 perpenticularObstructionNormal = Vector3.Cross(
                                    Vector3.Cross(Motor.CharacterUp, Motor.GroundingStatus.GroundNormal),
                                    Motor.CharacterUp)
                                .normalized;
                            addedVelocity = Vector3.ProjectOnPlane(addedVelocity, perpenticularObstructionNormal);
                        }

                    }
                    
                    // Apply added velocity
                    currentVelocity += addedVelocity;
                }

                // Gravity
                currentVelocity += Gravity * deltaTime;

                // Drag
                currentVelocity *= (1f / (1f + (Drag * deltaTime)));
            }
            
            // Runs after both ground and air handling, so a queued impulse is added on top of the
            // smoothed or accelerated velocity and is not eased in.
            if(_internalVelocityAdd.sqrMagnitude > 0f)
            {
                currentVelocity += _internalVelocityAdd;
                _internalVelocityAdd = Vector3.zero;
            }
        }

        public void AfterCharacterUpdate(float deltaTime)
        {
        }

        /// <summary>
        /// Compares this tick's grounding with the previous one, so each hook runs once per change:
        /// on landing or on leaving stable ground.
        /// </summary>
        public void PostGroundingUpdate(float deltaTime)
        {
            // Handle landing and leaving ground
            if (Motor.GroundingStatus.IsStableOnGround && !Motor.LastGroundingStatus.IsStableOnGround)
            {
                OnLanded();
            }
            else if (!Motor.GroundingStatus.IsStableOnGround && Motor.LastGroundingStatus.IsStableOnGround)
            {
                OnLeaveStableGround();
            }
        }

        /// <summary>
        /// Colliders listed in IgnoredColliders never collide with this character; an empty list
        /// accepts everything without searching.
        /// </summary>
        public bool IsColliderValidForCollisions(Collider coll)
        {
            if (IgnoredColliders.Count == 0)
            {
                return true;
            }

            if (IgnoredColliders.Contains(coll))
            {
                return false;
            }

            return true;
        }

        public void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
            ref HitStabilityReport hitStabilityReport)
        {
        }

        public void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
            ref HitStabilityReport hitStabilityReport)
        {
        }

        /// <summary>
        /// Calls add together until the next UpdateVelocity, which applies the sum once unless
        /// Freeze is set.
        /// </summary>
        public void AddVelocity(Vector3 velocity)
        {
            _internalVelocityAdd += velocity;
        }

        public void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
            Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
        {
        }

        protected void OnLanded()
        {
        }

        protected void OnLeaveStableGround()
        {
        }

        public void OnDiscreteCollisionDetected(Collider hitCollider)
        {
        }
    }
}
