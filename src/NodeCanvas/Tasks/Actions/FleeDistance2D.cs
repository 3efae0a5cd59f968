/*
 * Pushes the agent straight away from a target until it is at least distanceToTarget from it. The
 * distance is checked once on execute, so an agent already far enough succeeds without moving, and
 * again after each frame's velocity update. With stopAtEnd set, stopping or pausing cancels all
 * forces on the rigidbody.
 */
using UnityEngine;
using NodeCanvas.Framework;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.Entity;
using CrossingSouls;

using ParadoxNotion.Design;

namespace NodeCanvas.Tasks.Actions
{
    /// <summary>
    /// Flee from target using telnoro scripts
    /// </summary>
    [Category("✫ Crossing Souls/Movement")]
    [Description("Makes the agent Flee the PlayerManager within the navigation map")]
    public class FleeDistance2D : ActionTask<CSRigidbody>
    {

        [RequiredField]
        public BBParameter<float> speed;
        public BBParameter<float> distanceToTarget;
        public BBParameter<Transform> targetPosition;
        public BBParameter<bool> stopAtEnd;


        protected override string info
        {
            get { return "Flee ActiveCharacter"; }
        }


        protected override void OnExecute()
        {
            base.OnExecute();
            checkFleeDistance();


        }

        protected override void OnUpdate()
        {
            Vector2 direcction = (agent.CurrentPosition - targetPosition.value.position.ToVector2()).normalized;
            // The velocity is set before the check, so the frame that ends the action has still
            // set it.
            agent.SetVelocity(direcction * speed.value, CSRigidbody.CollisionTypes.Everything);

            checkFleeDistance();
        }

        protected override void OnStop()
        {
            if (stopAtEnd.value)
            {
                agent.CancelAllForces();

            }
        }

        protected override void OnPause()
        {
            OnStop();

        }


        void checkFleeDistance()
        {
            // Inclusive bound: with distanceToTarget 3, a distance of 2.5 keeps fleeing and 3.0
            // succeeds.
            if (Vector2.Distance(agent.CurrentPosition, targetPosition.value.position.ToVector2()) >= distanceToTarget.value)
            {
                EndAction(true);

            }
        }

    }
}
