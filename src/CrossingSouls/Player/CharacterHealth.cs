/*
 * Tracks one character's health and energy and drives an Alive, Exhausted and Dead state machine
 * from them. Init must run before the other members, because it finds the owning CharacterManager
 * that most of them reach through. The CurrentHealth and CurrentEnergy setters clamp each change,
 * notify listeners and move the state on, and the state handlers react to those values every
 * frame. Energy recovers per frame while recovery is allowed, and OnEnable adds the recovery for
 * the time the component was disabled. Death plays a tile-dependent animation, and Dead_LateUpdate
 * watches the animator to finish it.
 */
using System;
using System.Collections;
using CrossingSouls.GUI;
using UnityEngine;

namespace CrossingSouls.Player
{
	public class CharacterHealth : MonsterLove.StateMachine.StateBehaviour
	{
		public delegate void UpdateSliderDelegate(float currentValue, float totalValue);

		public enum States
		{
			Alive = 0,
			Exhausted = 1,
			Dead = 2
		}
		
		/// <summary>
		/// Recovery-rate multiplier while Exhausted, so energy refills four times faster than while
		/// Alive.
		/// </summary>
		private const float exhaustedMultiplier = 4f;
		private const float damageColorR = 197, damageColorG = 81, damageColorB = 81, damageColorA = 255;
		
		[SerializeField] private float _totalHealth;
		/// <summary>
		/// Written directly by Init and through the CurrentHealth setter everywhere else.
		/// </summary>
		[SerializeField, HideInInspector] private float _currentHealth;
		[SerializeField, HideInInspector] private float _currentEnergy;
		[SerializeField] private float _energyRecoverRate;
		
		private CharacterManager _characterManager;
		private ParticleSystem _sweat;
		
		protected bool _alreadyDeath;
		protected Color _damageColor;
		protected GameObject _healingParticles;
		protected float _lastRecoveryTime;
		protected bool _exhaustedPending;
		/// <summary>
		/// Reset to 1 when energy reaches 100, on enable and on reset.
		/// </summary>
		protected float _energyRecoverMultiplier;

		public States State
		{
			get { return (States)stateMachine.GetState(); }
		}

		public float TotalHealth
		{
			get { return _totalHealth; }
		}

		public float CurrentHealth
		{
			get { return _currentHealth; }
			private set
			{
				// Clamped to 0..TotalHealth before listeners see it, so the UI always gets a value
				// in range.
				_currentHealth = Mathf.Clamp(value, 0, TotalHealth);
				if(UpdateHealthHandler != null)
					UpdateHealthHandler(_currentHealth, TotalHealth);
				
                // State changes happen only while the component is active; a disabled character
                // keeps its state until OnEnable re-checks it.
                if (isActiveAndEnabled)
                {
                    // Revival is limited to an initialized machine, so a health change before
                    // Awake cannot call ChangeState.
                    if (IsInitialize && State == States.Dead && _currentHealth > 0)
						ChangeState(States.Alive);
                    if (_currentHealth == 0 && State != States.Dead)
                        ChangeState(States.Dead);
                }
			}
		}

		public float CurrentEnergy
		{
			get { return _currentEnergy; }
			private set
			{
				// Energy is a 0..100 scale, and listeners always get 100 as the total.
				_currentEnergy = Mathf.Clamp(value, 0, 100);

				if(UpdateEnergyHandler != null)
					UpdateEnergyHandler(_currentEnergy, 100);
				
                // Empty energy only marks exhaustion as pending; Alive_Update enters Exhausted
                // once the character is grounded and not in a damage reaction.
                if (_currentEnergy == 0)
                    _exhaustedPending = true;
				else if(_currentEnergy >= 100)
				{
					_exhaustedPending = false;
					_energyRecoverMultiplier = 1f;
				}
			}
		}

		public float EnergyRecoverRate
		{
			get { return _energyRecoverRate; }
			private set { _energyRecoverRate = value; }
		}
		
		public bool EnergyRecoverProhibited { get; set; }
	
		// EVENTS
		public static event Action<CharacterManager> OnCharacterDeath;
		public event UpdateSliderDelegate UpdateHealthHandler;
		public event UpdateSliderDelegate UpdateEnergyHandler;
		
		public void Init()
		{
			// The Sweat and Healing paths are looked up under the parent CharacterManager, not
			// under this object.
			_characterManager = (CharacterManager) transform.parent.GetComponent(typeof(CharacterManager));
			_sweat = (ParticleSystem) _characterManager.transform.Find("Sprite/Sweat").GetComponent(typeof(ParticleSystem));
			_healingParticles = _characterManager.transform.Find("Sprite/Healing").gameObject;
			// The constants are floats, so this is float division: 197/255 gives about 0.77 and
			// 81/255 about 0.32, a muted red at full alpha.
			_damageColor = new Color(damageColorR / 255, damageColorG / 255, damageColorB / 255, damageColorA / 255);
			// Fields are set directly so no events fire and no state change happens during setup.
			_currentHealth = TotalHealth;
			_currentEnergy = 100f;
		}

