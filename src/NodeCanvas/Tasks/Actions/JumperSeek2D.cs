/*
 * Computes a vector from the agent's shadow toward the target, scaled to jumpDistance, and logs an
 * error. It ends the action only when the target is null, with failure. Update, stop and pause do
 * nothing.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using CrossingSouls;

namespace NodeCanvas.Tasks.Actions
{
    [Category("✫ Crossing Souls/Movement")]
    public class JumperSeek2D : ActionTask<CSRigidbody>
    {
        public BBParameter<Transform> target;
        public BBParameter<float> stoppingDistance;
        public BBParameter<float> jumpVerticalForce;
        public BBParameter<float> jumpDistance = 1f;



        protected override string OnInit()
        {
            // A null string tells NodeCanvas that initialisation succeeded.
            return null;
        }

        protected override void OnExecute()
        {
            DoJumpSeek();
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnStop()
        {
        }

        protected override void OnPause()
        {
        }

        void DoJumpSeek()
        {
            if (target.value != null)
            {
                Vector2 targetDistance = target.value.position - agent.ObjectWorldPosition.ShadowTransform.position;
                // Normalising fixes the length: a target 3 units to the right with jumpDistance 1
                // gives (1, 0).
                targetDistance = targetDistance.normalized * jumpDistance.value;

                Debug.LogError("No estoy empujando nada. Fix me si alguien me está usando");
            }
            else
            {
                EndAction(false);
            }


        }
    }
}
