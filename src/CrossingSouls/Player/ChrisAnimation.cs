/*
 * Drives a climbing-capable character's animator from the controller state every late frame.
 * Grounded covers both Grounded and Resting, Climbing is true while in Special, and Idle mirrors
 * whether the character is moving. OnEnable clears the climbing flag and any pending Jump or
 * Finish Climbing trigger, so a re-enabled object does not resume a climb.
 */
using UnityEngine;

namespace CrossingSouls.Player {
    public class ChrisAnimation : CharacterAnimation {
        protected override void OnEnable() {
            base.OnEnable();
            animator.SetBool("Climbing", false);
            animator.ResetTrigger("Jump");
            animator.ResetTrigger("Finish Climbing");
        }
        protected override void LateUpdate() {
            AnimateShadow();
            bool PlayerIsGrounded = _characterManager.CharacterController.State == CSCharacterController.States.Grounded ||
                                      _characterManager.CharacterController.State == CSCharacterController.States.Resting;

            animator.SetBool("Grounded", PlayerIsGrounded);
            animator.SetBool("Climbing", _characterManager.CharacterController.State == CSCharacterController.States.Special);
            animator.SetBool("Idle", !_characterManager.CharacterController.CharacterIsMoving());
            animator.SetFloat("VerticalVelocity", _realmPlayer.CSRigidbody.VerticalVelocity);
            if (CharacterCanUpdateViewDirection()) {
                UpdateViewDirection();
            }
        }

        /// <summary>
        /// Outside Special, the stored view direction drives the axes and the sprite flip is
        /// updated. While climbing, the normalized movement direction is used without flipping, so
        /// no movement gives zero axes.
        /// </summary>
        public override void UpdateViewDirection() {
            if (_characterManager.CharacterController.State != CSCharacterController.States.Special) {
                animator.SetFloat("HorizontalAxis", _realmPlayer.LastViewDirection.x);
                animator.SetFloat("VerticalAxis", _realmPlayer.LastViewDirection.y);
                UpdateFlip();
            } else {
                animator.SetFloat("HorizontalAxis", _realmPlayer.MovementDirection.normalized.x);
                animator.SetFloat("VerticalAxis", _realmPlayer.MovementDirection.normalized.y);
            }
        }

        /// <summary>
        /// Returns the finish clip's length so callers can wait for it to play out.
        /// </summary>
        public float FinishClimbing () {
            animator.SetTrigger("Finish Climbing");
            return GetAnimatorClip("ClimbingFinish").length;
        }
    }
}