		private void Awake()
		{
			// Initialize lets the state machine call the handlers named after each state, such as
			// Alive_Update.
			Initialize<States>();
			ChangeState(States.Alive);
		}

		private void OnEnable()
		{
			if (CurrentEnergy < 100)
			{
				// Adds the recovery missed while disabled: disabled at t=10 and re-enabled at t=14
				// with rate 5 and multiplier 1 gives +20 energy.
				var deltaTime = Time.time - _lastRecoveryTime;
				CurrentEnergy += deltaTime * EnergyRecoverRate * _energyRecoverMultiplier;

				// A character that is still short of full energy stays Exhausted, and the
				// exhausted animation is switched back on; the return skips the revive and reset
				// steps below.
				if (State == States.Exhausted && CurrentEnergy < 100)
				{
					_characterManager.CharacterAnimation.ToggleExhausted(true);
					ChangeState(States.Exhausted);
					return;
				}
			}

			if (stateMachine.isActiveAndEnabled && CurrentHealth > 0 && State != States.Alive)
				ChangeState(States.Alive);

			if(!_characterManager.Parent.PlayerWorldPosition.ShadowRenderer.enabled)
				_characterManager.Parent.PlayerWorldPosition.ShadowRenderer.enabled = true;
				
			_alreadyDeath = false;
			_energyRecoverMultiplier = 1;
		}
		
		private void Update()
		{
		}

		private void OnDisable()
		{
			// Stored so OnEnable can work out the recovery owed for the disabled time.
			_lastRecoveryTime = Time.time;

			EnergyRecoverProhibited = false;

			if(_heartBeat != null)
			{
				StopCoroutine(_heartBeat);
				_heartBeat = null;
			}

			if(_spriteBeat != null)
			{
				StopCoroutine(_spriteBeat);
				_spriteBeat = null;
			}

			// The heartbeat tint may have been stopped mid-fade, so the sprite colour is put back.
			_characterManager.Parent.PlayerWorldPosition.SpriteRenderer.color = Color.white;
		}
		
		private bool CharacterCanRecoverEnergy()
		{
			var canRecover = true;

			// Every condition must hold: energy below full, game playing, Alive or Exhausted, not
			// attacking or blocking, no damage reaction, grounded and not prohibited.
			canRecover &= CurrentEnergy < 100;
			canRecover &= GameManager.State == GameManager.States.Playing;
			canRecover &= State == States.Alive || State == States.Exhausted;
			canRecover &= _characterManager.CharacterCombat.State != CharacterCombat.States.Attacking && _characterManager.CharacterCombat.State != CharacterCombat.States.Blocking;
			canRecover &= _characterManager.CharacterDamage.State == CharacterDamage.States.Normal;
			canRecover &= _characterManager.CharacterController.State == CSCharacterController.States.Grounded;
			canRecover &= !EnergyRecoverProhibited;

			return canRecover;

		}

		private void RecoverEnergy()
		{
			// Scaled by frame time, so the rate is energy per second.
			CurrentEnergy += EnergyRecoverRate * _energyRecoverMultiplier * Time.deltaTime;
		}
		
		public void SetCurrentHealth(float health)
		{
			CurrentHealth = Mathf.Clamp(health, 0, TotalHealth);
		}

		public void UpdateHealth(float amount)
		{
			// Heal effects play only for gains; damage goes straight to the setter.
			if (amount > 0)
			{
				// Each child of the Healing object is expected to carry both a ParticleSystem and
				// an AudioSource.
				foreach (Transform child in _healingParticles.transform)
				{
					((ParticleSystem)child.GetComponent(typeof(ParticleSystem))).Play();
					((AudioSource)child.GetComponent(typeof(AudioSource))).Play();
				}
			}

			CurrentHealth += amount;
		}

		public void UpdateEnergy(float amount)
		{
			CurrentEnergy += amount;
		}

		/// <summary>
		/// Restores full health and energy and clears every exhaustion and death flag, then returns
		/// the machine to Alive.
		/// </summary>
		public void ResetHealthStatus()
		{
			_characterManager.Parent.PlayerWorldPosition.ShadowRenderer.enabled = true;
			CurrentEnergy = 100;
			CurrentHealth = TotalHealth;
			_exhaustedPending = false;
			_alreadyDeath = false;
			_energyRecoverMultiplier = 1;
			EnergyRecoverProhibited = false;
			if (IsInitialize && State != States.Alive)
				ChangeState(States.Alive);
		}

