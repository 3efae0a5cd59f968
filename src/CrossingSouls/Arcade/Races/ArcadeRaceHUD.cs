/*
 * Drives the race HUD: a gas slider that follows the player's height every frame, and a progress
 * image that fills during each stage. Stage start and finish events from ArcadeRacesManager start
 * and stop a fill coroutine. ArcadeManager state changes trigger the show and hide animations.
 * Awake must find the player controller before Update reads it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CrossingSouls.Arcade.Races
{
    public class ArcadeRaceHUD : MonoBehaviour
    {
        public const float MinPlayerHeigh = 5f;
        public const float MaxPlayerHeight = 10f;

        public Slider gasPedale;
        public Image timeTraveler;

        private ChrisArcadeRacesController _playerController;
        private Coroutine _coroutine;
        private int _stageIndex;
        private Animator _anim;

        private void Awake()
        {
            _playerController = FindObjectOfType<ChrisArcadeRacesController>();
            timeTraveler.fillAmount = 0;
            _anim = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            // Removing each handler before adding it keeps a single subscription, so one event
            // never runs a handler twice.
            ArcadeRacesManager.OnStageStarted -= OnStageStarted;
            ArcadeRacesManager.OnStageStarted += OnStageStarted;

            ArcadeRacesManager.OnStageFinished -= OnStageFinished;
            ArcadeRacesManager.OnStageFinished += OnStageFinished;

            ArcadeManager.statedChanged -= OnArcadeManagerStateChanged;
            ArcadeManager.statedChanged += OnArcadeManagerStateChanged;
        }

        private void OnDisable()
        {
            ArcadeRacesManager.OnStageStarted -= OnStageStarted;
            ArcadeRacesManager.OnStageFinished -= OnStageFinished;

            ArcadeManager.statedChanged -= OnArcadeManagerStateChanged;
        }

        private void OnArcadeManagerStateChanged(ArcadeManager.States state)
        {
            if (state == ArcadeManager.States.Starting)
            {
                _anim.SetTrigger("Show");
            }
            else if (state == ArcadeManager.States.GameOver)
            {
                _anim.SetTrigger("Hide");
            }
        }

        private void OnStageStarted(ArcadeRacesStage stage)
        {
            // Counts started stages, so the first stage is 1 and the fourth gets the larger fill
            // share in StageTimer.
            _stageIndex++;
            _coroutine = StartCoroutine(StageTimer(stage.totalDuration));
        }

        private void OnStageFinished(ArcadeRacesStage stage)
        {
            // If the stage ends before its duration runs out, the fill stops where it is. The fill
            // is never reset, so stages add up along one bar.
            StopCoroutine(_coroutine);
        }

        private IEnumerator StageTimer(float inTime)
        {
            // The bar gains 0.31 over the fourth stage and 0.23 over any other, spread evenly over
            // the stage. Example: a 20-second stage fills 0.23 / 20 = 0.0115 per second.
            var amount = (_stageIndex != 4) ? 0.23f : 0.31f;
            amount /= inTime;

            float t = 0f;
            while (t < inTime)
            {
                t += Time.deltaTime;
                timeTraveler.fillAmount += amount * Time.deltaTime;
                yield return 0;
            }
        }

        private void Update()
        {
            gasPedale.value = Clamp01(_playerController.transform.position.y);
        }

        /// <summary>
        /// Maps a height in 5..10 to 0..1 by clamping, dividing by the minimum and subtracting 1,
        /// which works because the maximum is twice the minimum. Example: 7.5 gives 7.5 / 5 - 1 =
        /// 0.5, and 3 clamps to 5 and gives 0.
        /// </summary>
        public float Clamp01(float currentHeight)
        {
            var h = Mathf.Clamp(currentHeight, MinPlayerHeigh, MaxPlayerHeight);

            return h / MinPlayerHeigh - 1;
        }
    }
}
