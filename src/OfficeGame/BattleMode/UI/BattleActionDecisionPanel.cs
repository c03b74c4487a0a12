/*
 * Offers an actor's battle action types: Select moves the highlight, Confirm picks the highlighted one,
 * Cancel answers None. Nothing renders it yet, so it logs what it offers and highlights.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Code.Infrastructure.Input;
using Code.Infrastructure.UI;
using Code.OfficeGame.BattleMode.Actions;
using Cysharp.Threading.Tasks;
using Reflex.Core;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Code.OfficeGame.BattleMode.UI
{
    public class BattleActionDecisionPanel : UIPanel
    {
        private const int Map = (int)ActionMappings.BattleMode;

        private readonly List<BattleActionType> _types = new();
        /// <summary>
        /// The input handlers complete this with the chosen type. A fresh source is made on each
        /// Open and cleared after GetDecision returns.
        /// </summary>
        private UniTaskCompletionSource<BattleActionType> _decision;
        private IInputService _inputService;
        private int _highlighted;
        /// <summary>
        /// Tracks whether the three handlers are bound, so Open and Close never bind or unbind them
        /// twice.
        /// </summary>
        private bool _bound;

        public void SetEntityInfo(Dictionary<BattleActionType, BattleAction> actions)
        {
            _types.Clear();
            _types.AddRange(actions.Keys);
            // Reset because the new list may be shorter than the old one.
            _highlighted = 0;
        }

        public override UniTask Open(CancellationToken cts = default)
        {
            gameObject.SetActive(true);
            _decision = new UniTaskCompletionSource<BattleActionType>();
            if (!_bound) Bind(true);
            Debug.Log($"Battle actions offered: {string.Join(", ", _types)}");
            LogHighlight();
            return UniTask.CompletedTask;
        }

        public override UniTask Close(CancellationToken cts = default)
        {
            gameObject.SetActive(false);
            if (_bound) Bind(false);
            return UniTask.CompletedTask;
        }

        public async UniTask<BattleActionType> GetDecision(CancellationToken ct)
        {
            var decision = _decision ??= new UniTaskCompletionSource<BattleActionType>();
            BattleActionType result;
            // Cancelling the token completes the wait with None. Disposing the registration
            // afterwards keeps a later cancellation from touching a finished decision.
            using (ct.Register(() => decision.TrySetResult(BattleActionType.None)))
                result = await decision.Task;
            _decision = null;

            // A None caused by cancellation becomes a close and an OperationCanceledException.
            // Callers can then tell it apart from the player pressing Cancel, which returns None
            // normally.
            if (ct.IsCancellationRequested)
            {
                await Close(ct);
                throw new OperationCanceledException(ct);
            }
            return result;
        }

        private void Bind(bool bind)
        {
            _inputService ??= Container.RootContainer.Resolve<IInputService>();
            // Choosing bind or unbind once means both directions use the same three handlers with
            // the same map and action ids.
            Action<int, int, Action<InputAction.CallbackContext>> call =
                bind ? _inputService.BindActionPerformed : _inputService.UnbindActionPerformed;
            call(Map, (int)BattleModeActions.Select, OnSelect);
            call(Map, (int)BattleModeActions.Confirm, OnConfirm);
            call(Map, (int)BattleModeActions.Cancel, OnCancel);
            _bound = bind;
        }

        private void OnSelect(InputAction.CallbackContext context)
        {
            var value = context.ReadValue<Vector2>();
            // Right or down steps forward, left or up steps back. The forward test comes first, so
            // a diagonal like (-1, -1), which is both left and down, counts as forward.
            var step = value.x > 0 || value.y < 0 ? 1 : value.x < 0 || value.y > 0 ? -1 : 0;
            if (step == 0 || _types.Count == 0) return;
            // Adding the count before the modulo keeps the index non-negative. With 3 types,
            // stepping back from 0 gives (0 - 1 + 3) % 3 = 2, which wraps to the last type.
            _highlighted = (_highlighted + step + _types.Count) % _types.Count;
            LogHighlight();
        }

        private void OnConfirm(InputAction.CallbackContext context)
        {
            // Does nothing while no decision is pending or the list is empty. TrySetResult also
            // ignores any press after the first.
            if (_types.Count > 0) _decision?.TrySetResult(_types[_highlighted]);
        }

        private void OnCancel(InputAction.CallbackContext context) => _decision?.TrySetResult(BattleActionType.None);

        private void LogHighlight()
        {
            if (_types.Count > 0) Debug.Log($"Battle action highlighted: {_types[_highlighted]}");
        }
    }
}
