/*
 * One kind of battle action on an actor: decided once, then ticked frame by frame until it is Finished.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public abstract class BattleAction : MonoBehaviour
    {
        public bool Finished { get; protected set; }
        public abstract BattleActionType ActionType { get; }

        public abstract void Tick(float tickDelta);
        public abstract UniTask<BattleActionDecisionResultCode> DecideAction();
    }
}
