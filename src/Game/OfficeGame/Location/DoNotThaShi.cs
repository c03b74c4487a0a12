/*
 * Map entity types imported from map files by Tremble. DoNotThaShi is a point entity with no
 * behaviour, and InvisibleWall is a solid brush.
 */
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    [PointEntity(capSize: 0.25f)]
    public class DoNotThaShi : MonoBehaviour
    {
    }

    [BrushEntity(brushType: BrushType.Solid)]
    public class InvisibleWall : MonoBehaviour, IOnImportFromMapEntity
    {
        public void OnImportFromMapEntity(MapBsp mapBsp, BspEntity entity)
        {
            // Puts the wall on the Environment layer when imported, so layer-based collision and
            // queries treat it as environment.
            gameObject.layer = UnityEngine.LayerMask.NameToLayer("Environment");
        }
    }
}
