/*
 * Barrel with fire: enabling it restarts the fire animation, and player or enemy contact runs the
 * shared obstacle handling and then plays the fire hit.
 */
using UnityEngine;

namespace CrossingSouls.Arcade.Bikes {
	public class ArcadeBarrelYellow : ArcadeObstacle {
		public Animator fire;

		protected override void OnEnable () {
			base.OnEnable ();
			fire.SetTrigger ("Restart");
		}

		protected override void OnTriggerEnter2D (Collider2D col) {
			if (col.CompareTag ("ArcadePlayer") || col.CompareTag ("Enemy")) {
				base.OnTriggerEnter2D (col);
				fire.SetTrigger ("Hit");
			}
		}
	}
}
