/*
 * Supplies a mover's goal position and rotation through out parameters, given deltaTime.
 */
using UnityEngine;

namespace KinematicCharacterController
{
    public interface IMoverController
    {
        void UpdateMovement(out Vector3 goalPosition, out Quaternion goalRotation, float deltaTime);
    }
}
