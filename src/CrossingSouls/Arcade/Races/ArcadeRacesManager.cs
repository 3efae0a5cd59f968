/*
 * Runs the races arcade mode as a subclass of ArcadeManager. When the inherited state becomes
 * Playing, it starts a coroutine that steps through the configured stages and raises static events
 * that the player controller listens to. For each stage it raises speedMultiplier by 0.5 and fires
 * a boost. It then waits for the player to enter Boost and come back to Driving, and plays each
 * sub-stage for its duration. After the second stage it spawns the final canyon and tracks, and
 * after the last stage it switches to FinalStretch. The win and finish coroutines slow or stop the
 * run, then load the next scene.
 */
namespace CrossingSouls.Arcade.Races
{
	using System.Collections;
	using UnityEngine;

	public class ArcadeRacesManager : ArcadeManager 
	{
		public delegate void ArcadeRacesStageEvent (ArcadeRacesStage stage);
		public delegate void ArcadeRacesSubStageEvent (ArcadeRacesStage.ArcadeRacesSubStage subStage);

		/// <summary>
		/// These events are static, so handlers outlive any single manager instance, and
		/// subscribers must remove themselves, as the player controller does in OnDisable.
		/// </summary>
		public static event ArcadeRacesStageEvent OnBoostStarted;
		public static event ArcadeRacesStageEvent OnStageStarted;
		public static event ArcadeRacesStageEvent OnStageFinished;
        public static event ArcadeRacesSubStageEvent OnSubStageStarted;

		[SerializeField] 
		private Com.LuisPedroFonseca.ProCamera2D.ConstantShakePreset railRoadConstantShakePreset;

		[SerializeField] 
		public ArcadeRacesStage[] stages;

		[SerializeField]
		private ObstacleSpawnController obstacleSpawnController;

		/// <summary>
		/// Found by the "ArcadePlayer" tag in Start; DoRace polls its State to know when a boost
		/// has begun and ended.
		/// </summary>
		private ChrisArcadeRacesController _player;

		/// <summary>
		/// Third countdown label, used together with the inherited ready and steady labels.
		/// </summary>
		private const string drive = "_Drive";

		private AudioSource _audioSource;
        private AudioSource _buttonsAudioSource;

