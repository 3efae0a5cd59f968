/*
 * Enables or disables a collider from the blackboard; a missing collider fails the action.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;


public class ToggleCollider2D : ActionTask {

    public BBParameter<Collider2D> collider;
    public BBParameter<bool> status;

    protected override void OnExecute() {
        base.OnExecute();
        if (collider.value != null) {
            collider.value.enabled = status.value;
            EndAction(true);
        }
        else
            EndAction(false);
    }
}
