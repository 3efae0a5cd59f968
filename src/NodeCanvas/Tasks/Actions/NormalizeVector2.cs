/*
 * Rescales a blackboard Vector2 in place to length multiply and succeeds at once; a zero vector
 * stays zero because Unity's normalized returns zero for it.
 */
namespace NodeCanvas.Tasks.Actions {

    using UnityEngine;
    using ParadoxNotion.Design;
    using NodeCanvas.Framework;

    [Category("✫ Blackboard")]
    public class NormalizeVector2 : ActionTask {

        public BBParameter<Vector2> targetVector;
        public BBParameter<float> multiply = 1;

        protected override void OnExecute() {

            targetVector.value = targetVector.value.normalized * multiply.value;
            EndAction(true);
        }
    }
}
