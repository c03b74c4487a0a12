/*
 * Runs the battle: the actor whose turn is earliest on the timeline decides, its action is ticked once
 * a frame until it finishes, and its next turn goes to the timeline frame where it finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Code.OfficeGame.BattleMode.Actions;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Timeline
{
    public class BattleTimeline
    {
        public async UniTask RunBattleLoopAsync(List<EntityTimelineActor> actors, CancellationToken token)
        {
            if (actors.Count == 0) return;

            var frame = 0;
            var turns = actors.Select(a => new TimelineBattleAction { Frame = frame, EntityId = a.GetEntityId() }).ToList();
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var next = 0;
                    for (var i = 1; i < turns.Count; i++)
                        if (turns[i].Frame < turns[next].Frame) next = i;

                    var actor = actors[next];
                    await actor.DecideAction(token);
                    while (!actor.Finished)
                    {
                        await UniTask.Yield();
                        token.ThrowIfCancellationRequested();
                        actor.CurrentAction.Tick(Time.deltaTime);
                        frame++;
                    }

                    turns[next] = new TimelineBattleAction { Frame = frame, EntityId = turns[next].EntityId };
                }
            }
            catch (OperationCanceledException) { }
        }
    }
}
