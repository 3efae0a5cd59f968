/*
 * Ramp: the player gets Jump on every entry while it is Default, but an enemy hit disables it, so
 * afterwards the player no longer jumps here.
 */
using UnityEngine;

namespace CrossingSouls.Arcade.Bikes {
	public class ArcadeSlope : ArcadeObstacle {
		protected override void OnTriggerEnter2D (Collider2D col) {
			if (col.CompareTag ("ArcadePlayer") || col.CompareTag ("Enemy")) {
				if (Status == ArcadeObstacleStatus.Default) {
					if (col.CompareTag ("ArcadePlayer")) {
						col.SendMessage ("Jump");
					} else if (col.CompareTag ("Enemy")) {
						Status = ArcadeObstacleStatus.Disabled;
						if (smoke) {
							smoke.SetTrigger ("Hit");
						}
						if (animator) {
							animator.SetTrigger ("Hit");
						}
					}
				}
			}
		}
	}
}
