/*
 * Gives the jetpack hero a launch and a fuelled flight. A special-move press spends jumpEnergyCost
 * and pushes upward. While airborne in play, CheckJetpack lets a fresh press while falling pay
 * again and restart the climb. Holding the button drains energy per second and keeps pushing until
 * the sprite reaches a height tied to the level the flight started from. _currentLevelWhenStarted
 * and _actualJumpForce are shared by both paths, and each launch resets them.
 */
using UnityEngine;

namespace CrossingSouls.Player {
	public class MathController : CSCharacterController {
		
		/// <summary>
		/// This is the level the flight is measured from; the target height rises 0.64 for each
		/// level it sits above the current shadow level.
		/// </summary>
		private int _currentLevelWhenStarted;
		/// <summary>
		/// Force applied per push: jumpForce on launch, cut to 1 once the shadow level rises above
		/// the start level.
		/// </summary>
		private float _actualJumpForce;

		// Methods
		
		public MathController(){}
		
		public override void Init () {
			base.Init ();
		}
		
		protected override void Awake () {
			base.Awake();
		}

		protected override void OnEnable() {
			base.OnEnable ();
			// On enable this is taken from ShadowLevel, while launches later take it from
			// CurrentLevel.
			_currentLevelWhenStarted = _realmPlayer.PlayerWorldPosition.ShadowLevel;
			_actualJumpForce = jumpForce;
		}
		
		protected override void Start () {
			base.Start();
		}

		protected override void Update () {
			base.Update();
		}

		protected override void OnDisable() {
			base.OnDisable ();
		}

		public override void ResetControllerStatus () {
			base.ResetControllerStatus ();
		}
		
		// Grounded
		protected override void Grounded_Enter() {
			base.Grounded_Enter();
		}
		
		protected override void Grounded_Update() {
			base.Grounded_Update();
		}
		
		protected override void Grounded_Exit() {
			base.Grounded_Exit();
		}
		
		// InAir
		protected override void InAir_Enter() {
			base.InAir_Enter();
		}
		
		protected override void InAir_Update() {
			base.InAir_Update();

			if (GameManager.State == GameManager.States.Playing) {
				CheckJetpack ();
			}
		}
		
		protected override void InAir_Exit() {
			base.InAir_Exit();
		}

		// Resting

		protected override void Resting_Enter() {
			base.Resting_Enter();
		}
		
		protected override void Resting_Update() {
			base.Resting_Update();
		}
		
		protected override void Resting_LateUpdate() {
			base.Resting_LateUpdate();
		}
		
		protected override void Resting_Exit() {
			base.Resting_Exit();
		}
		
		// Special
		protected override void Special_Enter() {
			base.Special_Enter();
		}
		
		protected override void Special_Update() {
			base.Special_Update();
		}
		
		protected override void Special_Exit() {
			base.Special_Exit();
		}
		
		// Evade
		protected override void Evade_Enter() {
			base.Evade_Enter();
		}
		
		protected override void Evade_Update() {
			base.Evade_Update();
		}
		
		protected override void Evade_LateUpdate() {
			base.Evade_LateUpdate();
		}
		
		protected override void Evade_Exit() {
			base.Evade_Exit();
		}

		public override bool CharacterCanDoSpecialMovement() {
			// The result works out to (can move or in air) and not rising and energy above 0, so a
			// launch is refused while still moving upward or with an empty tank.
			bool value = CharacterCanMove ();
			value |= State == States.InAir;
			value &= _realmPlayer.CSRigidbody.VerticalVelocity <= 0;
			value &= _characterManager.CharacterHealth.CurrentEnergy > 0;
			return value;
		}

		protected override void CheckSpecialMovement() {
			if (CharacterCanDoSpecialMovement() && GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.WasPressed) {
				_currentLevelWhenStarted = _realmPlayer.PlayerWorldPosition.CurrentLevel;
				_actualJumpForce = jumpForce;
				_characterManager.CharacterHealth.UpdateEnergy(-jumpEnergyCost);
				_characterManager.CharacterAnimation.Jump();
				_realmPlayer.CSRigidbody.AddVerticalForce(_actualJumpForce);
			}
		}

		protected override void CheckMovement(float speed) {
			if (CharacterCanMove()) {
				if (_realmPlayer.MovementDirection != Vector2.zero) {
					Vector2 newMovementDirection = _realmPlayer.MovementDirection;
					if (GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.IsPressed)
					{
						// While the button is held, the walk direction gets a random offset of up
						// to 0.5 and is renormalized, so speed stays the same. For example, (1,0)
						// plus (0,0.3) gives about (0.96,0.29).
						newMovementDirection += Random.insideUnitCircle * 0.5f;
						newMovementDirection = newMovementDirection.normalized;
					}

					// The flag makes a stop write zero velocity once rather than every frame;
					// moving again clears it.
					_alreadyStoppedFlag = false;
					_realmPlayer.CSRigidbody.SetVelocity(newMovementDirection * speed);
				} else if (_realmPlayer.MovementDirection == Vector2.zero && _realmPlayer.CSRigidbody.Velocity != Vector2.zero && !_alreadyStoppedFlag) {
					_alreadyStoppedFlag = true;
					_realmPlayer.CSRigidbody.SetVelocity(Vector2.zero);
				}
			} else if (_realmPlayer.CSRigidbody.Velocity != Vector2.zero && !_alreadyStoppedFlag) {
				_alreadyStoppedFlag = true;
				_realmPlayer.CSRigidbody.SetVelocity(Vector2.zero);
			}
		}

		public override bool CharacterCanMove()
		{
			// Adds the rule that the character must be alive, so every movement and jetpack check
			// fails once health leaves the Alive state.
			return base.CharacterCanMove() && _characterManager.CharacterHealth.State == CharacterHealth.States.Alive;
		}

		protected void CheckJetpack() {
			if (CharacterCanMove() && _characterManager.CharacterHealth.CurrentEnergy > 0) {
				// A mid-air press only pays and restarts the climb while falling faster than
				// jumpCutoff; with jumpCutoff 2, vertical velocity must be below -2.
				if (GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.WasPressed && _realmPlayer.CSRigidbody.VerticalVelocity < -jumpCutoff) {
					_characterManager.CharacterHealth.UpdateEnergy(-jumpEnergyCost);
					_currentLevelWhenStarted = _realmPlayer.PlayerWorldPosition.CurrentLevel;
					_actualJumpForce = jumpForce;
				}

				// When the shadow level rises above the start level, the start level moves to the
				// current level and the push drops to 1.
				if (_realmPlayer.PlayerWorldPosition.ShadowLevel > _currentLevelWhenStarted) {
					_currentLevelWhenStarted = _realmPlayer.PlayerWorldPosition.CurrentLevel;
					_actualJumpForce = 1;
				}

				if (GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.IsPressed) {
					// The drain is scaled by deltaTime, so holding costs jumpEnergyCost per second
					// on top of what the press cost.
					_characterManager.CharacterHealth.UpdateEnergy(-jumpEnergyCost * Time.deltaTime);
					// Worked example: with a start level of 2 and a shadow level of 1 the target
					// is 0.64 + 0.64 × 1 = 1.28; on the same level it is 0.64. Force is added only
					// below the target, so the climb stops there.
					float targetHeight = 0.64f + (0.64f * (_currentLevelWhenStarted - _realmPlayer.PlayerWorldPosition.ShadowLevel));
					if (_realmPlayer.PlayerWorldPosition.SpriteHeight < targetHeight) {
						_realmPlayer.CSRigidbody.AddVerticalForce(_actualJumpForce);
					}
				}	

			}
		}
		
	}
}
