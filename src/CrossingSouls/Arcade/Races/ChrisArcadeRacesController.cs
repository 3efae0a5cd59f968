/*
 * Player car for the races mode, built as a state machine over Idle, Driving, Boost, Death and
 * Flying. It listens to the manager's static events: a boost start switches it to Boost, a stage
 * start sets tapImpulse from gravity and the stage's pps, and a sub-stage start records which
 * button is valid. While Driving, pressing that button raises OnButtonPressed and pushes the car
 * upward. Vertical speed is clamped to ±tapImpulse, and dropping below y 4 ends the game. A boost
 * launches the car with its colliders off until it falls back under y 10, and the manager's
 * FinalStretch sends it into Flying.
 */
namespace CrossingSouls.Arcade.Races
{
    using System.Collections;
    using MonsterLove.StateMachine;
    using UnityEngine;

    public class ChrisArcadeRacesController : StateBehaviour
    {
        public delegate void ChrisArcadeEvent(InControl.PlayerAction button);

        public static event ChrisArcadeEvent OnButtonPressed;

        public enum States
        {
            Idle,
            Driving,
            Boost,
            Death,
            Flying,
        }

        [SerializeField]
        private float tapImpulse;

        [SerializeField] 
        private Com.LuisPedroFonseca.ProCamera2D.ShakePreset boostCameraShakePreset;

        private ArcadeRacesManager _arcadeManager;

        private Animator _animator;
        private Rigidbody2D _rigidbody2D;

        private ParticleSystem _fireLeft;
        private ParticleSystem _fireRight;

        private ArcadeRacesStage.ArcadeRacesSubStage _currentSubStage;

        public AudioClip boost1;
        public AudioClip boost2;
        private AudioSource _audioSource;

        /// <summary>
        /// Hides the base State with a view typed to this class's enum, so callers such as the
        /// manager can compare against States values.
        /// </summary>
        public new ChrisArcadeRacesController.States State { get { return (ChrisArcadeRacesController.States)base.GetState(); } }

        private void OnBoostStartedHandler(ArcadeRacesStage stage)
        {
            ChangeState(States.Boost);
        }

		private void OnStageStartedHandler(ArcadeRacesStage stage)
		{
			// Both tap strength and the speed clamp scale with gravity over pps. With gravity y at
			// -9.81 and pps 3, tapImpulse is 3.27. A pps of 0 gives an infinite value.
			tapImpulse = -Physics2D.gravity.y / stage.pps;
		}

        private void OnSubStageStartedHandler(ArcadeRacesStage.ArcadeRacesSubStage subStage)
        {
            // Stays set until the next sub-stage starts, including during the gap between stages,
            // so the last button of a stage keeps working until then.
            _currentSubStage = subStage;
        }
        
        private void OnStageFinishedHandler(ArcadeRacesStage stage)
        {

        }

        private void Awake()
        {
            _rigidbody2D = GetComponent(typeof(Rigidbody2D)) as Rigidbody2D;
            _animator = GetComponent(typeof(Animator)) as Animator;
            _audioSource = transform.Find("SFX").GetComponent<AudioSource>();
            _fireLeft  = transform.Find("FireLeft").GetComponent(typeof(ParticleSystem)) as ParticleSystem;
            _fireRight = transform.Find("FireRight").GetComponent(typeof(ParticleSystem)) as ParticleSystem;

            // The state machine must be initialized before the first ChangeState, which puts the
            // car in Idle with gravity off.
            Initialize<States>();
            ChangeState(States.Idle);
        }

        private void OnEnable()
        {
            ArcadeRacesManager.OnBoostStarted -= OnBoostStartedHandler;
            ArcadeRacesManager.OnBoostStarted += OnBoostStartedHandler;

            ArcadeRacesManager.OnStageStarted -= OnStageStartedHandler;
            ArcadeRacesManager.OnStageStarted += OnStageStartedHandler;

			ArcadeRacesManager.OnStageFinished -= OnStageFinishedHandler;
			ArcadeRacesManager.OnStageFinished += OnStageFinishedHandler;  

            ArcadeRacesManager.OnSubStageStarted -= OnSubStageStartedHandler;
            ArcadeRacesManager.OnSubStageStarted += OnSubStageStartedHandler;      
        }

        private void Start()
        {
            // The cast assumes the ArcadeManager singleton is an ArcadeRacesManager; any other
            // subclass makes this cast throw.
            _arcadeManager = (ArcadeRacesManager)Singleton<ArcadeManager>.Instance;
        }

        private void Update()
        {
            // While all conditions hold, the trigger is set again every frame, not only when the
            // multiplier first reaches 3.
            if(GameManager.State == GameManager.States.Arcade && _arcadeManager.State == ArcadeManager.States.Playing && State != States.Death && _arcadeManager.speedMultiplier >= 3f)
            {
                _animator.SetTrigger("TimeTravelSpeed");
            }
        }

        private void OnDisable()
        {
            ArcadeRacesManager.OnBoostStarted -= OnBoostStartedHandler;
            ArcadeRacesManager.OnStageStarted -= OnStageStartedHandler;
            ArcadeRacesManager.OnSubStageStarted -= OnSubStageStartedHandler;
			ArcadeRacesManager.OnStageFinished -= OnStageFinishedHandler;
        }
        
        private void Idle_Enter()
        {
            _rigidbody2D.gravityScale = 0f;
        }

        private void Driving_Enter()
        {
            _rigidbody2D.gravityScale = 1f;
        }

