/*
 * Steers the agent's shadow toward a target transform each frame with Utils.Seek, passing its
 * current velocity, force and speed. It succeeds once within stoppingDistance; stopping or pausing
 * zeroes the velocity.
 */
using UnityEngine;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using CrossingSouls;

namespace NodeCanvas.Tasks.Actions
{
    /// <summary>
    /// Seek target using rigidbodys 
    /// </summary>
    [Description("Follow the given target using Rigidbody")]
    [Category("✫ Crossing Souls/Movement")]
    public class FollowTargetWithRigidbody : ActionTask<CSRigidbody>
    {

        [RequiredField]
        public BBParameter<Transform> targetPosition;
        public BBParameter<float> speed;
        public BBParameter<float> force;
        public BBParameter<float> stoppingDistance;

        Vector2 _direction;

        protected override void OnUpdate()
        {
            // Assigning the Vector3 difference to a Vector2 keeps only x and y.
            _direction = targetPosition.value.position - agent.ObjectWorldPosition.ShadowTransform.position;
            // Squared lengths avoid a square root: a stoppingDistance of 0.5 compares against
            // 0.25.
            if (_direction.sqrMagnitude > stoppingDistance.value * stoppingDistance.value)
            {
                // Seek gets the shadow position, matching the distance test above.
                agent.SetVelocity(Utils.Seek(agent.ObjectWorldPosition.ShadowTransform.position.ToVector2(), targetPosition.value.position.ToVector2(), agent.Velocity, force.value, speed.value), CSRigidbody.CollisionTypes.Everything);
            }
            else
            {
                EndAction(true);
            }
        }
        protected override void OnStop()
        {
            agent.SetVelocity(Vector2.zero, CSRigidbody.CollisionTypes.Everything);

        }
        protected override void OnPause()
        {
            OnStop();
        }

    }
}
