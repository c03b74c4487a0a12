/*
 * Declares the plain input records and orientation choices for character control:
 * AICharacterInputs carries a world move vector and a look rotation, and PlayerCharacterInputs
 * carries forward and right axis values plus the camera rotation that turns those axes into world
 * directions.
 */
using KinematicCharacterController;
using UnityEngine;
using Code.Game.Cleaning.Player;
using Code.Game.Gameplay.Player.Factory;
using Code.Game.TestingLevel;
using Cysharp.Threading.Tasks;
using R3;
using Reflex.Attributes;
using Reflex.Injectors;

namespace Code.Game.Gameplay.Player
{
    public struct AICharacterInputs
    {
        public Vector3 MoveVector;
        public Quaternion Look;
    }

    public enum OrientationMethod
    {
        TowardsCamera,
        TowardsMovement,
    }

    public enum BonusOrientationMethod
    {
        None,
        TowardsGravity,
        TowardsGroundSlopeAndGravity,
    }

    public struct PlayerCharacterInputs
    {
        public float MoveAxisForward;
        public float MoveAxisRight;
        public Quaternion CameraRotation;
    }
}
