/*
 * Kinds of battle action; None is zero, so it is the enum's default value.
 */
namespace Code.OfficeGame.BattleMode.Actions
{
    public enum BattleActionType
    {
        None    = 0,
        Wait    = 1,
        Move    = 2
    }
}
