/*
 * Two actions that take a pooled copy of a prefab on a given level, one at a transform's position
 * and one at a Vector3. Each stores the copy in a blackboard variable and succeeds. With no prefab
 * set they fail at once and nothing is spawned.
 */
using UnityEngine;
using NodeCanvas.Framework;
using CrossingSouls.Entity;
using CrossingSouls.Entity.Enemies;
using CrossingSouls;
using ParadoxNotion;

using ParadoxNotion.Design;

namespace NodeCanvas.Tasks.Actions
{

    [Category("✫ Crossing Souls")]
    public class InstantiatePrefab : ActionTask
    {
        public BBParameter<GameObject> prefab;
        public BBParameter<Transform> target;
        public BBParameter<int> level;

        /// <summary>
        /// Must be bound to a blackboard variable, so later nodes can reach the spawned object.
        /// </summary>
        [BlackboardOnly]
        public BBParameter<GameObject> saveCloneAs;


        protected override void OnExecute()
        {
            if (prefab.value != null)
            {

                // The target's position is read when the action runs, so a moving transform gives
                // its current spot.
                saveCloneAs.value = PrefabPoolingManager.Instance.GetPooledPrefab(prefab.value, target.value.position.ToVector2(), level.value);
                
                EndAction();
            }
            else
            {
                EndAction(false);
            }
        }
    }
    [Category("✫ Crossing Souls")]
    public class InstantiatePrefabPosition : ActionTask
    {
        public BBParameter<GameObject> prefab;
        public BBParameter<Vector3> target;
        public BBParameter<int> level;


        [BlackboardOnly]
        public BBParameter<GameObject> saveCloneAs;


        protected override void OnExecute()
        {
            if (prefab.value != null)
            {

                saveCloneAs.value = PrefabPoolingManager.Instance.GetPooledPrefab(prefab.value, target.value.ToVector2(), level.value);
                EndAction();
            }
            else
            {

                EndAction(false);
            }
        }
    }





}
