/*
 * Pairs a frame number with an EntityId on the battle timeline.
 */
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Timeline
{
    public struct TimelineBattleAction
    {
        public int      Frame;
        public EntityId EntityId;
    }
}
