/*
 * Sends a NavMeshAgent2D to where the target was when the action started; later target movement is
 * not followed. Execute succeeds at once if the feet are already close; otherwise it sets speed,
 * stopping distance and force and requests one path. Each update succeeds once no path is pending
 * and the agent has no destination left, and fails on Failure. Stopping or pausing cancels the
 * path and all forces on the enemy's rigidbody.
 */
using Telnoro.PathFinding;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using CrossingSouls.Entity.Enemies;
using CrossingSouls;

namespace NodeCanvas.Tasks.Actions
{
    /// <summary>
    /// Seek target using telnoro scripts
    /// </summary>
    [Category("✫ Crossing Souls/Movement")]
    [Description("Makes the agent Seek the PlayerManager within the navigation map")]
    public class Seek2D : ActionTask<NavMeshAgent2D>
    {

        [RequiredField]
        public BBParameter<float> speed;
        public BBParameter<Transform> targetPosition;
        public BBParameter<float> stoppingDistance;
        Vector2? lastRequest;
        Vector2 _targetPosition;
        EnemyManager _em;

        protected override string info
        {
            get { return "Seek ActiveCharacter"; }
        }


        protected override void OnExecute()
        {
            // Fetched before the early exit because OnStop reads it even when the action ended at
            // once; the GameObject must carry an EnemyManager.
            _em = agent.GetComponent(typeof(EnemyManager)) as EnemyManager;

            // Uses the agent's previous stopping distance; the parameter is applied only
            // afterwards.
            if (Vector2.Distance(agent.feet.position, targetPosition.value.position) < agent.stoppingDistance)
            {
                EndAction(true);
                return;
            }
            _targetPosition = targetPosition.value.position;
            agent.Speed = speed.value;
            agent.stoppingDistance = stoppingDistance.value;
            agent.force = 1f;
            Seek();
        }

        protected override void OnUpdate()
        {

            // Once the path is no longer pending, an empty destination counts as arrival.
            if (!agent.IsPathPending)
            {
                if (!agent.Destination.HasValue)
                {
                    EndAction(true);

                }
            }

            if (agent.pathState == NavMeshAgent2D.PathState.Failure)
            {
                EndAction(false);
            }
        }

        void Seek()
        {
            // Skips a new request when the destination equals the last one; OnStop clears it.
            if (lastRequest == null || lastRequest != _targetPosition)
            {
                agent.FindPath(_targetPosition, false);

            }
            lastRequest = _targetPosition;


        }

        protected override void OnStop()
        {
            lastRequest = null;

            if (agent.gameObject.activeSelf)
            {
                agent.CancelPath(true);
            }
            _em.EnemyController.CSRigidbody.CancelAllForces();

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
