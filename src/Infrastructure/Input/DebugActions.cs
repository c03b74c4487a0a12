/*
 * Actions of the debug map; the only one toggles battle mode.
 */
namespace Code.Infrastructure.Input
{
    public enum DebugActions
    {
        ToggleBattleMode    = 0
    }
}
