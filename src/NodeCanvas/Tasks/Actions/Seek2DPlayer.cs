/*
 * Chases a moving target with a NavMeshAgent2D. Execute succeeds at once if the feet are already
 * close; otherwise it sets speed and stopping distance and requests a path. Every update requests
 * a new path whenever the target's 2D position differs from the last requested one. After
 * starting, it ends only when stopped or paused from outside, which cancels the path if the agent
 * is active.
 */
using Telnoro.PathFinding;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using CrossingSouls;
using CrossingSouls.Entity.Enemies;

namespace NodeCanvas.Tasks.Actions
{
    /// <summary>
    /// Seek target using telnoro scripts
    /// </summary>
    [Category("✫ Crossing Souls/Movement")]
    [Description("Makes the agent Seek the target within the navigation map")]
    public class Seek2DPlayer : ActionTask<NavMeshAgent2D>
    {

        [RequiredField]
        public BBParameter<float> speed;
        public BBParameter<Transform> targetPosition;
        public BBParameter<float> stoppingDistance;
        Vector2 _targetPosition;


        protected override string info
        {
            get { return "Seek ActiveCharacter"; }
        }


        protected override void OnExecute()
        {
            if (Vector2.Distance(agent.feet.position, targetPosition.value.position) < agent.stoppingDistance)
            {
                EndAction(true);
                return;
            }
            _targetPosition = targetPosition.value.position;
            agent.Speed = speed.value;
            agent.stoppingDistance = stoppingDistance.value;
            Seek();
        }

        protected override void OnUpdate()
        {
            // Exact comparison: a move of 0.01 units triggers a new FindPath that frame.
            if (targetPosition.value.position.ToVector2() != _targetPosition)
            {
                Seek();

            }

        }

        void Seek()
        {
            // Refreshes the stored position first, so the next comparison is against this request.
            _targetPosition = targetPosition.value.position;
            agent.FindPath(_targetPosition, false);

        }

        protected override void OnStop()
        {
            if (agent.gameObject.activeSelf)
            {
                agent.CancelPath(true);
            }
        }

        protected override void OnPause()
        {
            OnStop();
        }

        public override void OnDrawGizmos()
        {
            if (agent != null && agent.Destination != null)
            {
                Gizmos.DrawLine(agent.Destination.Value, agent.feet.position);
            }
        }
    }
}
