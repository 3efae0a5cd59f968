/*
 * Pushes the agent straight away from a target for a fixed time. Every frame the velocity is set
 * to speed along the unit vector from the target to the agent, and a timer counts down; the action
 * succeeds when the timer runs out. stopAtEnd decides whether stopping or pausing zeroes the
 * velocity.
 */
using CrossingSouls;

using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    /// <summary>
    /// Flee from target using telnoro scripts
    /// </summary>
    [Description("Makes the agent Flee the PlayerManager within the navigation map")]
    [Category("✫ Crossing Souls/Movement")]
    public class Flee2D : ActionTask<CSRigidbody>
    {

        [RequiredField]
        public BBParameter<float> speed;
        public BBParameter<float> fleeTime;
        public BBParameter<Transform> targetPosition;
        public BBParameter<float> force;
        public BBParameter<bool> stopAtEnd;
        float _fleeTimer;


        protected override string info
        {
            get { return "Flee ActiveCharacter"; }
        }


        protected override void OnExecute()
        {

            // The timer restarts on every run; a fleeTime of 0 ends the action on the first
            // update.
            _fleeTimer = fleeTime.value;

        }

        protected override void OnUpdate()
        {
            // When the agent sits on the target, the normalized vector is zero, so the velocity is
            // zero.
            Vector2 direcction = (agent.CurrentPosition - targetPosition.value.position.ToVector2()).normalized;
            agent.SetVelocity(direcction * speed.value, CSRigidbody.CollisionTypes.Everything);
            _fleeTimer -= Time.deltaTime;
            if (_fleeTimer <= 0f)
            {
                EndAction(true);

            }
        }

        protected override void OnStop()
        {
            if (stopAtEnd.value)
                agent.SetVelocity(Vector2.zero, CSRigidbody.CollisionTypes.Everything);
        }

        protected override void OnPause()
        {
            OnStop();
        }

        public override void OnDrawGizmos()
        {
        }
    }
}
