/*
 * Lets the player choose a battle action through the decision panel. The outer loop opens the
 * panel with the cursor confined and waits for a choice. The inner loop closes the panel with the
 * cursor locked and asks the chosen action to decide. If that action answers CancelDecision,
 * control returns to the panel. The outer loop can end only once an action other than None is
 * held, and that action becomes CurrentAction.
 */
using System.Threading;
using Code.OfficeGame.BattleMode.UI;
using Cysharp.Threading.Tasks;
using Reflex.Attributes;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.Player
{
    public class PlayerControlledTimelineActor : EntityTimelineActor
    {
        [Inject] 
        private BattleActionDecisionPanel _battleActionDecisionPanel;
        
        public override async UniTask DecideAction(CancellationToken ctx)
        {
            var decision = BattleActionDecisionResultCode.Deciding;
            // Gives the panel this actor's available actions so that it can offer them.
            _battleActionDecisionPanel.SetEntityInfo(BattleActions);
            var decidedAction = BattleActionType.None;

            while (decidedAction == BattleActionType.None || ctx.IsCancellationRequested)
            {
                Cursor.lockState = CursorLockMode.Confined;
                await _battleActionDecisionPanel.Open(ctx);
                decidedAction = await _battleActionDecisionPanel.GetDecision(ctx);
                // Reset on every pass so that the inner loop runs again for a freshly chosen
                // action.
                decision = BattleActionDecisionResultCode.Deciding;
                while (decidedAction != BattleActionType.None && decision == BattleActionDecisionResultCode.Deciding && !ctx.IsCancellationRequested)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    await _battleActionDecisionPanel.Close(ctx);
                    // The action is looked up by the chosen type, so the panel may only offer
                    // types present in BattleActions.
                    decision = await BattleActions[decidedAction].DecideAction();
                    if (decision == BattleActionDecisionResultCode.CancelDecision)
                    {
                        // Clearing the choice ends the inner loop and sends the outer loop back to
                        // the panel.
                        decidedAction = BattleActionType.None;
                    }
                }
            }

            CurrentAction = BattleActions[decidedAction];
        }
    }
}
