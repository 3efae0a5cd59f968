/*
 * Looks up a component on the agent by type name and sets its enabled flag; a missing component or
 * one that is not a MonoBehaviour fails.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;


public class ToggleComponent : ActionTask<Transform> {

    public BBParameter<string> type;
    public BBParameter<bool> toggle; 

    protected override void OnExecute() {
        base.OnExecute();

        MonoBehaviour component = agent.GetComponent(type.value) as MonoBehaviour;
        if (component != null) {
            component.enabled = toggle.value;
            EndAction(true);
        }
        else
            EndAction(false);
    }
}
