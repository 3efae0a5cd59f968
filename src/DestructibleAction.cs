/*
 * Invokes a UnityEvent when the sibling IDestructible raises OnDestroy, listening only while this
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(IDestructible))]
public class DestructibleAction : MonoBehaviour {
    public UnityEvent action;

    private IDestructible _destructible;

    void Awake() {
        _destructible = GetComponent(typeof(IDestructible)) as IDestructible;
    }

    void OnEnable() {
        // Removing before adding keeps a single subscription when the component is enabled again.
        _destructible.OnDestroy -= destroy;
        _destructible.OnDestroy += destroy;
    }

    private void OnDisable() {
        _destructible.OnDestroy -= destroy;
    }

    void destroy(CrossingSouls.ObjectWorldPosition ow) {
        if (action != null) {
            action.Invoke();
        }
    }
}
