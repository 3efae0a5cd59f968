/*
 * Animator driver for the Big Joe character, built on CharacterAnimation. Each LateUpdate sets the
 * Grounded, Idle and VerticalVelocity parameters from the character controller's state. Public
 * methods toggle the pushing and blocking booleans, and BigJoeCombat calls the blocking ones. A
 * timed push coroutine sets _pushing, which decides Idle while the controller is in the Special
 * state.
 */
using System.Collections;
using UnityEngine;

namespace CrossingSouls.Player
{
    public class BigJoeAnimation : CharacterAnimation
    {
        #region Private variables

        private bool _pushing;

		#endregion

		#region MonoBehaviour Functions

		public override void Init()
		{
			base.Init();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Clears every push and block flag on enable, so a re-enabled character does not
			// resume mid-push or mid-block.
			animator.SetBool("Pushing", false);
			animator.SetBool("Pushing Backwards", false);

			animator.SetBool("Blocking", false);
			animator.SetBool("Blocking Charge", false);

			_pushing = false;
		}

		protected override void LateUpdate()
		{
			AnimateShadow();

			// Resting and Special count as grounded too, so the animator stays on ground
			// animations during them.
			bool grounded = _characterManager.CharacterController.State == CSCharacterController.States.Grounded || _characterManager.CharacterController.State == CSCharacterController.States.Resting || _characterManager.CharacterController.State == CSCharacterController.States.Special;
			animator.SetBool("Grounded", grounded);

			// Control animator parameters
			if (_characterManager.CharacterController.State != CSCharacterController.States.Special)
			{
				animator.SetBool("Idle", !_characterManager.CharacterController.CharacterIsMoving());
			}
			else
			{
				// Outside Special, Idle follows movement. In Special the character is not moved by
				// input, so Idle is instead the inverse of the push coroutine's flag.
				if (!_pushing)
				{
					animator.SetBool("Idle", true);
				}
				else
				{
					animator.SetBool("Idle", false);
				}
			}

			animator.SetFloat("VerticalVelocity", _realmPlayer.CSRigidbody.VerticalVelocity);

			if (CharacterCanUpdateViewDirection())
			{
				UpdateViewDirection();
			}
		}

        /// <summary>
        /// Besides the base checks, facing is frozen during Special and while combat is Blocking.
        /// </summary>
        public override bool CharacterCanUpdateViewDirection()
        {
            bool r = base.CharacterCanUpdateViewDirection();
            r &= _characterManager.CharacterController.State != CSCharacterController.States.Special;
            r &= _characterManager.CharacterCombat.State != CharacterCombat.States.Blocking;

            return r;
        }

        #endregion

        #region Public functions

        public void StartPushing()
		{
			animator.SetBool("Pushing", true);
		}

		public void FinishPushing()
		{
			animator.SetBool("Pushing", false);
		}

		/// <summary>
		/// Sets Pushing Backwards, which is separate from the Pushing flag set by StartPushing.
		/// Calls can overlap, and the first coroutine to finish clears _pushing and the flag for
		/// every push.
		/// </summary>
		public void Push(bool pushingBackwards, float seconds)
		{
			StartCoroutine(PushCoroutine(pushingBackwards, seconds));
		}

		#endregion

		#region Coroutines

		private IEnumerator PushCoroutine(bool pushingBackwards, float seconds)
		{
			_pushing = true;

			animator.SetBool("Pushing Backwards", pushingBackwards);

			// Uses scaled time, so a change in Time.timeScale stretches or shortens the push.
			yield return new WaitForSeconds(seconds);

			_pushing = false;

			animator.SetBool("Pushing Backwards", false);
		}

		#endregion

		#region Blocking

		public void StartBlocking()
		{
			animator.SetBool("Blocking", true);
		}

		public void FinishBlocking()
		{
			animator.SetBool("Blocking", false);
		}

		public void BlockingCharge()
		{
			animator.SetBool("Blocking Charge", true);
		}

		public void ResetBlockingCharge()
		{
			animator.SetBool("Blocking Charge", false);
		}

		#endregion
	}
}