		public int GetPercentageHealth()
		{
			// Rounds up, so 2.5 of 6 health (41.67%) reports 42.
			return Mathf.CeilToInt(CurrentHealth * 100 / TotalHealth);
		}

		//**************//
		// ALIVE STATE
		//**************//
		private void Alive_Enter()
		{
		}
		
		private void Alive_Update()
		{
			// Sweat shows at 30 energy or below; the activeSelf checks avoid calling SetActive
			// every frame.
			if(CurrentEnergy <= 30 && !_sweat.gameObject.activeSelf)
				_sweat.gameObject.SetActive(true);
			else if(CurrentEnergy > 30 && _sweat.gameObject.activeSelf)
				_sweat.gameObject.SetActive(false);
			
			if (_exhaustedPending && _characterManager.CharacterController.State == CSCharacterController.States.Grounded
			    && _characterManager.CharacterDamage.State == CharacterDamage.States.Normal)
				ChangeState(States.Exhausted);
			
			if (CharacterCanRecoverEnergy())
				RecoverEnergy();

			// The low-health heartbeat and tint run only for the character the player is
			// controlling.
			if(PlayerManager.Instance.ActiveCharacter.CharacterHealth == this)
			{
				// Both null checks keep a second pair of coroutines from starting while one is
				// running.
				if(CurrentHealth <= 1 && _heartBeat == null && _spriteBeat == null)
				{
					_heartBeat = StartCoroutine(HeartBeatCO());
					_spriteBeat = StartCoroutine(SpriteBeatCO());
				}
			}
		}

		private void Alive_Exit()
		{
			// Leaving Alive stops the sweat and the heartbeat effects, so none carry into
			// Exhausted or Dead.
			_sweat.gameObject.SetActive(false);

			if(_heartBeat != null)
			{
				StopCoroutine(_heartBeat);
				_heartBeat = null;
			}

			if(_spriteBeat != null)
			{
				StopCoroutine(_spriteBeat);
				_spriteBeat = null;
				_characterManager.Parent.PlayerWorldPosition.SpriteRenderer.color = Color.white;
			}
		}

		private Coroutine _heartBeat;

		private IEnumerator HeartBeatCO()
		{
			// Pattern is a short pulse, 0.2 s, a stronger pulse, then 2.5 s of rest; the loop ends
			// when health rises above 1.
			while(CurrentHealth <= 1)
			{
				GameManager.InputDeviceController.Vibrate(0.15f, 0.1f);
				yield return new WaitForSeconds(0.2f);
				GameManager.InputDeviceController.Vibrate(0.25f, 0.2f);
				yield return new WaitForSeconds(2.5f);
			}

			// Cleared so Alive_Update can start a new heartbeat if health drops again.
			_heartBeat = null;
		}

		private Coroutine _spriteBeat;

		private IEnumerator SpriteBeatCO()
		{
			// Each cycle fades white to the damage colour over 1 s and back over 1 s.
			var totalTime = 1f;

			while(CurrentHealth <= 1)
			{
				var elapsedTime = 0f;
				while (elapsedTime < totalTime)
				{
					elapsedTime += Time.deltaTime;
					_characterManager.Parent.PlayerWorldPosition.SpriteRenderer.color = Color.Lerp(Color.white, _damageColor, (elapsedTime / (totalTime)));
					yield return null;
				}
				// Snaps to the exact end colour, because the last lerp step can leave
				// elapsedTime/totalTime just short of 1.
				_characterManager.Parent.PlayerWorldPosition.SpriteRenderer.color = _damageColor;

				elapsedTime = 0;
				while (elapsedTime < totalTime)
				{
					elapsedTime += Time.deltaTime;
					_characterManager.Parent.PlayerWorldPosition.SpriteRenderer.color = Color.Lerp(_damageColor, Color.white, (elapsedTime / (totalTime)));
					yield return null;
				}
				_characterManager.Parent.PlayerWorldPosition.SpriteRenderer.color = Color.white;
			}

			_spriteBeat = null;
			_characterManager.Parent.PlayerWorldPosition.SpriteRenderer.color = Color.white;
		}

		//**************//
		// EXHAUSTED STATE
		//**************//
		private void Exhausted_Enter()
		{
			// Cancels combat and movement so the exhausted character stands still.
			_characterManager.CharacterCombat.ResetCombatStatus();
			_characterManager.CharacterController.StopPlayerImmediately();
			_characterManager.CharacterAnimation.ToggleExhausted(true);
			_energyRecoverMultiplier = exhaustedMultiplier;
		}
		
		private void Exhausted_Update()
		{
			if (CharacterCanRecoverEnergy())
			{
				RecoverEnergy();
				// Exhaustion ends only at full energy, not when energy merely rises above zero.
				if (CurrentEnergy >= 100)
					ChangeState(States.Alive);
			}
		}
		
