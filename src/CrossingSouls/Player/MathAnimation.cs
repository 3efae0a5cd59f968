/*
 * Turns the character toward an optional target. Each view update points the last view direction
 * from the player's position to myTarget, sends its x and y to the animator's axis parameters,
 * then flips the sprite. Without a target the stored direction is kept.
 */
using UnityEngine;

namespace CrossingSouls.Player {
	public class MathAnimation : CharacterAnimation {


		// Methods
		
		public MathAnimation(){}
		
		public override void Init () {
			base.Init();
		}
		
		protected override void OnEnable() {
			base.OnEnable();
			animator.ResetTrigger("Jump");
		}

		public override void UpdateViewDirection() {
			if (gameObject.activeInHierarchy)
			{
				if (myTarget != null)
				{
					_realmPlayer.SetLastViewDirection( (myTarget.position.ToVector2() - _realmPlayer.PlayerWorldPosition.CurrentPosition).normalized );
				}

				animator.SetFloat("HorizontalAxis", _realmPlayer.LastViewDirection.x);
				animator.SetFloat("VerticalAxis", _realmPlayer.LastViewDirection.y);
			}
			UpdateFlip();
		}
		
	}
}
