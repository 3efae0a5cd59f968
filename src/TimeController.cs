/*
 * MonoBehaviour with time helpers. A freeze coroutine sets Time.timeScale near zero for a span of
 * real time, then restores 1 and runs any queued actions. Other coroutines run a callback after
 * scaled or unscaled seconds, or once a condition holds. While enabled, the component subscribes
 * to GameManager.OnStateChanged with an empty handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimeController : MonoBehaviour
{
    public enum Templates
    {
        VeryLow = 6,
        Low = 10,
        Medium = 13,
        High = 17,
        VeryHigh = 20
    }

    const float pausedTimeScale = 0.0001f;
    const float playingTimeScale = 1.00f;
    private Queue<Action> actionQueue = new Queue<Action>();


    private List<Action> _actionsList = new List<Action>();


    #region MonoBehaviour Functions

    private void OnEnable()
    {
        // Removing before adding means repeated OnEnable calls never subscribe the handler twice.
        GameManager.OnStateChanged -= OnStateChange;
        GameManager.OnStateChanged += OnStateChange;

    }

    private void OnDisable()
    {
        GameManager.OnStateChanged -= OnStateChange;

    }

    #endregion

    #region Callback

    private void OnStateChange(GameManager.States state)
    {
    }
    #endregion

    #region Public Functions

    /// <summary>
    /// Freeze time the specified time, delay and action.
    /// IMPORTANT: It can only be added one action to the queue per cycle.
    /// </summary>
    /// <param name="time">Time.</param>
    /// <param name="delay">Delay.</param>
    /// <param name="action">Action.</param>
    private void FreezeGame(float time, float delay = 0, Action action = null )
    {
        // Queued actions run only when a freeze coroutine ends. The first freeze to finish runs
        // every queued action, including those queued by freezes still running.
        if (action != null)
            actionQueue.Enqueue(action);

        StartCoroutine(FreezeGameCoroutine(time, delay));
    }

    #endregion

    #region Coroutines

    private IEnumerator FreezeGameCoroutine(float time, float delay)
    {
        // The delay uses scaled time. If another freeze is active at timeScale 0.0001, a 1-second
        // delay lasts about 10000 real seconds.
        if (delay != 0)
            yield return new WaitForSeconds(delay);

        Time.timeScale = pausedTimeScale;

        // Real time is measured here because scaled time barely moves during the freeze. A time of
        // 0.1 lasts about 0.1 real seconds.
        float start = Time.realtimeSinceStartup;

        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }

        // Always restores a scale of 1, whatever the scale was before the freeze.
        Time.timeScale = 1f;

        while (actionQueue.Count > 0)
        {
            actionQueue.Dequeue()();
        }
    }

    private IEnumerator WaitForSecondsUnscaledCoroutine(float time, Action callback = null)
    {
        // Tracks pending callbacks, null ones included. Remove later drops the first equal entry.
        _actionsList.Add(callback);

        float t = Time.realtimeSinceStartup + time;

        while (Time.realtimeSinceStartup < t)
        {
            yield return null;
        }

        if(callback != null)
            callback();

        _actionsList.Remove(callback);
    }


    private IEnumerator WaitForSecondsCoroutine(float time, Action callback = null)
    {
        _actionsList.Add(callback);

        // Scaled time, unlike the unscaled variant above, so a freeze or pause stretches the wait.
        yield return new WaitForSeconds(time);
        if (callback != null)
            callback();

        _actionsList.Remove(callback);
    }

    private IEnumerator WaitUntilConditionCoroutine(Func<bool> condition, Action callback = null)
    {
        _actionsList.Add(callback);

        // The condition is polled once per frame.
        while(!condition())
        {
            // If the game leaves Playing before the condition holds, the coroutine ends without
            // calling callback, and its entry stays in _actionsList.
            if (GameManager.State != GameManager.States.Playing)
                yield break;
            yield return null;
        }

        if (callback != null)
            callback();

        _actionsList.Remove(callback);
    }

    #endregion
}
