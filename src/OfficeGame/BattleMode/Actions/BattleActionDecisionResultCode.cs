/*
 * States of a battle action decision: decided, still deciding, or cancelled.
 */
namespace Code.OfficeGame.BattleMode.Actions
{
    public enum BattleActionDecisionResultCode
    {
        Decided         = 0,
        Deciding        = 1,
        CancelDecision  = 2
    }
}
