/*
 * Warns of an upcoming obstacle row by firing an animator trigger chosen from which lanes are
 * filled. After the given time it resets to default, and only one warning shows at a time.
 */
using System.Collections;
using UnityEngine;

namespace CrossingSouls.Arcade.Bikes {
	public class AlertHandler : MonoBehaviour {
		private Animator anim;
		private bool showing;

		void Awake () {
			anim = GetComponent (typeof(Animator)) as Animator;
		}

		void GoTo (float time, string active) {
			if (!showing) {
				showing = true;
				anim.SetTrigger (active);
				StartCoroutine (waitAlert (time));
			}
		}

		public void CheckObstaclev2 (float gameTimer, float time, CrossingSouls.Arcade.Bikes.ObstacleInfo obstaclesInfo) {
			if (!obstaclesInfo.ignoreAlert) {
				CrossingSouls.Arcade.Bikes.ObstacleType[] types = obstaclesInfo.obstacletypes;

				// Rows whose first lane is SlopeGround never warn.
				if (types [0] == CrossingSouls.Arcade.Bikes.ObstacleType.SlopeGround) {
					return; //Skip if slopeground
				}

				// The window opens time seconds early: atTime 20 and time 2 fire once gameTimer
				// passes 18.
				if (obstaclesInfo.atTime - time < gameTimer) {
					if (obstaclesInfo.isSurprise) {
						GoTo (time, "unknow");
					} else {
						// Several blocks below can call GoTo in one pass, but only the first call
						// takes effect because showing is then set. Slope, None, None ends in
						// down; None, Slope, None in updown; None, None, Slope in up.
						if (types [0] != CrossingSouls.Arcade.Bikes.ObstacleType.None) {
							if (types [2] != CrossingSouls.Arcade.Bikes.ObstacleType.None) {
								if (types [1] != CrossingSouls.Arcade.Bikes.ObstacleType.None) {
									// 3 spaces linea 1 y 3
									if (types [0] == CrossingSouls.Arcade.Bikes.ObstacleType.Slope) // ramp top
										GoTo (time, "up");
									else if (types [1] == CrossingSouls.Arcade.Bikes.ObstacleType.Slope) // ramp middle
										GoTo (time, "middle");
									else if (types [2] == CrossingSouls.Arcade.Bikes.ObstacleType.Slope) // ramp bottom
										GoTo (time, "down");
									else
										GoTo (time, "exclamation");
								} else {
									GoTo (time, "middle");
								}
							} else {
								GoTo (time, "down");
							}
						}

						if (types [1] != CrossingSouls.Arcade.Bikes.ObstacleType.None) {
							if (types [1] == CrossingSouls.Arcade.Bikes.ObstacleType.BarrierSignBig || types [1] == CrossingSouls.Arcade.Bikes.ObstacleType.RockPileBig) {
								// middle and top barrier
								GoTo (time, "down");
								return;
							} else if (types [2] != CrossingSouls.Arcade.Bikes.ObstacleType.None) {
								GoTo (time, "up");
							} else {
								if (types [0] != CrossingSouls.Arcade.Bikes.ObstacleType.None) {
									GoTo (time, "down");
								} else {
									GoTo (time, "updown");
								}
							}
						}

						if (types [2] != CrossingSouls.Arcade.Bikes.ObstacleType.None) {
							if (types [2] == CrossingSouls.Arcade.Bikes.ObstacleType.BarrierSignBig || types [1] == CrossingSouls.Arcade.Bikes.ObstacleType.RockPileBig) {
								// middle and bottom barrier
								GoTo (time, "up");
							} else {
								GoTo (time, "up");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs once per shown warning, and showing stays true until it finishes.
		/// </summary>
		IEnumerator waitAlert (float time) {
			yield return new WaitForSeconds (time);	
			anim.SetTrigger ("default");
			showing = false;
		}
	}
}
