/*
 * Configures the bike chase on top of the shared arcade manager: it sets the countdown words,
 * leaves the tutorial on Interact, and supplies the game-over, win and scene-change sequences. At
 * game over it tweens speedMultiplier to zero, which the riders read to slow their animation, and
 * then reloads the active scene.
 */
using System.Collections;
using CrossingSouls.Core;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CrossingSouls.Arcade.Bikes {
	public class ArcadeBikesManager : ArcadeManager {
		public float levelSecondsLength;             // seconds
		public float gameOverSecondsLength;          // seconds
		public float alertBeforeObstacleTime;        // seconds
		public CrossPlatformMovie finishVideo;
		public AchivementEnum achivement;

		private const string run = "_Run";

		protected override void Start () {
			countDownSteps = new[] { ready, steady, run };

			State = States.StartSequence;
		}

		protected override void Update () {
			if (State == States.Tutorial) {
				if (GameManager.InputDeviceController.ArcadeInputProfile.Interact.WasPressed) {
					tutorial.gameObject.SetActive (false);
					State = States.Starting;
				}
			}
		}

		protected override IEnumerator FinishGame () {
			bool finish = false;
			gameOver.gameObject.SetActive (true);
			// finish turns true only when the tween completes, so the loop waits
			// gameOverSecondsLength seconds before the 2-second pause.
			DOTween.To (() => speedMultiplier, x => speedMultiplier = x, 0, gameOverSecondsLength).OnComplete (() => finish = true);
			while (!finish) {
				yield return null;
			}
			yield return new WaitForSeconds (2);
			GameManager.SceneController.LoadLevel (SceneManager.GetActiveScene ().name, false, GameManager.States.Arcade, 1, 1);
			Destroy (gameObject);
		}

		protected override IEnumerator WinGame () {
			gameOver.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, wellDone);
			gameOver.gameObject.SetActive (true);
			yield return new WaitForSeconds (2);
			State = States.Won;
		}

		protected override IEnumerator ChangeScene () {
			yield return new WaitForSeconds (1);
			gameOver.text = string.Empty;
			gameOver.gameObject.SetActive (false);
			// The achievement unlock, the fade and the exit-scene load all run only inside the
			// callback passed to PlayMovies.
			GameManager.SceneController.PlayMovies (finishVideo, () => {
				GameManager.AchivementController.UnlockAchivement (achivement);
				GameManager.SceneController.FadeNone ();
				GameManager.SceneController.LoadLevelByID (exitScene.teleportDestination, exitScene.onlySceneName, false);
			});
		}
	}
}
