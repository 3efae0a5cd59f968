/*
 * Drives a NavMeshAgent2D to a fixed blackboard position. Execute succeeds at once if the feet are
 * already close; otherwise it sets speed and stopping distance and requests a path. Each update
 * succeeds when no path is pending, the remaining distance is within the stopping distance and the
 * path state is Success, and fails on Failure. Stopping or pausing forgets the last request and
 * cancels the path.
 */
using Telnoro.PathFinding;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    /// <summary>
    /// Seek target using telnoro scripts
    /// </summary>
    [Description("Makes the agent find a path to the given position")]
    [Category("✫ Crossing Souls/Movement")]
    public class FindPathToPosition2D : ActionTask<NavMeshAgent2D>
    {
        [RequiredField]
        public BBParameter<float> speed;
        public BBParameter<Vector2> targetPosition;
        public BBParameter<float> stoppingDistance;

        /// <summary>
        /// Last requested destination; cleared in OnStop so the next run always asks for a new
        /// path.
        /// </summary>
        Vector2? lastRequest;

        protected override string info
        {
            get { return "Seek ActiveCharacter"; }
        }


        protected override void OnExecute()
        {
            // Compares against the agent's stopping distance as it stands before the parameter
            // below replaces it.
            if (Vector2.Distance(agent.feet.position, targetPosition.value) < agent.stoppingDistance)
            {
                EndAction(true);
                return;
            }
            agent.Speed = speed.value;
            agent.stoppingDistance = stoppingDistance.value;
            FindPath();
        }

        protected override void OnUpdate()
        {
            if (!agent.IsPathPending && agent.RemainingDistance <= agent.stoppingDistance && agent.pathState == NavMeshAgent2D.PathState.Success)
            {
                EndAction(true);
            }

            if (agent.pathState == NavMeshAgent2D.PathState.Failure)
            {
                EndAction(false);
            }
        }

        void FindPath()
        {
            if (lastRequest == null || lastRequest != targetPosition.value)
            {
                agent.FindPath(targetPosition.value, false);

            }
            lastRequest = targetPosition.value;
        }

        protected override void OnStop()
        {
            lastRequest = null;

            // CancelPath is called only while the agent's GameObject is active.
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
