/*
 * App states; TestingState and BattleState switch between them through a debug toggle.
 */
namespace Code.Infrastructure.App
{
    public enum AppStates
    {
        Testing = 0,
        BattleState = 1
    }
}
