/*
 * Drives the police rider. While the manager is playing in arcade mode, it glides vertically until
 * its ActualCenter child matches the player's height; Update times the glide and FixedUpdate moves
 * the rigidbody. When destroyed it slides left, and after half the game-over length it parks off
 * screen as Disabled. It stays there until ReturnToTheScene tweens it back to Default. Animator
 * speed follows speedMultiplier relative to its value at Start.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityToolbag;

namespace CrossingSouls.Arcade.Bikes {
	public class ArcadePoliceBehaviour : CacheBehaviour {
		[SerializeField]
		private Vector2 startingPosition;

		private ArcadeBikesManager _arcadeManager;
		private Transform _player;
		private Transform _actualCenter;
		private enum States {
			Default,
			Destroyed,
			Disabled,
			Stopped
		}

		private States _state;
		private float _startingSpeed;
		private ParticleSystem _dustParticles;
		private bool _isLerping;
		private Vector3 _startPosition;
		private Vector3 _endPosition;
		private float _timeStartedLerping;
		/// <summary>
		/// Seconds one glide takes; percentageComplete is elapsed time divided by this.
		/// </summary>
		public float timeTakenDuringLerp = 1f;

		private float timeSinceStarted;
		private float percentageComplete;

		private void Awake () {
			_arcadeManager = (ArcadeBikesManager)ArcadeBikesManager.Instance;
			_player = GameObject.FindWithTag ("ArcadePlayer").transform;
			_actualCenter = transform.Find ("ActualCenter");
			_dustParticles = GetComponentInChildren (typeof(ParticleSystem)) as ParticleSystem;
		}

		private void Start () {
			_startingSpeed = _arcadeManager.speedMultiplier;
			_state = States.Default;
		}


		private void Update () {
			if (_arcadeManager.State == ArcadeManager.States.Playing) {
				if (GameManager.State == GameManager.States.Arcade) {
					HandleAnimationSpeed ();

					// A new glide starts only when none is running and the police is Default, so a
					// lane change made during a glide waits until that glide ends.
					if (_player.transform.position.y != _actualCenter.position.y && _isLerping == false && _state == States.Default) {
						StartLerping ();
					}

					if (_isLerping) {
						timeSinceStarted = Time.time - _timeStartedLerping;
						percentageComplete = timeSinceStarted / timeTakenDuringLerp;

						// If the object has arrived at the destination we stop lerping
						if (percentageComplete >= 1.0f) {
							_isLerping = false;
						}
					}
				}
			} else if (_arcadeManager.State == ArcadeManager.States.GameOver && _state == States.Default) {
				StopAnimation ();
			}
		}

		void FixedUpdate () {
			if (_isLerping) {
				// Uses the fraction computed in Update. Once it reaches 1, Update clears
				// _isLerping and no further move is made here.
				rigidbody2D.MovePosition (Vector3.Lerp (_startPosition, _endPosition, percentageComplete));
			}
		}

		private void StartLerping () {
			_isLerping = true;

			// We set destiny and origin
			_timeStartedLerping = Time.time;
			_startPosition = transform.position;
			// Keeps x and shifts y so ActualCenter lands on the player's y: transform y 2, center
			// 1.5 and player 3 give a target y of 3.5.
			_endPosition = new Vector3 (transform.position.x, _player.position.y + (transform.position.y - _actualCenter.position.y));
		}

		#region public methods

		public void Destroy () {
			if (_arcadeManager.State == ArcadeManager.States.Playing) {
				if (_state == States.Default) {
					_state = States.Destroyed;
					_isLerping = false;
					animator.SetTrigger ("Destroy");
					_dustParticles.Stop ();
					_isLerping = false;
					// Pushes the wreck left at 4 units per second per unit of speedMultiplier, so
					// a multiplier of 1.5 gives a velocity of -6.
					rigidbody2D.velocity = Vector2.right * -4 * _arcadeManager.speedMultiplier;
					StopCoroutine (Deactivate ());
					StartCoroutine (Deactivate ());
				}
			}
		}

		/// <summary>
		/// Playing is checked only before the wait. Parks the police at x = -5 on its starting row
		/// with zero velocity and marks it Disabled, so ReturnToTheScene can bring it back.
		/// </summary>
		private IEnumerator Deactivate () {
			if (_arcadeManager.State == ArcadeManager.States.Playing) {
				yield return new WaitForSeconds (_arcadeManager.gameOverSecondsLength * 0.5f);
				rigidbody2D.velocity = Vector2.zero;
				transform.position = new Vector2 (-5, startingPosition.y);
				_state = States.Disabled;
				animator.SetTrigger ("Default");
			}
		}

		public void ReturnToTheScene () {
			if (_arcadeManager.State == ArcadeManager.States.Playing) {
				if (_state == States.Disabled) {
					_dustParticles.Play ();
					// Until the 2-second tween completes it stays non-Default, so it neither
					// follows the player nor can be destroyed.
					transform.DOMove (startingPosition, 2).OnComplete (() => _state = States.Default);
				}
			}
		}

		#endregion

		private void HandleAnimationSpeed () {
			if (_state == States.Default && animator.speed != (_arcadeManager.speedMultiplier / _startingSpeed)) {
				if (_arcadeManager.State == ArcadeManager.States.Playing) {
					animator.speed = _arcadeManager.speedMultiplier / _startingSpeed;
				} else if (_arcadeManager.State == ArcadeManager.States.GameOver) {
					StopAnimation ();
				}
			}
		}

		private void StopAnimation () {
			_state = States.Stopped;
			DOTween.To (() => animator.speed, x => animator.speed = _arcadeManager.speedMultiplier / _startingSpeed, 0, _arcadeManager.gameOverSecondsLength + 1).OnComplete (
				() => {
					animator.speed = 0;
					_dustParticles.Stop ();
				}
			);
		}
	}
}
