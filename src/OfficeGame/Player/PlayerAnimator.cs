/*
 * Holds the player's Animator, so battle mode can stop and restart it.
 */
using UnityEngine;

namespace Code.OfficeGame.Player
{
    public class PlayerAnimator : MonoBehaviour
    {
        public Animator Animator;
    }
}
