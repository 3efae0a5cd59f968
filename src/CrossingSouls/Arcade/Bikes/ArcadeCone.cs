/*
 * Cone knocked away by the first player or enemy contact: it disables itself, plays its hit
 * effects, gets a push right, and half a second later moves left.
 */
using System.Collections;
using UnityEngine;

namespace CrossingSouls.Arcade.Bikes {
	public class ArcadeCone : ArcadeObstacle {
		protected override void OnTriggerEnter2D (Collider2D col) {
			if (col.CompareTag ("ArcadePlayer") || col.CompareTag ("Enemy")) {
				if (Status == ArcadeObstacleStatus.Default) {
					Status = ArcadeObstacleStatus.Disabled;
					if (smoke) {
						smoke.SetTrigger ("Hit");
					}
					if (animator) {
						animator.SetTrigger ("Hit");
					}

					// if the vehicle hits the cone it jumps backwards
					rigidbody2D.velocity = Vector2.zero;
					// Velocity is cleared first so every kick starts from rest. A multiplier of 1
					// gives a force of 50 and a later velocity of -4.
					rigidbody2D.AddForce (Vector2.right * ArcadeBikesManager.Instance.speedMultiplier * 50);

					StartCoroutine (StopAndBackAgain ());
				}
			}
		}

		private IEnumerator StopAndBackAgain () {
			yield return new WaitForSeconds (0.5f);
			rigidbody2D.velocity = Vector2.right * ArcadeBikesManager.Instance.speedMultiplier * -4;
		}
	}
}
