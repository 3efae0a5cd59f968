/*
 * Invokes its UnityEvent when any 2D collider enters its trigger, either on every entry or on the
 * first entry only.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnStateUnityEvent : MonoBehaviour
{
    public bool onlyOnce;
    public UnityEvent events;

    bool _done;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!_done && events != null)
        {
            // _done takes the value of onlyOnce, so with onlyOnce false it stays false and the
            // events fire on every entry.
            _done = onlyOnce;
            events.Invoke();
        }
    }
}
