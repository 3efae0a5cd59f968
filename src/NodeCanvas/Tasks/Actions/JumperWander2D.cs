/*
 * Picks wander vectors for a jumping agent. GetRandomDirection takes a random point in the unit
 * circle around either the position recorded at init or the current shadow position. It returns
 * the vector from the current position to that point, scaled to jumpDistance. The lifecycle
 * methods do nothing.
 */
using CrossingSouls;

using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    [Category("✫ Crossing Souls/Movement")]
    public class JumperWander2D : ActionTask<CSRigidbody>
    {
        public BBParameter<float> jumpVerticalForce;
        public BBParameter<float> jumpDistance = 1f;


        /// <summary>
        /// A plain field rather than a blackboard parameter, so it is set on the task itself and
        /// read in OnInit.
        /// </summary>
        public bool useStartingPos = false;
        private Vector2 _startingPos;

        protected override string OnInit()
        {


            // Captured once at init, so the anchor stays where the agent was then.
            if (useStartingPos)
                _startingPos = agent.ObjectWorldPosition.ShadowTransform.position;

            return null;
        }

        protected override void OnExecute()
        {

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

        private Vector2 GetRandomDirection()
        {
            Vector2 position = UnityEngine.Random.insideUnitCircle;
            if (useStartingPos)
            {
                position = _startingPos + position;
            }
            else
            {
                position = agent.ObjectWorldPosition.ShadowTransform.position.ToVector2() + position;
            }

            Vector2 direcction = position - agent.ObjectWorldPosition.ShadowTransform.position.ToVector2();
            // The length is jumpDistance unless the random point lands on the agent, in which case
            // the result is zero.
            direcction = direcction.normalized * jumpDistance.value;
            return direcction;
        }
    }
}
