/*
 * Configures the beats arcade mode on top of ArcadeManager. Enabling it switches the game to the
 * Arcade state, and Start sets a ready/steady/fight countdown and enters the start sequence.
 * Update leaves the tutorial on Interact, and the game only becomes Playing after the countdown.
 */
using System.Collections;
using UnityEngine;

namespace CrossingSouls.Arcade.Beats
{
    public class BeatsArcadeManager : ArcadeManager
    {
        const string fight = "_Fight";

        #region MonoBehaviour API
        protected override void OnEnable()
        {
            GameManager.ChangeState(GameManager.States.Arcade);
        }
        protected override void Start()
        {
            countDownSteps = new string[] { ready, steady, fight };

            State = States.StartSequence;
        }
        protected override void Update()
        {
            if (State == States.Tutorial)
            {
                if (GameManager.InputDeviceController.ArcadeInputProfile.Interact.WasPressed)
                {
                    tutorial.gameObject.SetActive(false);

                    State = States.Starting;
                }
            }
        }
        #endregion
        #region Arcade M protected API
        protected override IEnumerator CountDown(float time, string[] steps, States nextState)
        {
            // Yielding the base coroutine makes the switch to Playing wait until every countdown
            // step has run.
            yield return base.CountDown(time, steps, nextState);

            GameManager.ChangeState(GameManager.States.Playing);
        }
        #endregion
    }
}
