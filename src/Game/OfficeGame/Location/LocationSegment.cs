/*
 * Imports level segments and their trigger volumes from map files and links them together. The
 * preprocessor first finds the LocationSegment worldspawn component under the map's root object.
 * Then, for each trigger brush, it sets the trigger's segment and adds it to the segment's trigger
 * list. Trigger brushes are also placed on the LocationTrigger layer when imported.
 */
using System.Collections.Generic;
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    public class LocationSegment : Worldspawn
    {
        public LocationIDs locationID;
        public List<LocationSegmentTrigger> triggers = new List<LocationSegmentTrigger>();
    }

    public class LocationSegmentPreProcessor : MapProcessorBase
    {
        private LocationSegment _locationSegment;
        
        public override void ProcessWorldSpawnProperties(
            MapBsp mapBsp,
            BspEntity entity,
            GameObject rootGameObject)
        {
            // Cached for the brush pass below; each trigger brush is linked to this segment, so
            // world spawn processing has to run first.
            _locationSegment = rootGameObject.GetComponentInChildren<LocationSegment>();
        }
        
        public override void ProcessBrushEntity(
            MapBsp mapBsp,
            BspEntity entity,
            GameObject brush)
        {
            string classname = MapBspGetters.GetClassname(entity);

            // Every other brush entity class is skipped; only trigger brushes are linked to the
            // segment.
            if (classname != "func_LocationSegmentTrigger")
                return;
            
            var segmentTrigger = brush.GetComponent<LocationSegmentTrigger>();
            // The link goes both ways: the trigger knows its segment and the segment lists its
            // triggers.
            segmentTrigger.segment = _locationSegment;
            _locationSegment.triggers.Add(segmentTrigger);
        }
    }

    [BrushEntity("LocationSegmentTrigger", brushType: BrushType.Trigger)]
    public class LocationSegmentTrigger : MonoBehaviour, IOnImportFromMapEntity
    {
        public LocationSegment segment;

        public void OnImportFromMapEntity(MapBsp mapBsp, BspEntity entity)
        {
            gameObject.layer = UnityEngine.LayerMask.NameToLayer("LocationTrigger");
        }
    }
}
