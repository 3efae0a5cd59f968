/*
 * Big Joe's combat state machine on top of CharacterCombat. It adds a Blocking state, entered from
 * Idle while the special-move button is held and CharacterCanBlock allows it. While blocking,
 * Blocking_LateUpdate reads the animator's current layer-0 state. In Block.Idle it drains energy
 * each frame; after the animation has played through, releasing the button fires the blocking
 * attack, and releasing earlier cancels to Idle. Block.Walking returns to Idle when its clip ends,
 * and any other animator state ends the block at once. Enter and Exit toggle BigJoeAnimation's
 * blocking flags.
 */
using UnityEngine;

namespace CrossingSouls.Player
{
    public class BigJoeCombat : CharacterCombat
    {
		#region Inspector Variables

		[Header("Block & Charge")]
		[SerializeField] private float blockChargeEnergyCost;
		/// <summary>
		/// ResetCombatStatus copies this into _blockingWaitTimer.
		/// </summary>
		[SerializeField] private float blockWaitingTime;

		#endregion

		#region Private Variables

		private float _blockingWaitTimer;

		#endregion

		#region Callbacks functions

		/// <summary>
		/// Damage resets combat only when not blocking, so a hit does not knock Big Joe out of a
		/// block.
		/// </summary>
		protected override void OnCharacterDamagedHandler(CharacterNames name, float damage)
        {
            if (State != States.Blocking)
            {
                ResetCombatStatus();
            }
        }

        #endregion

        #region MonoBehaviour Functions

        public override void Init()
        {
            base.Init();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void Awake()
        {
			base.Awake();
		}

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Every condition must hold. Energy must be strictly above zero, so an empty bar prevents
        /// blocking, and Big Joe must be the active, grounded, alive, undamaged character while the
        /// game is Playing.
        /// </summary>
        private bool CharacterCanBlock()
        {
            return
                PlayerManager.Instance.ActiveCharacter == _characterManager
                && _characterManager.canSpecialMove
                && _characterManager.CharacterHealth.CurrentEnergy > 0
                && GameManager.State == GameManager.States.Playing
                && _characterManager.CharacterController.State == CSCharacterController.States.Grounded
                && _characterManager.CharacterHealth.State == CharacterHealth.States.Alive
                && _characterManager.CharacterDamage.State == CharacterDamage.States.Normal;
        }

        private void CheckBlock()
        {
            //Input
            if (CharacterCanBlock())
			{
                // IsPressed reports a held button and is checked every Idle frame, so holding the
                // button from Idle starts a block as soon as the other conditions become true.
                if (GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.IsPressed)
				{
                    ChangeState(States.Blocking);
				}
            }
        }

		#endregion

		#region Public functions

		public override void ResetCombatStatus()
		{
			base.ResetCombatStatus();

			// Reloads the wait timer from the Inspector value each time combat status resets,
			// including from the damage handler.
			_blockingWaitTimer = blockWaitingTime;
		}

		#endregion

		#region Idle state

		protected override void Idle_Enter()
		{
			base.Idle_Enter();
		}

		protected override void Idle_Update()
		{
			base.Idle_Update();

			// Blocking can only start during gameplay. Base Idle behaviour runs in every game
			// state.
			if (GameManager.State == GameManager.States.Playing)
			{
				CheckBlock();
			}
		}

		protected override void Idle_Exit()
		{
			base.Idle_Exit();
		}

		#endregion

		#region Aiming state

		protected override void Aiming_Enter()
		{
			base.Aiming_Enter();
		}

		protected override void Aiming_Update()
		{
			base.Aiming_Update();
		}

		protected override void Aiming_Exit()
		{
			base.Aiming_Exit();
		}

		#endregion

		#region Attacking state

		protected override void Attacking_Enter()
		{
			base.Attacking_Enter();
		}

		protected override void Attacking_Update()
		{
			base.Attacking_Update();
		}


		protected override void Attacking_Exit()
		{
			base.Attacking_Exit();
		}

		#endregion

		#region Blocking state

		protected override void Blocking_Enter()
		{
			base.Blocking_Enter();

			// Stops the player before the block animation flag is set.
			_characterManager.CharacterController.StopPlayer(0.05f);

			((BigJoeAnimation)_characterManager.CharacterAnimation).StartBlocking();
		}

		protected override void Blocking_Update()
		{
			base.Blocking_Update();
		}

		protected override void Blocking_LateUpdate()
		{
			base.Blocking_LateUpdate();

			// Outside Playing the block is frozen: no energy drain and no state changes.
			if (GameManager.State == GameManager.States.Playing)
			{
				AnimatorStateInfo stateInfo = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
				if (stateInfo.IsName("Block.Idle"))
				{
					//Block Idle
					//If button pressed charge energy
					_characterManager.CharacterHealth.UpdateEnergy(-blockChargeEnergyCost * 2 * Time.deltaTime);

					//Check if is full charge
					stateInfo = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
					// The state info is re-read after the energy update. normalizedTime of 1 or
					// more means the Block.Idle animation has played through at least once, so the
					// charge counts as full.
					if (stateInfo.normalizedTime >= 1)
					{
						//Enable Blocking Attack
						if (GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.WasReleased)
						{
							// This branch does not change the combat state. The block ends only
							// when the animator leaves Block.Idle and reaches the final else
							// below.
							_characterManager.CharacterCombat.CombatType.BigJoeBlockingAttack();
						}
					}
					else
					{
						//Else cancel attack
						if (GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.WasReleased)
						{
							// Cancelling clears the special-move input state and stops the combat
							// audio source before returning to Idle.
							GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.ClearInputState();
							_characterManager.CharacterAudio.StopCombatAudioSource();
							ChangeState(CharacterCombat.States.Idle);
						}
					}
				}
				else if (stateInfo.IsName("Block.Walking"))
				{
					// A walking block ends once its clip has played through once.
					if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
					{
						ChangeState(CharacterCombat.States.Idle);
					}
				}
				else
				{
					// Any other animator state ends the block. This also applies if the animator
					// has not yet reached a block state.
					ChangeState(CharacterCombat.States.Idle);
				}
			}
		}

		protected override void Blocking_Exit()
		{
			// Clears both Blocking and Blocking Charge, so a charge flag set during the block does
			// not carry into the next one.
			base.Blocking_Exit();

			((BigJoeAnimation)_characterManager.CharacterAnimation).FinishBlocking();
			((BigJoeAnimation)_characterManager.CharacterAnimation).ResetBlockingCharge();
		}

		#endregion
    }
}
