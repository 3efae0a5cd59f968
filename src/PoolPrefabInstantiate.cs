/*
 * Takes a pooled instance of a prefab at another object's world position and level, stores it in
 * the blackboard, and succeeds at once.
 */
using ParadoxNotion.Design;
using NodeCanvas.Framework;
using UnityEngine;
[Category("✫ Crossing Souls/PoolManager")]
public class PoolPrefabInstantiate : ActionTask {

    public BBParameter<GameObject> prefab;
    public BBParameter<GameObject> position;
    public BBParameter<int> level;
    [BlackboardOnly] public BBParameter<GameObject> saveCloneAs;


    protected override void OnExecute() {                        
        saveCloneAs.value = PrefabPoolingManager.Instance.GetPooledPrefab(prefab.value, position.value.transform.position, level.value);
        EndAction(true);
    }
}
