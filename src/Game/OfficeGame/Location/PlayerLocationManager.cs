/*
 * On construction, additively loads the scene for a fixed last-position record and places the
 * character motor at that record's position and rotation.
 */
using Code.Infrastructure.SceneLoader;
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Code.Game.OfficeGame.Location
{
    public struct PlayerLastPositionData
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public LocationIDs LocationID;
    }

    public enum LocationIDs
    {
        TestMiniOffice = 1,
        TestOffice = 2,
    }
    
    public class PlayerLocationManager
    {
        private ISceneLoader _sceneLoader;

        public PlayerLocationManager(ISceneLoader sceneLoader, KinematicCharacterMotor kinematicCharacterController)
        {
            _sceneLoader = sceneLoader;
            
            var data = new PlayerLastPositionData()
            {
                Position = Vector3.zero,
                Rotation = Quaternion.identity,
                LocationID = LocationIDs.TestOffice
            };

            // LocationIDs is cast straight to SceneId, so each LocationIDs number must equal the
            // matching SceneId value; TestOffice is 2.
            _sceneLoader.LoadSceneAsync((SceneId)data.LocationID, LoadSceneMode.Additive);
            kinematicCharacterController.SetPositionAndRotation(data.Position, data.Rotation);
        }
    }
}