		private void Exhausted_Exit()
		{
			_characterManager.CharacterAnimation.ToggleExhausted(false);
			// Clearing the flag keeps Alive_Update from sending the character straight back to
			// Exhausted.
			_exhaustedPending = false;
		}
		
		//**************//
		// DEAD STATE
		//**************//
		private void Dead_Enter()
		{
			// Only a Living-realm death ends the game; if the Duat realm is shown, the realm is
			// switched.
			if (_characterManager.Parent.Realm == Realms.Living)
			{
				GameManager.ChangeState(GameManager.States.GameOver);
				if (GameManager.RealmManager.isDuatRealm)
					GameManager.RealmManager.ToggleRealm();
			}
		}
		
		private void Dead_Update()
		{		
		}

		private void Dead_LateUpdate()
		{
			if (GameManager.State == GameManager.States.GameOver ||
				GameManager.State == GameManager.States.Playing)
			{
				// Picks the next death step from the current animator clip on layer 0;
				// normalizedTime 1 means the clip has played through once.
				if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Damaged"))
				{
					if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
						DoDeath();
				}
				else if(_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Death"))
				{
					// The death event is raised when the Death clip is at least three quarters
					// done.
					if(_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.75f)
					{
						if(OnCharacterDeath != null)
							OnCharacterDeath(_characterManager);
					}
				}
				else if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Drown"))
				{
					if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
					{
						// After drowning or falling, the character reappears and plays Damaged;
						// clearing the flag lets the Damaged branch call DoDeath again at the new
						// spot.
						_alreadyDeath = false;
						_characterManager.Parent.Reappear();
						_characterManager.CharacterAnimation.Damaged();
					}
				}
				else if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("FallToVoid"))
				{
					if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
					{
						_alreadyDeath = false;
						_characterManager.Parent.Reappear();
						_characterManager.CharacterAnimation.Damaged();
					}
				}
				else if (_characterManager.CharacterController.State == CSCharacterController.States.Grounded)
					DoDeath();
				
			}
		}
		
		private void Dead_Exit()
		{
		}
		
		private void DoDeath()
		{
			// Dead_LateUpdate runs every frame, so the flag keeps the death sequence from starting
			// more than once.
			if (!_alreadyDeath)
			{
				_alreadyDeath = true;

				// The tile under the shadow's level decides how the character dies: Void falls,
				// Water drowns, a non-harmful tile plays the normal death; other harmful subtypes
				// start nothing.
				var checkTileType = _characterManager.Parent.CSRigidbody.CurrentTile.GetTileType(_characterManager.Parent.PlayerWorldPosition.ShadowLevel);
				if(checkTileType == TileDev.TileType.Harmful)
				{	
					var checkTileSubtype = _characterManager.Parent.CSRigidbody.CurrentTile.GetTileSubtype(_characterManager.Parent.PlayerWorldPosition.ShadowLevel);
					if(checkTileSubtype == TileDev.TileSubtype.Void)
					{
						_characterManager.CharacterCombat.ResetCombatStatus();
						_characterManager.CharacterController.ResetControllerStatus();
						_characterManager.CharacterAnimation.FallToVoid();
					}
					else if(checkTileSubtype == TileDev.TileSubtype.Water)
					{
						_characterManager.CharacterCombat.ResetCombatStatus();
						_characterManager.CharacterController.ResetControllerStatus();
						// Moves the body to the tile's world position before drowning.
						_characterManager.Parent.CSRigidbody.TraslateTo(_characterManager.Parent.CSRigidbody.CurrentTile.WorldPosition, _characterManager.Parent.PlayerWorldPosition.ShadowLevel);
						_characterManager.CharacterAnimation.Drown();
					}
				}
				else
				{
					_characterManager.CharacterAnimation.Die();
					_characterManager.Parent.PlayerWorldPosition.ShadowRenderer.enabled = false;
					StartCoroutine(VisualDeath());
				}
			}
		}

		private IEnumerator VisualDeath()
		{
			// frameTime is the unit for every flash, wait, blink and freeze duration below.
			var frameTime = Utils.GetFramesInTime(1);
			// White screen flash, and when it completes a red flash lasting ten frame-times.
			GameManager.SceneController.PrintScreen(Color.white, frameTime, 0f, 1f, delegate {
				GameManager.SceneController.PrintScreen(Color.red, frameTime, frameTime * 10, 1f);
			});
			yield return new WaitForSeconds(frameTime * 2);
			HUD.HUDController.DamageEffect.Blink(frameTime * 10, 1f);
			GameManager.FreezeGame(GameManager.FreezeTemplates.VeryHigh, frameTime * 3);
			// The game-over menu is shown only for Living-realm characters, matching Dead_Enter.
			if (_characterManager.Parent.Realm == Realms.Living)
				GUIController.GameOverMenu.Show();
		}
		
		
	
	}
}
