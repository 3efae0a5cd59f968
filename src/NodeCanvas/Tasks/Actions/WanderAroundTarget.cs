/*
 * Makes an enemy circle a target by steering toward random points around it until a repeat count
 * runs out. WanderPoint samples a point between the min and max distance around the target and
 * resamples until a sight test from the enemy's shadow position passes, failing the action if it
 * never does. OnUpdate steers the CSRigidbody toward the point, mixing seek with avoidance of the
 * target, and picks a new point on arrival. Stopping can zero the velocity and always clears the
 * controller's Target.
 */
using UnityEngine;


namespace NodeCanvas.Tasks.Actions {
    using ParadoxNotion.Design;
    using NodeCanvas.Framework;
    using CrossingSouls.TileDev;
    using CrossingSouls.Entity.Enemies;
    using CrossingSouls;

    [Category("✫ Crossing Souls/Movement")]
    [Description("Wander arround target")]
    public class WanderAroundTarget : ActionTask<EnemyManager> {

        public BBParameter<float> speed;
        public BBParameter<float> repeatWander;
        public BBParameter<float> minWanderDistance = 5;
        public BBParameter<float> maxWanderDistance = 20;
        [RequiredField] public BBParameter<Transform> target;
        public BBParameter<bool> stopBetweenWanders;        
        public BBParameter<float> wanderForce;    

        Vector2 _tragetPositon;
        float _repeat;
        TileManager _tileManager;

        protected override string OnInit() {
            // Looked up once per task; every sight test in WanderPoint uses it.
            _tileManager = UnityEngine.Object.FindObjectOfType(typeof(TileManager)) as TileManager;
            return base.OnInit();
        }

        protected override void OnExecute() {
            WanderPoint();
            // Set after WanderPoint, which may already have ended the action with failure.
            _repeat = repeatWander.value;

        }

        protected override void OnUpdate() {

            // Example with repeatWander 2: after reaching the first point the count goes 1, 0, -1,
            // so three points are reached before the next update ends with success.
            if (_repeat >= 0) {
                // A point counts as reached within 1 unit.
                if (Vector2.Distance(agent.ObjectWorldPosition.CurrentPosition, _tragetPositon) >= 1) {
                    // Seek toward the point, then add a push away from the target, then limit the
                    // change against the current velocity with a 0.5 factor and speed.
                    Vector2 force = Utils.Seek(agent.ObjectWorldPosition.CurrentPosition, _tragetPositon, agent.EnemyController.CSRigidbody.Velocity, speed.value);
                    force += Utils.AvoidTarget(agent.ObjectWorldPosition.CurrentPosition, target.value.transform.position, agent.EnemyController.CSRigidbody.Velocity, minWanderDistance.value, minWanderDistance.value, wanderForce.value);
                    force = Utils.ApplySteering(force, agent.EnemyController.CSRigidbody.Velocity, 0.5f, speed.value);

                    // Steering runs every frame, so the velocity is overwritten each update while
                    // moving.
                    agent.EnemyController.CSRigidbody.SetVelocity(force, CSRigidbody.CollisionTypes.Everything);
                }
                else {
                    WanderPoint();
                    _repeat--;
                    // When not stopping, the previous velocity carries on toward the new point.
                    if(stopBetweenWanders.value)
                        agent.EnemyController.CSRigidbody.SetVelocity(Vector2.zero, CSRigidbody.CollisionTypes.Everything);
                }

            } else {
                EndAction(true);
            }
        }

        protected override void OnStop() {
            if(stopBetweenWanders.value)
                agent.EnemyController.CSRigidbody.SetVelocity(Vector2.zero, CSRigidbody.CollisionTypes.Everything);
            // Clears the controller's target even when the wander ends normally.
            agent.EnemyController.Target = null;
        }

        void WanderPoint() {
            _tragetPositon = Utils.RandomPositionArroundCenter(target.value.transform.position, minWanderDistance.value, maxWanderDistance.value);
            int timesTried = 0;
            // One initial sample plus up to 10 retries, each tested by SignOfView against the
            // "Wall" layer from the enemy's shadow position and level.
            while (!Tk2dPhysics.SignOfView(_tileManager, agent.EnemyController.ObjectWorldPosition.ShadowTransform.position, _tragetPositon, agent.EnemyController.ObjectWorldPosition.ShadowLevel, 4096, "Wall") && timesTried < 10) {
                _tragetPositon = Utils.RandomPositionArroundCenter(target.value.transform.position, minWanderDistance.value, maxWanderDistance.value);
                timesTried++;
            }
            // Only when all ten retries end without line of sight does the action fail; the last
            // point is still stored.
            if (timesTried == 10 && !Tk2dPhysics.SignOfView(_tileManager, agent.EnemyController.ObjectWorldPosition.ShadowTransform.position, _tragetPositon, agent.EnemyController.ObjectWorldPosition.ShadowLevel, 4096, "Wall"))
                EndAction(false);
        }


    }
}
