/*
 * Runs an arcade minigame as a state machine whose State setter carries out each state's entry
 * work. Setting StartSequence plays the starting cutscene, or goes straight to Tutorial when there
 * is none, and the cutscene's finish event also leads to Tutorial. Starting runs a localized
 * countdown that ends by setting Playing. GameOver and EndSequence run FinishGame, FinalStretch
 * runs WinGame, and Won runs ChangeScene; these coroutines do nothing here and subclasses override
 * them. The arcade pause binding is cleared in most states and restored only on entering Playing,
 * and it is cleared again whenever GameManager enters its Arcade state outside Playing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityToolbag;
using DG.Tweening;
using CinemaDirector;

namespace CrossingSouls.Arcade
{
    public class ArcadeManager : Singleton<ArcadeManager>
    {
        public enum States {
            StartSequence,
            Tutorial,
            Starting,
            Playing,
            GameOver,
            FinalStretch,
            Won,
            EndSequence,
        }

        public delegate void ChangeState(States state);
        /// <summary>
        /// Initialized with an empty delegate, so Invoke works even when nothing has subscribed.
        /// </summary>
        public static event ChangeState statedChanged = delegate { };

        [SerializeField]
        protected RectTransform tutorial;
        [SerializeField]
        protected Text countDown;
        [SerializeField]
        protected Text gameOver;
        [SerializeField]
        protected GameObject StartingCutScene;
        [SerializeField]
        protected GameObject EndingCutScene;
        [SerializeField]
        protected TeleportInfo exitScene;

        /// <summary>
        /// Localization keys that subclasses can use as countdown steps.
        /// </summary>
        protected const string ready = "_Ready"; 
        protected const string steady = "_Steady";     
        protected const string wellDone = "_WellDone";

        protected Cutscene _startingCutScene;
        protected Cutscene _endingCutScene;
        
        protected States _gameState;
        public States State { get { return _gameState; } 
            set 
            {
                _gameState = value;
                // Listeners hear about a state before its entry work runs, so a state that sets
                // another one at once, such as StartSequence without a cutscene, fires
                // StartSequence and then Tutorial.
                statedChanged.Invoke(_gameState);
                switch (_gameState)
                {
                    case States.StartSequence:
                    {
                        // Pause is disabled while the cutscene or tutorial runs, and ResetBindings
                        // in Playing is the only place that restores it.
                        GameManager.InputDeviceController.ArcadeInputProfile.Pause.ClearBindings();
                        if (_startingCutScene != null)
                            _startingCutScene.Play();
                        else
                            State = States.Tutorial;
                        break;
                    }
                    case States.Tutorial:
                    {
                        GameManager.InputDeviceController.ArcadeInputProfile.Pause.ClearBindings();
                        tutorial.gameObject.SetActive(true);
                        break;
                    }
                    case States.Starting:
                    {
                        // Shows each step for one second, so with three steps the game reaches
                        // Playing after three seconds.
                        StartCoroutine(CountDown(1f, countDownSteps, States.Playing));
                        break;
                    }
                    case States.Playing:
                    {
                        GameManager.InputDeviceController.ArcadeInputProfile.Pause.ResetBindings();
                        break;
                    }
                    case States.GameOver:
                    {
                        GameManager.InputDeviceController.ArcadeInputProfile.Pause.ClearBindings();
                        StartCoroutine(FinishGame());
                        break;
                    }
                    // EndSequence shares FinishGame with GameOver but leaves the pause binding as
                    // it is.
                    case States.EndSequence:
                    {
                        StartCoroutine(FinishGame());
                        break;
                    }
                    case States.FinalStretch:
                    {
                        StartCoroutine(WinGame());
                        break;
                    }
                    case States.Won:
                    {
                        GameManager.InputDeviceController.ArcadeInputProfile.Pause.ClearBindings();
                        StartCoroutine(ChangeScene());
                        break;
                    }
                    default:
                        break;
                }
            } 
        }

        /// <summary>
        /// Shown as a 0 to 10 slider in the Inspector.
        /// </summary>
        [Range(0, 10)]
        public float speedMultiplier = 1f;
        /// <summary>
        /// Each entry is looked up as a key in the Menu localization database, not shown as it
        /// stands.
        /// </summary>
        protected string[] countDownSteps = new string[] { "READY", "STEADY", "RUN!!!" };

        protected virtual void Awake()
        {
            if (StartingCutScene != null)
            {
                _startingCutScene = StartingCutScene.GetComponent(typeof(Cutscene)) as Cutscene;
                // Removing the handler before adding it keeps it from being registered twice if
                // Awake runs again on the same cutscene.
                _startingCutScene.CutsceneFinished -= OnFinishedStartingCutScene;
                _startingCutScene.CutsceneFinished += OnFinishedStartingCutScene;
            }

            if (EndingCutScene != null)
            {
                _endingCutScene = EndingCutScene.GetComponent(typeof(Cutscene)) as Cutscene;
                _endingCutScene.CutsceneFinished -= OnFinishedEndingCutScene;
                _endingCutScene.CutsceneFinished += OnFinishedEndingCutScene;
            }

            // Init Dotween library to get it ready for use
            DOTween.Init();
        }

        /// <summary>
        /// Setting the state here starts the whole sequence, so Awake has already hooked up the
        /// cutscene events by this point.
        /// </summary>
        protected virtual void Start()
        {
            State = States.StartSequence;
        }

        protected virtual void Update()
        {

        }

        protected virtual void OnEnable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            GameManager.OnStateChanged -= OnGameManagerStateChange;
            GameManager.OnStateChanged += OnGameManagerStateChange;
        }

        void OnGameManagerStateChange(GameManager.States state)
        {
            // Stops the pause binding from coming back through the GameManager's Arcade state
            // while the minigame is still in a cutscene, tutorial or countdown.
            if (state == GameManager.States.Arcade && _gameState != States.Playing)
            {
                GameManager.InputDeviceController.ArcadeInputProfile.Pause.ClearBindings();
            }
        }

        protected virtual void OnDisable()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            GameManager.OnStateChanged -= OnGameManagerStateChange;

            // Passing false kills every running tween without jumping it to its end values.
            DOTween.KillAll(false);
        }

        protected virtual void OnSceneLoaded(Scene newScene, LoadSceneMode mode)
        {

        }
            
        protected virtual IEnumerator CountDown(float time, string[] steps, States nextState)
        {
            countDown.gameObject.SetActive(true);
            for (int i = 0; i < steps.Length; i++)
            {
                // The arcade font is set on every step as well as the text.
                countDown.font = i18n.GetFont(i18n.LanguageFontEnum.Arcades);
                countDown.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, steps[i]);
                yield return new WaitForSeconds(time);
            }
            // The next state is set before the countdown text is hidden, so its entry work runs
            // while the last step is still on screen.
            State = nextState;
            countDown.gameObject.SetActive(false);
            yield break;
        }
        protected virtual IEnumerator FinishGame()
        {
            // Base versions of these coroutines wait one frame and do nothing else; subclasses
            // supply the real behaviour.
            yield return null;
        }
        protected virtual IEnumerator WinGame()
        {
            yield return null;
        }
        protected virtual IEnumerator ChangeScene()
        {
            yield return null;
        }

        protected void OnFinishedStartingCutScene(object sender, CutsceneEventArgs e)
        {
            // Fires when the starting cutscene ends and moves the game on to the tutorial.
            State = States.Tutorial;
        }
        protected void OnFinishedEndingCutScene(object sender, CutsceneEventArgs e)
        {
        }
    }
}
