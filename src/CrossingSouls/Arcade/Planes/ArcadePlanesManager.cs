/*
 * Runs the planes arcade variant. It shows a progress bar during play and keeps the camera under a
 * constant wind shake from Start until the game is won or lost. The player leaves the tutorial by
 * pressing Interact, which starts the countdown. A win leads to a scripted level load after two
 * seconds, and a game over reloads the current scene in Arcade state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls.Player;
 
namespace CrossingSouls.Arcade.Planes
{
    public class ArcadePlanesManager : ArcadeManager
    {
        [SerializeField]
        private ConstantShakePreset windConstantShakePreset;

        private GameObject _progressBar;

        private const string fly = "_Fly";

        protected override void Start()
        {
            // Expects an object named UI with a child named ProgressBar to exist when Start runs.
            _progressBar = GameObject.Find("UI").transform.Find("ProgressBar").gameObject;
            // Uses the base class localization keys for the first two steps, plus this variant's
            // own fly key.
            countDownSteps = new string[] { ready, steady, fly };
            State = States.StartSequence;

            if (windConstantShakePreset != null) 
            { 
                GameManager.CSCamera.ConstantShake(windConstantShakePreset);
            }
        }

        protected override IEnumerator ChangeScene()
        {
            // Gives the win moment two seconds before the HUD is cleared and the next level starts
            // loading.
            yield return new WaitForSeconds(2f);

            gameOver.text = string.Empty;
            gameOver.gameObject.SetActive(false);
            _progressBar.SetActive(false);

            GameManager.SceneController.LoadLevelByID("lv10_underground_canal_01_PostArcade", 
                                                     "lv10_underground_canal_01", 
                                                     false, 
                                                     1f, 
                                                     0f, 
                                                     null, 
                                                     "LoadingScreen/12.5");
       }

        protected override void Update()
        {
            // The tutorial is dismissed only while the GameManager is in its Arcade state, on the
            // frame Interact is pressed.
            if(GameManager.State == GameManager.States.Arcade)
                if (State == States.Tutorial)
                    if (GameManager.InputDeviceController.ArcadeInputProfile.Interact.WasPressed)
                        if (State == States.Tutorial)
                        {
                            tutorial.gameObject.SetActive(false);
                            _progressBar.SetActive(true);
                            State = States.Starting;
                        }
                        
        }

        protected override IEnumerator WinGame()
        {
            yield return null;
            // A one-frame wait comes before the bar is hidden and the wind shake is faded out over
            // 0.1 seconds.
            _progressBar.SetActive(false);
            GameManager.CSCamera.StopShaking(.1f);
        }

        protected override IEnumerator FinishGame()
        {
            yield return new WaitForSeconds(3);
            // FinishGame also runs for EndSequence, but after the three-second wait only GameOver
            // goes on to show the message and reload the scene.
            if (State == States.GameOver)
            {
                _progressBar.SetActive(false);
                gameOver.gameObject.SetActive(true);
                yield return new WaitForSeconds(3);
                GameManager.CSCamera.StopShaking(.1f);
                // Reloads the active scene in Arcade state so the minigame starts again from
                // StartSequence.
                GameManager.SceneController.LoadLevel(SceneManager.GetActiveScene().name,
                                                      false,
                                                      GameManager.States.Arcade,
                                                      1f,
                                                      1f,
                                                      null,
                                                      string.Empty);
            }
        }
    }
}
