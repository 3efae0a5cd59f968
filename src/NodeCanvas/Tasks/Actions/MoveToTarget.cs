/*
 * Hands the target, speed and collision type to CSRigidbody.MoveToTarget and succeeds when its
 * completion callback runs.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using CrossingSouls;


namespace NodeCanvas.Tasks.Actions
{
    [Category("✫ Crossing Souls/Movement")]
    public class MoveToTarget : ActionTask<CSRigidbody>
    {

        [RequiredField]
        public BBParameter<Transform> targetPosition;
        public BBParameter<float> speed;
        public BBParameter<CSRigidbody.CollisionTypes> collisionType;
        protected override void OnExecute()
        {
            // The action stays running until the callback fires; the return only leaves the
            // lambda.
            agent.MoveToTarget(targetPosition.value, speed.value, collisionType.value,sender=>{
                EndAction(true);
                return;

            });
        }


    }
}
