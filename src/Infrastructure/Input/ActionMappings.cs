/*
 * Names the input action maps, each with a fixed integer value.
 */
namespace Code.Infrastructure.Input
{
    public enum ActionMappings
    {
        Debug               = 0,
        OpenMovement        = 1,
        BattleMode          = 2,
        UI                  = 3,
    }
}
