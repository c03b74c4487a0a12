/*
 * Tracks which location segment the player is in from trigger contacts with LocationSegmentTrigger
 * colliders, keeping the current and the previous segment.
 */
using Code.Infrastructure.Camera;
using Code.Infrastructure.SceneLoader;
using Reflex.Attributes;
using UnityEngine;

namespace Code.Game.OfficeGame.Location
{
    public class PlayerLocationChecker : MonoBehaviour
    {
        [Inject] private CameraStateMachine _cameraStateMachine;
        
        private LocationSegment _currentSegment;
        private LocationSegment _previousSegment;
        
        private void OnTriggerEnter(Collider other)
        {
            // Colliders without a LocationSegmentTrigger are ignored.
            if (!other.TryGetComponent(out LocationSegmentTrigger trigger)) return;
            
            Debug.Log("Entered " + trigger.segment.locationID);
            
            _previousSegment = _currentSegment;
            _currentSegment = trigger.segment;
        }

        /// <summary>
        /// For example, entering A then B gives current B and previous A; leaving A then changes
        /// nothing, and leaving B swaps back to current A, previous B.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (!other.TryGetComponent(out LocationSegmentTrigger trigger)) return;

            Debug.Log("Exited " + trigger.segment.locationID);

            // Only revert state if we are leaving the segment we are currently "in"
            // This prevents early segment exits from triggering late.
            if (_currentSegment == trigger.segment)
            {
                (_previousSegment, _currentSegment) = (_currentSegment, _previousSegment);
            }
        }
    }
}
