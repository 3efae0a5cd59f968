/*
 * Adds Charlie's dash and slingshot animator controls to the shared character animation, using the
 * CharlieController that Init casts from the manager's controller. OnEnable clears the slingshot
 * bool and the Dash and Slingshot triggers, so no stale trigger fires after re-enabling. View
 * direction updates are blocked while the controller is in Special or dashing. SlingshotTakeOff
 * can be called directly or as an animation event; from an event it forwards only when the clip's
 * blend weight is above 0.5.
 */
using UnityEngine;

namespace CrossingSouls.Player
{
    public class CharlieAnimation : CharacterAnimation
    {
        private CharlieController _charlieController;

        public override void Init()
        {
            base.Init();

            // A direct cast, so Init throws if the manager's controller is not a
            // CharlieController.
            _charlieController = (CharlieController)_characterManager.CharacterController;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            animator.SetBool("HookToSlingshot", false);
            animator.ResetTrigger("Dash");
            animator.ResetTrigger("Slingshot");
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
        }

        public void Dash()
        {
            animator.SetTrigger("Dash");
        }

        public override bool CharacterCanUpdateViewDirection()
        {
            bool canUpdateViewDirection = base.CharacterCanUpdateViewDirection();

            canUpdateViewDirection &= !(_charlieController.State == CSCharacterController.States.Special);
            canUpdateViewDirection &= !_charlieController.DashingMovement;

            return canUpdateViewDirection;
        }

        public void ToggleSlingshot(bool status)
        {
            animator.SetBool("HookToSlingshot", status);
        }

        public void Slingshot()
        {
            animator.SetTrigger("Slingshot");
        }

        public void SlingshotTakeOff(AnimationEvent evnt = null)
        {
            if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
            {
                _charlieController.SlingshotTakeOff();
            }
        }
    }
}
