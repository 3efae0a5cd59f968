/*
 * Forwards Activable calls to UnityEvents set in the inspector, each after its own delay in
 * seconds, and can remove itself after a delayed action.
 */
using System.Collections;
using UnityEngine.Events;
using CrossingSouls.HazardsV2;
using UnityEngine;

public class UnityEventActivable : Activable {
    public float onDisabledelay;
    public float onActivedelay;
    public bool destroyAfterActive;
    public UnityEvent onActiveAction;
    public UnityEvent onDisableAction;

    public override void Active () {
        StartCoroutine (Action (onActivedelay, onActiveAction));
    }

    public override void Disable () {
        StartCoroutine (Action (onDisabledelay, onDisableAction));
    }

    /// <summary>
    /// Fires the activate event at once, without the delay.
    /// </summary>
    public override void Restore () {
        isActive = true;
        if (onActiveAction != null)
            onActiveAction.Invoke ();
    }

    IEnumerator Action (float delay, UnityEvent action) {
        yield return new WaitForSeconds (delay);
        if (action != null)
            action.Invoke ();

        if (destroyAfterActive) {
            // Destroys only this component, after either action, not its GameObject.
            Destroy (this);
        }
    }

}
