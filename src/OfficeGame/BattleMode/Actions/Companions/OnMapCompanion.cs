/*
 * Component marked as a PrefabEntity that carries no data or behavior of its own.
 */
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.Actions.Companions
{
    [PrefabEntity]
    public class OnMapCompanion: MonoBehaviour
    {
    }
}
