/*
 * Demo countdown shown as "Demo ends in mm:ss". It reacts to GameManager state changes. The first
 * change into Playing starts a 1200-second timer. Once time has run out, a later change into
 * Playing stops the timer and loads the main menu. A change to MainMenu resets everything without
 * loading. The timer uses unscaled time, so it keeps running while the time scale is changed or
 * zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CrossingSouls;

public class PAXCounter : MonoBehaviour
{
    public const float DefaultTime = 1200f;
    /// <summary>
    /// The text stays hidden until fewer than this many seconds remain.
    /// </summary>
    public const float PlusTime = 300f;

    public Text textCounter;
    public float counter;

    public bool isStarted { get; set; }
    public bool isTimeEnd { get; set; }

    void OnEnable()
    {
        GameManager.OnStateChanged -= OnStateChanged;
        GameManager.OnStateChanged += OnStateChanged;
    }

    void OnDisable()
    {
        GameManager.OnStateChanged -= OnStateChanged;
    }

    void OnStateChanged(GameManager.States obj)
    {
        // Checks GameManager.State rather than the passed value.
        if (GameManager.State == GameManager.States.Playing)
        {
            if (!isStarted)
            {
                StartTimer();
            }
            else if (isStarted && isTimeEnd)
            {
                StopTimer();
            }
        }
        else if (GameManager.State == GameManager.States.MainMenu && isStarted)
        {
            isStarted = false;
            isTimeEnd = false;
            counter = 0;
            textCounter.enabled = false;
            StopAllCoroutines();
        }
    }

    void StartTimer()
    {
        isStarted = true;
        isTimeEnd = false;
        textCounter.enabled = false;
        counter = DefaultTime;
        StartCoroutine(CounterCO());
    }

    public void StopTimer()
    {
        isStarted = false;
        isTimeEnd = false;
        counter = 0;
        textCounter.enabled = false;
        StopAllCoroutines();

        // isStarted is already false here, so the resulting MainMenu state change skips the reset
        // branch. The next Playing state starts a fresh 1200-second timer.
        GameManager.SceneController.LoadLevel("MainMenu", false, GameManager.States.MainMenu, 0.25f, 0.25f, null, string.Empty);
    }

    IEnumerator CounterCO()
    {
        while (counter > 0)
        {
            counter -= Time.unscaledDeltaTime;

            // Example: counter 754.3 gives min 12 and sec floor(754.3 - 720) = 34, shown as
            // "12:34".
            float min = Mathf.Floor(counter / 60f);
            float sec = Mathf.Floor(counter - min * 60f);

            textCounter.text = "Demo ends in " + string.Format("{0:00}:{1:00}", min, sec);
            if(counter < PlusTime && !textCounter.enabled)
            {
                textCounter.enabled = true;
            }

            yield return null;
        }

        // Left true when the game is not Playing, so OnStateChanged can stop the timer later.
        isTimeEnd = true;

        if(GameManager.State == GameManager.States.Playing)
        {
            StopTimer();
        }
    }
}
