/*
 * Base for battle participants. On Awake it gathers the BattleAction components on its GameObject,
 * keyed by action type. Subclasses then pick CurrentAction in DecideAction.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions
{
    public abstract class EntityTimelineActor: MonoBehaviour
    {
        public Animator animator;
        protected readonly Dictionary<BattleActionType, BattleAction> BattleActions = new();

        public BattleAction CurrentAction { get; protected set; }
        /// <summary>
        /// Counts as finished when no action has been chosen yet.
        /// </summary>
        public bool Finished => CurrentAction == null || CurrentAction.Finished;

        public abstract UniTask DecideAction(CancellationToken ctx);

        private void Awake()
        {
            foreach (var action in GetComponents<BattleAction>())
            {
                // Add throws if two BattleAction components on the object report the same
                // ActionType.
                BattleActions.Add(action.ActionType, action);
            }
        }
    }
}