        private void OnStateChangedHandler(ArcadeManager.States state)
		{
			if(state == ArcadeManager.States.Playing) 
			{
				StartCoroutine(DoRace());
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Removing the handler before adding it keeps a single subscription when the component
			// is disabled and enabled again.
			statedChanged -= OnStateChangedHandler;
			statedChanged += OnStateChangedHandler;
		}

		protected override void Awake()
		{
			base.Awake();

			_audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
            // The button feedback sound is expected on the first child transform, separate from
            // the engine sound on this object.
            _buttonsAudioSource = transform.GetChild(0).GetComponent(typeof(AudioSource)) as AudioSource;
        }

        protected override void Start()
        {
            countDownSteps = new string[] { ready, steady, drive };

            _player = GameObject.FindGameObjectWithTag("ArcadePlayer").GetComponent(typeof(ChrisArcadeRacesController)) as ChrisArcadeRacesController;

            // The countdown steps are assigned before the state change so they are in place when
            // the start sequence runs.
            State = States.StartSequence;
        }

        protected override void Update()
        {
            // This override does not call base.Update, so a press of Interact during Tutorial
            // (while the game is in Arcade) is the only input handled here, and it moves to
            // Starting.
            if (GameManager.State == GameManager.States.Arcade && State == States.Tutorial && GameManager.InputDeviceController.ArcadeInputProfile.Interact.WasPressed)
            { 
                tutorial.gameObject.SetActive(false);
                State = States.Starting;
            }
        }

		protected override void OnDisable()
		{
			base.OnDisable();

			statedChanged -= OnStateChangedHandler;
		}
        
		protected IEnumerator DoRace()
		{
			for(int i = 0; i < stages.Length; i++) 
			{
				ArcadeRacesStage stage = stages[i];

				// The boost comes before the stage's events. Each stage adds 0.5, so after four
				// stages the multiplier is 2 above its starting value. The controller triggers
				// TimeTravelSpeed once it reaches 3.
				speedMultiplier += 0.5f;

				if(OnBoostStarted != null)
				{
					OnBoostStarted(stage);
				}

				_audioSource.clip = stage.engineClip;
				_audioSource.Play();

				// Wait for player boost particles
				yield return new WaitUntil(() => _player.State == ChrisArcadeRacesController.States.Boost);

				// Wait for player to return to driving
				yield return new WaitUntil(() => _player.State == ChrisArcadeRacesController.States.Driving);

				if(OnStageStarted != null)
				{
					OnStageStarted(stage);
				}

				// Sub-stages run in array order. Each one restarts the button sound and tells the
				// controller which button is now valid.
				for(int j = 0; j < stage.subStages.Length; j++) 
				{
					ArcadeRacesStage.ArcadeRacesSubStage subStage = stage.subStages[j];

					_buttonsAudioSource.Play();

					if(OnSubStageStarted != null)
					{
						OnSubStageStarted(subStage);
					}

					// The wait gets the sub-stage's duration and a predicate that checks the
					// GameManager is still in Arcade.
					yield return new WaitForSecondsWhile(subStage.duration, () => GameManager.State == GameManager.States.Arcade);
				}

				if(OnStageFinished != null)
				{
					OnStageFinished(stage);
				}

                // Index 1 is the second stage. If there are fewer than two stages, the final
                // canyon, its shake and the tracks are never spawned here.
                if (i == 1)
                {
                    if (railRoadConstantShakePreset != null) 
                        GameManager.CSCamera.ConstantShake(railRoadConstantShakePreset); 
                    
                    obstacleSpawnController.FinalCanyon();
                    obstacleSpawnController.TracksCalling();
				}
			}
            // Reached only after every stage has finished. FinalStretch makes the player
            // controller leave Driving for Flying.
            obstacleSpawnController.FinalTrainTracks();
            State = States.FinalStretch;
		}

		/// <summary>
		/// Eases the run to a stop after showing the localized well-done text. Each frame it
		/// removes 1.65 per second from speedMultiplier, with a floor of 0.25. Starting from 3,
		/// about 1.5 seconds removes roughly 2.5, so the multiplier ends near 0.5. After that the
		/// state becomes Won.
		/// </summary>
		protected override IEnumerator WinGame()
        {
			_audioSource.Stop();
            gameOver.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, ArcadeManager.wellDone);
            gameOver.gameObject.SetActive(true);

			float timer = 1.5f;

			while(timer >= 0)
            {
				float amount = Time.deltaTime * 1.65f; 

				if(speedMultiplier - amount < 0.25f)
				{
					speedMultiplier = 0.25f;
				}
				else
				{
					speedMultiplier -= amount;
				}

				timer -= Time.deltaTime;

                yield return null;
            }

			State = States.Won;
        }

		/// <summary>
		/// Waits one second, clears and hides the game-over text, then loads the exit scene's
		/// destination without a loading screen.
		/// </summary>
		protected override IEnumerator ChangeScene()
		{
            yield return new WaitForSeconds(1f);
            gameOver.text = string.Empty;
            gameOver.gameObject.SetActive(false);

			GameManager.SceneController.LoadLevelByID(exitScene.teleportDestination, exitScene.onlySceneName, loadingScreen: false, fadeInTime: 0.25f, fadeOutTime: 0.25f, actionAfterLoad: null);
		}

		/// <summary>
		/// On a lost run, stops the engine sound and all scrolling (the multiplier goes to 0),
		/// fades in and shows the game-over text. Two seconds later it reloads the current scene
		/// back into the Arcade state and destroys this manager.
		/// </summary>
		protected override IEnumerator FinishGame()
		{
			_audioSource.Stop();
			speedMultiplier = 0f;

            yield return GameManager.SceneController.FadeInIEnumerator(1.000f, () =>
            {
                gameOver.gameObject.SetActive(true);
            });

            yield return new WaitForSeconds(2f);
			GameManager.SceneController.LoadLevel(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, loadingScreen: false, nextState: GameManager.States.Arcade, fadeInTime: 0.000f, fadeOutTime: 0.100f);

			Destroy(gameObject);
		}

	}
}
