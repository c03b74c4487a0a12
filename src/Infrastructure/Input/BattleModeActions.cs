/*
 * Actions of the battle mode map, each with a fixed integer value.
 */
namespace Code.Infrastructure.Input
{
    public enum BattleModeActions
    {
        Movement    = 0,
        Watchment   = 1,
        Select      = 2,
        Confirm     = 3,
        Cancel      = 4,
    }
}
