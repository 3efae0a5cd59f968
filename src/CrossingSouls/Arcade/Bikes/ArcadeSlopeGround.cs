/*
 * Sends Boost to the player on each entry; it never disables itself here.
 */
using UnityEngine;

namespace CrossingSouls.Arcade.Bikes {
	public class ArcadeSlopeGround : ArcadeObstacle {
		protected override void OnTriggerEnter2D (Collider2D col) {
			if (col.CompareTag ("ArcadePlayer")) {
				if (Status == ArcadeObstacleStatus.Default) {
					col.SendMessage ("Boost");
				}
			}
		}
	}
}