		private void Driving_Update()
		{
			if(GameManager.State == GameManager.States.Arcade) 
			{
                // After switching to Flying, the rest of this frame's update still runs. The
                // Playing check below fails in FinalStretch, so no input is processed.
                if(_arcadeManager.State == ArcadeManager.States.FinalStretch)
                {
                    ChangeState(States.Flying);
                }
                
				if(_arcadeManager.State == ArcadeManager.States.Playing && _currentSubStage != null) 
				{
					InControl.PlayerAction button = null;

					// Each check also requires a match with the current sub-stage's button, so
					// wrong buttons are ignored and at most one press counts per frame.
					if(GameManager.InputDeviceController.ArcadeInputProfile.Option1.WasPressed && _currentSubStage.button == ArcadeRacesStage.ArcadeRacesSubStage.Buttons.Option1)
					{
						button = GameManager.InputDeviceController.ArcadeInputProfile.Option1;
					}

					if(GameManager.InputDeviceController.ArcadeInputProfile.Option2.WasPressed && _currentSubStage.button == ArcadeRacesStage.ArcadeRacesSubStage.Buttons.Option2)
					{
						button = GameManager.InputDeviceController.ArcadeInputProfile.Option2;
					}

					if(GameManager.InputDeviceController.ArcadeInputProfile.Option3.WasPressed && _currentSubStage.button == ArcadeRacesStage.ArcadeRacesSubStage.Buttons.Option3)
					{
						button = GameManager.InputDeviceController.ArcadeInputProfile.Option3;
					}

					if(button != null)
					{
                        if(ChrisArcadeRacesController.OnButtonPressed != null)
                        {
                            ChrisArcadeRacesController.OnButtonPressed(button);
                        }
                        // The push uses the stage-based tapImpulse and is added on top of the
                        // current velocity. The next FixedUpdate then clamps the result.
                        _rigidbody2D.AddForce(Vector2.up * tapImpulse, ForceMode2D.Impulse);
                    }
				}
            }
		}

        private void Driving_FixedUpdate()
        {  
            if(GameManager.State == GameManager.States.Arcade) 
            {
                // Example: with tapImpulse 3.27 and velocity y of 5, velocity becomes (0, 3.27).
                // Note that either clamp also sets horizontal velocity to zero.
                if(_rigidbody2D.velocity.y > tapImpulse)
                {
                    _rigidbody2D.velocity = Vector2.up * tapImpulse;
                }
                else if(_rigidbody2D.velocity.y < -tapImpulse)
                {
                    _rigidbody2D.velocity = Vector2.down * tapImpulse;
                }
                
                // Death on fall
                if(_rigidbody2D.position.y < 4f)
                {
                    ChangeState(States.Death);
                }
            }
        }

        private void Boost_Enter()
        {
            if(boostCameraShakePreset != null) 
                GameManager.CSCamera.Shake(boostCameraShakePreset);

            _fireLeft.GetComponent<AudioSource>().Play();
            _fireLeft.Play();
            
            _fireRight.GetComponent<AudioSource>().Play();
            _fireRight.Play();

            // A sibling object named "Colliders" under the parent is turned off for the whole
            // boost and turned back on in Boost_Exit.
            transform.parent.Find("Colliders").gameObject.SetActive(false);

            _rigidbody2D.gravityScale = 1f;
            // Zeroing velocity first makes every boost launch with the same upward impulse of 8,
            // whatever the car was doing before.
            _rigidbody2D.velocity = Vector2.zero;

            _rigidbody2D.AddForce(Vector2.up * 8f, ForceMode2D.Impulse);
        }
        private void Boost_Update()
        {
        }

        private void Boost_FixedUpdate()
        {
            if(GameManager.State == GameManager.States.Arcade) 
            {   
                // The flames and their sounds stop once the climb has slowed to 0.5 or less. The
                // isPlaying check makes this happen only once.
                if(_rigidbody2D.velocity.y <= 0.5f && _fireLeft.isPlaying)
                {
                    _fireLeft.Stop();
                    _fireRight.Stop();
                }
                
                // Falling speed is capped at 3. The car goes back to Driving only when it is both
                // at that cap and at or below y 10, and that is what releases the manager's second
                // WaitUntil.
                if(_rigidbody2D.velocity.y <= -3f)
                {
                    _rigidbody2D.velocity = Vector2.down * 3f;

                    if(_rigidbody2D.position.y <= 10f)
                    {
                        ChangeState(States.Driving);
                    }
                }
            }
        }

        private void Boost_Exit()
        {
            transform.parent.Find("Colliders").gameObject.SetActive(true);
        }

        private void Death_Enter()
        {
            GameManager.CSCamera.StopShaking(0.1f);
            // Setting the manager to GameOver hands the lost run to the manager's own handling of
            // that state.
            _arcadeManager.State = ArcadeManager.States.GameOver;
            _audioSource.gameObject.SetActive(false);
        }

        private void Flying_Enter()
        {
            GameManager.CSCamera.StopShaking(0.1f);
            _fireLeft.Play();
            _fireRight.Play();
            Debug.Log("FLIGHT");

            _audioSource.clip = boost2;
            _audioSource.volume = 1f;
            _audioSource.Play();

            transform.parent.Find("Colliders").gameObject.SetActive(false);

            // With gravity off and an impulse of 30, the car keeps rising until something else
            // stops it.
            _rigidbody2D.gravityScale = 0f;
            _rigidbody2D.AddForce(Vector2.up * 30, ForceMode2D.Impulse);
        }

        /// <summary>
        /// Waits half a second, then disables the object holding the SFX audio source.
        /// </summary>
        IEnumerator SFX()
        {
            yield return new WaitForSeconds(0.5f);
                _audioSource.gameObject.SetActive(false);  
        }
    }
}
