/*
 * Defines the sweep states and step-handling modes used for movement, and a serializable snapshot
 * of a character motor's state.
 */
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// Specific MovementSweepState when movement hit is detected
    /// </summary>
    public enum MovementSweepState
    {
        Initial,
        AfterFirstHit,
        FoundBlockingCrease,
        FoundBlockingCorner,
    }

    /// <summary>
    /// Specific method for how to handle step detection
    /// </summary>
    public enum StepHandlingMethod
    {
        None,
        Standard,
        Extra,
    }

    /// <summary>
    /// The Serializable attribute lets Unity serialize this struct when it appears as a field of
    /// serialized objects.
    /// </summary>
    [System.Serializable]
    public struct KinematicCharacterMotorState
    {
        /// <summary>
        /// The position of the character's capsule base
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The rotation of the character
        /// </summary>
        public Quaternion Rotation;

        /// <summary>
        /// The velocity of the character
        /// </summary>
        public Vector3 BaseVelocity;

        /// <summary>
        /// Grounding flags and the transient grounding report are stored next to pose and velocity,
        /// so the snapshot covers grounding as well as motion.
        /// </summary>
        public bool MustUnground;
        public float MustUngroundTime;
        public bool LastMovementIterationFoundAnyGround;
        public CharacterTransientGroundingReport GroundingStatus;

        /// <summary>
        /// The attached rigidbody and its velocity, captured together with the rest of the state.
        /// </summary>
        public Rigidbody AttachedRigidbody;
        public Vector3 AttachedRigidbodyVelocity;
    }
}
