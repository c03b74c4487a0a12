/*
 * Base for scene objects that respond to Interact; the test entity logs its serialized text when
 * interacted with.
 */
using TinyGoose.Tremble;
using UnityEngine;

namespace Code.Game.OfficeGame.Entities
{
    public abstract class InteractableEntity : MonoBehaviour
    {
        public abstract void Interact();
    }

    [PrefabEntity]
    public class TestInteractableEntity : InteractableEntity
    {
        [SerializeField] 
        private string testText = "Interaction";

        public override void Interact()
        {
            Debug.Log(testText);
        }
    }
}
