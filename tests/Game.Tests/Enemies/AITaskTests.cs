/*
 * Drives single NodeCanvas action and condition tasks by hand, with no graph around them, against
 * enemies and bodies built on a small test map. Run stands in for the graph's ticking. The path
 * test uses it, and AIVariantTests reuses it. The other checks call ExecuteAction or
 * CheckCondition directly, once per step. Each test builds its world, lets a frame pass so
 * components start, and only then runs tasks against the agent and its Blackboard.
 */
using CrossingSouls;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using Telnoro.PathFinding;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class AITaskTests : EngineTest
    {
        // The graph's part: runs an action once per frame until it ends.
        internal static Status Run(ActionTask task, Component agent, IBlackboard bb, int maxFrames)
        {
            // The first call comes before any frame, so an action that ends at once returns
            // without one; at most maxFrames + 1 calls are made in all. A task still running after
            // them comes back as Running, which callers use to assert that it has not ended.
            var status = task.ExecuteAction(agent, bb);
            for (int i = 0; i < maxFrames && status == Status.Running; i++)
            {
                Engine.Frame();
                status = task.ExecuteAction(agent, bb);
            }
            return status;
        }

        [Fact]
        public void Seek2DWalksTheEnemyAlongThePathToWhereTheTargetStood()
        {
            EnemyTests.Level();
            var map = World.Map(10, 6);
            World.PathGrid(map);
            var enemy = EnemyTests.Enemy(World.Center(1, 2), 3f, typeof(NavMeshAgent2D));
            var agent = enemy.GetComponent<NavMeshAgent2D>();
            // Distances are measured from the feet, so the agent follows the shadow transform, and
            // the final check compares that same point with the target.
            agent.feet = enemy.ObjectWorldPosition.ShadowTransform;
            var target = new GameObject("Player").transform;
            target.position = World.Center(5, 4);
            Engine.Frame();
            var bb = enemy.GetComponent<Blackboard>();
            var seek = new Seek2D();
            seek.speed.value = 2f;
            seek.stoppingDistance.value = .15f;
            seek.targetPosition.value = target;

            // The walk from cell (1,2) to (5,4) must reach Success within 400 frames; the check
            // below then allows up to .5 between the feet and the target.
            Assert.Equal(Status.Success, Run(seek, enemy, bb, 400));
            Assert.True(Vector2.Distance(agent.feet.position, target.position) < .5f);
        }

        [Fact]
        public void CheckWallDetectionAnswersTrueWhenItsBodyRunsIntoAWallAndIntLerpWritesTheBlackboard()
        {
            World.Playing();
            World.Map(10, 4);
            var mover = World.Entity("Rock", World.Center(1, 1));
            var body = mover.GetComponent<CSRigidbody>();
            // The body reports contacts only on the Wall layer, which the wall object below is put
            // on.
            body.collisionLayer = LayerMask.GetMask("Wall");
            mover.SetActive(true);
            var wall = new GameObject("Wall");
            wall.layer = LayerMask.NameToLayer("Wall");
            wall.transform.position = World.Center(4, 1);
            wall.AddComponent<BoxCollider2D>().size = Vector2.one * .6f;
            var bb = mover.AddComponent<Blackboard>();
            var check = new CheckWallDetection();
            check.Enable(body, bb);
            Engine.Frame();
            // Before the body moves, the condition must answer false.
            Assert.False(check.CheckCondition(body, bb));

            body.SetVelocity(new Vector2(3f, 0f));
            bool hit = false;
            // Moving 3 units a second to the right from column 1, the body must reach the wall at
            // column 4 within 90 frames; the loop stops at the first true answer.
            for (int i = 0; i < 90 && !hit; i++)
            {
                Engine.Frame();
                hit = check.CheckCondition(body, bb);
            }
            Assert.True(hit);

            bb.AddVariable("Health", 0f);
            bb.AddVariable("Rage", .25f);
            var lerp = new IntLerp();
            lerp.current.name = "Health";
            lerp.percentage.name = "Rage";
            lerp.min.value = 2f;
            lerp.max.value = 10f;
            // IntLerp writes min + (max - min) × percentage into current: 2 + 8 × .25 = 4.
            Assert.Equal(Status.Success, lerp.ExecuteAction(body, bb));
            Assert.Equal(4f, bb.GetValue<float>("Health"));
        }
    

        [Fact]
        public void ActionsSteerTheBodyAtTheTargetAndToggleAColliderOrFailWithoutOne()
        {
            World.Playing();
            World.Map(10, 4);
            var mover = World.Entity("Rat", World.Center(1, 1));
            mover.SetActive(true);
            var bb = mover.AddComponent<Blackboard>();
            var body = mover.GetComponent<CSRigidbody>();
            var target = new GameObject("Player").transform;
            target.position = World.Center(1, 3);

            var steer = new SetCSRigidbodyVelocity();
            steer.target.value = target;
            steer.speed.value = 3f;
            Assert.Equal(Status.Success, steer.ExecuteAction(body, bb));
            // The target lies straight above the rat, two rows up, so the velocity is the
            // direction (0, 1) scaled by the speed 3.
            Assert.Equal(new Vector2(0f, 3f), body.Velocity);

            var collider = mover.transform.Find("Shadow/Collider").GetComponent<Collider2D>();
            var toggle = new ToggleCollider2D();
            toggle.collider.value = collider;
            toggle.status.value = false;
            Assert.Equal(Status.Success, toggle.ExecuteAction(body, bb));
            Assert.False(collider.enabled);
            var none = new ToggleCollider2D();
            // A toggle whose collider is never set fails instead of succeeding.
            Assert.Equal(Status.Failure, none.ExecuteAction(body, bb));
        }
    }
}
