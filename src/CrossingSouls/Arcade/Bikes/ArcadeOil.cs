/*
 * Oil patch that reacts to the player only: the first contact disables it, plays its hit and sends
 * Oil to the player's object.
 */
using UnityEngine;

namespace CrossingSouls.Arcade.Bikes {
	public class ArcadeOil : ArcadeObstacle {
		protected override void OnTriggerEnter2D (Collider2D col) {
			if (col.CompareTag ("ArcadePlayer")) {
				if (Status == ArcadeObstacleStatus.Default) {
					Status = ArcadeObstacleStatus.Disabled;
					if (animator) {
						animator.SetTrigger ("Hit");
					}
					col.SendMessage ("Oil");
				}
			}
		}
	}
}
