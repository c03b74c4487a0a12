/*
 * Shared types for moving physics bodies: how a mover treats rigidbodies it hits, a serializable
 * pose-and-velocity snapshot of a mover, and a record of one rigidbody hit during projection.
 */
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// Settings on a physics mover define how it behaves when it hits a simulated rigidbody
    /// </summary>
    public enum RigidbodyInteractionType
    {
        /// <summary>
        /// Nothing happens
        /// </summary>
        None,

        /// <summary>
        /// It's as if the PhysicsMover has infinite mass. When hit by a character, Kinematic mover will not be affected by the hit (carrying
        /// character will still be able to step up the kinematic mover due to being carrying by mover). When hitting a dynamic simulated 
        /// rigidbody, the rigidbody will act as though it hit an immovable object
        /// </summary>
        Kinematic,

        /// <summary>
        /// Interactions with the PhysicsMover will be treated as if the mover is a dynamic rigidbody with the provided finite mass and drag
        /// </summary>
        SimulatedDynamic,
    }

    /// <summary>
    /// Linear and angular velocity are stored beside the pose, so the snapshot holds motion as well
    /// as placement.
    /// </summary>
    [System.Serializable]
    public struct PhysicsMoverState
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Velocity;
        public Vector3 AngularVelocity;
    }

    /// <summary>
    /// Describes one rigidbody contact: the body, where it was hit, the normal used for the hit,
    /// the velocity at the hit, and a stability flag.
    /// </summary>
    public struct RigidbodyProjectionHit
    {
        public Rigidbody Rigidbody;
        public Vector3 HitPoint;
        public Vector3 EffectiveHitNormal;
        public Vector3 HitVelocity;
        public bool StableOnHit;
    }
}
