/*
 * Sends a NavMeshAgent2D to random points around a fixed center, repeating after each arrival.
 * OnExecute fixes the center, applies speed, stopping distance and steering force, then requests
 * the first path. OnUpdate checks each frame for arrival with a successful path and either picks
 * the next point or ends. A path failure cancels movement and fails the action.
 */
using Telnoro.PathFinding;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions {
    using Telnoro.PathFinding;
    using ParadoxNotion.Design;
    using UnityEngine;
    using NodeCanvas.Framework;
    using CrossingSouls;
    using ParadoxNotion;

    [Category("✫ Crossing Souls/Movement")]
    [Description("Makes the agent wander randomly within the navigation map")]
    public class Wander2D : ActionTask<NavMeshAgent2D> {

        public BBParameter<float> speed;
        public BBParameter<int> repeat = 0;
        public BBParameter<Transform> target;
        public BBParameter<float> minWanderDistance = 5;
        public BBParameter<float> maxWanderDistance = 20;
        public BBParameter<float> StoppingDistance = 0.5f;
        public BBParameter<float> SteeringForce = 0.1f;
        public BBParameter<bool> randomPath = false;            

        int _repeat;
        Vector3 _targetPosition;

        protected override void OnExecute() {
            
            // The center is captured once per execution: the target's position if set, else the
            // agent's feet; later target movement is ignored.
            _targetPosition = target.value != null ? _targetPosition = target.value.position : agent.feet.position;
            // The first wander comes from OnExecute, so repeat 0 gives one destination and repeat
            // 2 gives three.
            _repeat = repeat.value;
            agent.stoppingDistance = StoppingDistance.value;
            agent.Speed = speed.value;
            agent.force = SteeringForce.value;
            DoWander();
        }

        protected override void OnUpdate() {
            // Arrival needs no pending path, remaining distance within stopping distance, and a
            // successful path state.
            if (!agent.IsPathPending && agent.RemainingDistance <= agent.stoppingDistance && agent.pathState == NavMeshAgent2D.PathState.Success) {
                _repeat--;
                if (_repeat >= 0) {
                    DoWander();
                } else {
                    EndAction();
                }
                
            }

            if (agent.pathState == NavMeshAgent2D.PathState.Failure) {
                OnStop();
                EndAction(false);
            }
        }

        void DoWander()
        {    
            Vector2 position = Utils.RandomPositionArroundCenter(_targetPosition,minWanderDistance.value, maxWanderDistance.value);
            agent.FindPath(position, randomPath.value);
        }

		protected override void OnStop() {
            // CancelPath is skipped for an inactive GameObject.
            if (agent.gameObject.activeSelf) {
                agent.CancelPath(true);
            }
	    }
    }
}
