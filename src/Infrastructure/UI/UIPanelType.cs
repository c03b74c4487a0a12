/*
 * Panel kinds the UI factory can load; the only one is for battle action decisions.
 */
namespace Code.Infrastructure.UI
{
    public enum UIPanelType
    {
        BattleActionDecision    = 0
    }
}
