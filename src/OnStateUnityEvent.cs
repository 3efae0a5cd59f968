using UnityEngine;
using UnityEngine.Events;

public class OnStateUnityEvent : MonoBehaviour
{
    public bool onlyOnce;
    public UnityEvent events;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!onlyOnce && events != null)
        {
            events.Invoke();
        }
    }
}
