/*
 * Runs the fighter's three-hit combo as a small state machine. Idle waits for an attack press
 * while attacking is allowed. Attacking stops the character, advances a counter through 1, 2, 3
 * and plays the matching attack animation. It returns to Idle once that animation has played
 * through, and Idle then sets the animation parameter back to 0.
 */
using UnityEngine;

namespace CrossingSouls.Player {
	public class KevinCombat : CharacterCombat {

		private int _attackRandom;

		// Methods

		public KevinCombat(){}

		public override void Init () {
			// CharacterManager is looked up on the parent transform, not on this object, and every
			// state handler uses it, so Init must run first.
			base.Init();
		}
	
		protected override void Awake () {
			base.Awake();
		}

		protected override void OnEnable() {
			base.OnEnable();
		}
	
		protected override void Start () {
			base.Start();
		}

		protected override void Update() {
			base.Update();
		}

		public override void ResetCombatStatus() {
			ChangeState(States.Idle);
		}
	
		// Idle
		protected override void Idle_Enter () {
			base.Idle_Enter();
			_characterManager.CharacterAnimation.Attack(0);
		}

		protected override void Idle_Update () {
			if (CharacterCanAttack() && GameManager.InputDeviceController.PlayerInputProfile.Attack.WasPressed) ChangeState(States.Attacking);
		}

		protected override void Idle_Exit () {
			base.Idle_Exit();
		}

		// Attacking
		protected override void Attacking_Enter () {
			_characterManager.CharacterCombat.ChangeState(States.Attacking);
			_characterManager.CharacterController.StopPlayerImmediately();
			// The counter cycles 1, 2, 3, 1: it starts at 0 so the first hit is 1, and at 3 it
			// drops to 0 before the increment.
			if (_attackRandom == 3) _attackRandom = 0;
			_attackRandom ++;
			_characterManager.CharacterAnimation.Attack((int)_attackRandom);
		}

		protected override void Attacking_Update() {
			base.Attacking_Update();
		}

		private void Attacking_LateUpdate() {
			AnimatorStateInfo animation = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
		 	// The clip's end is only read once the animator is in the AttackN state for this hit,
		 	// so time left over from the previous state can't end the attack early.
		 	if (animation.IsName ("Attack" + _attackRandom) ) {
				if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo (0).normalizedTime >= 1) ChangeState(States.Idle);
			}
		}

		protected override void Attacking_Exit () {
			_characterManager.CharacterAnimation.Attack(0);
		}

		// Blocking
		protected override void Blocking_Enter() {
			base.Blocking_Enter();
		}

		protected override void Blocking_Update() {
			base.Blocking_Update();
		}

		protected override void Blocking_Exit() {
			base.Blocking_Exit();
		}
		
	}
	
}
