/*
 * Activates or deactivates a blackboard GameObject, failing when none is assigned.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;

[Category("GameObject")]
public class ToggleGameObject : ActionTask {

    [BlackboardOnly] public BBParameter<GameObject> gameObject;
    public BBParameter<bool> status;

    protected override void OnExecute() {        
        if (gameObject.value != null) {
            gameObject.value.SetActive(status.value);
            EndAction(true);
        }
        else
            EndAction(false);
    }
}
