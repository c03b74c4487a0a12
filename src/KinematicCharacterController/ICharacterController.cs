/*
 * Callbacks a character motor invokes on its controller during each update: rotation and velocity
 * are adjusted in place through ref parameters, hooks run before, during and after the update, and
 * collider hits are reported for filtering and stability decisions.
 */
using UnityEngine;

namespace KinematicCharacterController
{
    public interface ICharacterController
    {
        /// <summary>
        /// Both update calls hand back their result by writing through the ref argument rather than
        /// returning a value.
        /// </summary>
        void UpdateRotation(ref Quaternion currentRotation, float deltaTime);

        void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime);

        void BeforeCharacterUpdate(float deltaTime);

        void PostGroundingUpdate(float deltaTime);

        void AfterCharacterUpdate(float deltaTime);

        bool IsColliderValidForCollisions(Collider coll);

        void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
            ref HitStabilityReport hitStabilityReport);

        void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
            ref HitStabilityReport hitStabilityReport);

        void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint,
            Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport);

        void OnDiscreteCollisionDetected(Collider hitCollider);
    }
}
