/*
 * Battle action that ends after a fixed number of ticks. DecideAction resets it and reports
 * Decided every time.
 */
using Cysharp.Threading.Tasks;

namespace Code.OfficeGame.BattleMode.Actions
{
    public class BattleActionWait : BattleAction
    {
        private int _waitFrames;
        
        public override void Tick(float tickDelta)
        {
            // Counts calls rather than elapsed time, since tickDelta is ignored.
            _waitFrames--;
            if (_waitFrames <= 0)
            {
                Finished = true;
            }
        }

        public override async UniTask<BattleActionDecisionResultCode> DecideAction()
        {
            Finished = false;
            // Starting from 120, Finished turns true on the 120th Tick call, when the count
            // reaches 0.
            _waitFrames = 120;

            return BattleActionDecisionResultCode.Decided;
        }

        public override BattleActionType ActionType => BattleActionType.Wait;
    }
}
