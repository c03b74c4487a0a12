/*
 * Camera modes passed to SwitchState: OpenMovement for testing, BattleMode for battle.
 */
namespace Code.Infrastructure.Camera
{
    public enum CameraMode
    {
        None = 0,
        OpenMovement = 1,
        BattleMode = 2
    }
}
