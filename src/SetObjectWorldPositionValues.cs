/*
 * Writes current and shadow levels into the target object's ObjectWorldPosition component and
 * ends; the cast gives null when that component is absent.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using CrossingSouls;


[Category("✫ Crossing Souls")]
public class SetObjectWorldPositionValues : ActionTask {

    public BBParameter<GameObject> target;
    public BBParameter<int> currentLevel;
    public BBParameter<int> shadowLevel;



    protected override void OnExecute() {        
        ObjectWorldPosition objectworld = target.value.GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        objectworld.CurrentLevel = currentLevel.value;
        objectworld.ShadowLevel = shadowLevel.value;
        EndAction();

    }
}
