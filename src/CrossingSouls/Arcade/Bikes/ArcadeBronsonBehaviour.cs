/*
 * Animates the boss rider. Once the manager is playing in arcade mode, it tweens to endPosition
 * over the whole level length and keeps its animator speed in step with the manager's
 * speedMultiplier. At game over it winds the animation down. When the police is damaged it gets
 * angry and, two seconds later, brings policeReinforcement back.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityToolbag;
using Com.LuisPedroFonseca.ProCamera2D;

namespace CrossingSouls.Arcade.Bikes {
	public class ArcadeBronsonBehaviour : CacheBehaviour {
		[SerializeField]
		private Vector2 startingPosition;
		[SerializeField]
		private Vector2 endPosition;
		[SerializeField]
		private ArcadePoliceBehaviour policeReinforcement;
		[SerializeField]
		private ProCamera2DShake shake;

		private enum States {
			InSequence,
			Default,
			Stopped
		}

		private States state;
		private ArcadeBikesManager _arcadeManager;
		private float _startingSpeed;
		private ParticleSystem _dustParticles;

		#region awake

		void Awake () {
			_arcadeManager = (ArcadeBikesManager)ArcadeBikesManager.Instance;
			_dustParticles = GetComponentInChildren (typeof(ParticleSystem)) as ParticleSystem;
		}

		#endregion

		#region start

		private void Start () {
			state = States.InSequence;
			_startingSpeed = _arcadeManager.speedMultiplier;
		}

		#endregion

		#region update

		void Update () {
			HandleAnimationSpeed ();

			// The state check makes this run once: after the switch to Default, the move tween is
			// not restarted every frame.
			if (_arcadeManager.State == ArcadeManager.States.Playing && state != States.Default) {

				if (GameManager.State == GameManager.States.Arcade) {
					state = States.Default;
					transform.DOMove (endPosition, _arcadeManager.levelSecondsLength);
				}
			}

		}

		private void HandleAnimationSpeed () {
			// Speed is relative to the multiplier captured in Start: 1 at start and 1.5 now gives
			// animator speed 1.5. Only Default updates, so once StopAnimation sets Stopped this no
			// longer runs.
			if (state == States.Default && animator.speed != (_arcadeManager.speedMultiplier / _startingSpeed)) {
				if (_arcadeManager.State == ArcadeManager.States.Playing) {
					animator.speed = _arcadeManager.speedMultiplier / _startingSpeed;
				} else if (_arcadeManager.State == ArcadeManager.States.GameOver) {
					StopAnimation ();
				}
			}
		}

		private void StopAnimation () {
			state = States.Stopped;
			transform.DOPause ();

			// The setter ignores the tweened value and writes the current ratio, so animator speed
			// tracks speedMultiplier while FinishGame tweens it to zero. The extra second lets
			// that finish before speed is forced to 0.
			DOTween.To (() => animator.speed, x => animator.speed = _arcadeManager.speedMultiplier / _startingSpeed, 0, _arcadeManager.gameOverSecondsLength + 1).OnComplete (
				() => {
					animator.speed = 0;
					_dustParticles.Stop ();
				}
			);
		}

		#endregion


		#region PublicMethods

		public void PlayerHit () {
			if (_arcadeManager.State == ArcadeManager.States.Playing) {
				animator.SetTrigger ("Happy");
			}
		}

		public void PlayerBoost () {
			if (_arcadeManager.State == ArcadeManager.States.Playing) {
				animator.SetTrigger ("Angry");
			}
		}

		public void PoliceDamaged () {
			if (_arcadeManager.State == ArcadeManager.States.Playing) {
				animator.SetTrigger ("Angry");
				StartCoroutine (CallReinforcement ());
			}
		}

		#endregion

		/// <summary>
		/// Playing is checked only before the waits. ReturnToTheScene acts only if the police is
		/// already Disabled, which its Deactivate sets gameOverSecondsLength * 0.5 seconds after a
		/// destroy.
		/// </summary>
		private IEnumerator CallReinforcement () {
			if (_arcadeManager.State == ArcadeManager.States.Playing) {
				yield return new WaitForSeconds (1);

				animator.SetTrigger ("CallReinforcement");
				yield return new WaitForSeconds (1);
				policeReinforcement.ReturnToTheScene ();
			}
		}
	}
}
