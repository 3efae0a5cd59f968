/*
 * Exercises more enemy tasks one at a time: level and field-of-vision conditions, grid path tasks,
 * rigidbody steering, and tasks that write the blackboard, toggle objects, pool prefabs or read
 * the animator. The path test uses Walker, which builds a map with one cell boxed in by walls so
 * that an unreachable goal exists. AITaskTests.Run ticks the path and steering actions frame by
 * frame. Point makes bare transforms to aim at. Several tests assert the state a task leaves
 * behind, such as a zero velocity or a cleared controller target.
 */
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using NodeCanvas.Tasks.Conditions;
using Telnoro.PathFinding;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class AIVariantTests : EngineTest
    {
        /// <summary>
        /// A new GameObject whose transform sits at the given point, used as a target that can be
        /// moved between checks.
        /// </summary>
        internal static Transform Point(Vector2 at) { var t = new GameObject("Point").transform; t.position = at; return t; }

        // An enemy with its path agent on a map whose cell (8,4) is walled in.
        static NavMeshAgent2D Walker(out EnemyManager enemy)
        {
            EnemyTests.Level();
            // The eight listed cells form the ring around (8,4), so no path into that cell exists.
            World.PathGrid(World.Map(10, 6, (7, 3), (8, 3), (9, 3), (7, 4), (9, 4), (7, 5), (8, 5), (9, 5)));
            enemy = EnemyTests.Enemy(World.Center(1, 2), 3f, typeof(NavMeshAgent2D));
            var agent = enemy.GetComponent<NavMeshAgent2D>();
            agent.feet = enemy.ObjectWorldPosition.ShadowTransform;
            agent.force = 1f; // the prefab's steering and arrival
            agent.slowingRadius = .5f;
            // One frame lets the agent and its grid start before the caller runs tasks.
            Engine.Frame();
            return agent;
        }

        [Fact]
        public void TheSameLevelAndFieldOfVisionConditionsAnswerByLevelsAndAngle()
        {
            EnemyTests.Level();
            var enemy = EnemyTests.Enemy(World.Center(2, 2), 3f);
            var hero = Tests.World.WorldKit.MakeHero(World.Center(4, 2));
            var bb = enemy.GetComponent<Blackboard>();
            Engine.Frame();
            var same = new PlayerInSameLevel { currentCharacterTarget = { value = hero.VisibleCharacter } };
            // Hero and enemy begin on the same level, so the condition answers true.
            Assert.True(same.CheckCondition(enemy, bb));
            Inspector.Set(hero.PlayerWorldPosition, "_currentLevel", 2); // jumping above reach
            Assert.False(same.CheckCondition(enemy, bb));
            // Level 1 answers true again, yet a raised shadow level below answers false, so the
            // shadow level is checked as well.
            Inspector.Set(hero.PlayerWorldPosition, "_currentLevel", 1);
            Assert.True(same.CheckCondition(enemy, bb));
            Inspector.Set(hero.PlayerWorldPosition, "_shadowLevel", 1);
            Assert.False(same.CheckCondition(enemy, bb));

            enemy.EnemyController.ViewDirection = Vector2.right;
            var target = Point(World.Center(4, 3));
            // The enemy looks right and the target lies two cells right and one up, inside a 90°
            // field.
            var fov = new TargetWithinFOV { target = { value = target }, fieldOfVision = { value = 90f } };
            Assert.True(fov.CheckCondition(enemy, bb));
            // Straight above the enemy the target is 90° off the view direction: outside a 90°
            // field, inside a 180° one.
            target.position = World.Center(2, 4);
            Assert.False(fov.CheckCondition(enemy, bb));
            fov.fieldOfVision.value = 180f;
            Assert.True(fov.CheckCondition(enemy, bb));
        }

        [Fact]
        public void PathTasksChaseAMovingTargetReachOrFailAPositionAndWander()
        {
            EnemyManager enemy;
            var agent = Walker(out enemy);
            var bb = enemy.GetComponent<Blackboard>();
            var target = Point(World.Center(4, 1));
            var seek = new Seek2DPlayer { speed = { value = 2f }, stoppingDistance = { value = .15f }, targetPosition = { value = target } };
            // Twenty frames do not end the chase; the task is still Running toward a target that
            // can move.
            Assert.Equal(Status.Running, AITaskTests.Run(seek, enemy, bb, 20));
            target.position = World.Center(2, 4); // the player moved: a new path
            // One frame per pass, up to 300, and every pass must still report Running until the
            // feet are within .3 of the new spot.
            for (int i = 0; i < 300 && Vector2.Distance(agent.feet.position, target.position) > .3f; i++)
                Assert.Equal(Status.Running, AITaskTests.Run(seek, enemy, bb, 1));
            Assert.True(Vector2.Distance(agent.feet.position, target.position) <= .3f);
            seek.EndAction(null); // the graph leaves the state near the player
            // Ending the action must leave the body at rest.
            Assert.Equal(Vector2.zero, enemy.GetComponent<CSRigidbody>().Velocity);

            var go = new FindPathToPosition2D { speed = { value = 3f }, stoppingDistance = { value = .15f }, targetPosition = { value = World.Center(5, 1) } };
            // Success within 300 frames, with the feet stopped within .3 of cell (5,1).
            Assert.Equal(Status.Success, AITaskTests.Run(go, enemy, bb, 300));
            Assert.True(Vector2.Distance(agent.feet.position, World.Center(5, 1)) < .3f);
            var walled = new FindPathToPosition2D { speed = { value = 3f }, stoppingDistance = { value = .15f }, targetPosition = { value = World.Center(8, 4) } };
            // The boxed-in cell has no path, so the task fails within 60 frames.
            Assert.Equal(Status.Failure, AITaskTests.Run(walled, enemy, bb, 60));

            UnityEngine.Random.InitState(2); // a wander point drawn inside a wall fails the task: draw a known sequence
            var wander = new Wander2D { speed = { value = 3f }, repeat = { value = 1 }, minWanderDistance = { value = .5f }, maxWanderDistance = { value = 1f }, StoppingDistance = { value = .2f } };
            // One wander (repeat 1) of .5 to 1 units, drawn from this seed, must end in Success
            // within 400 frames.
            Assert.Equal(Status.Success, AITaskTests.Run(wander, enemy, bb, 400));
        }

        [Fact]
        public void SteeringTasksFollowToStoppingDistanceAndWanderAroundATarget()
        {
            EnemyTests.Level();
            var enemy = EnemyTests.Enemy(World.Center(2, 2), 3f);
            var bb = enemy.GetComponent<Blackboard>();
            var body = enemy.GetComponent<CSRigidbody>();
            var target = Point(World.Center(6, 2));
            Engine.Frame();
            var follow = new FollowTargetWithRigidbody { targetPosition = { value = target }, speed = { value = 3f }, force = { value = 1f }, stoppingDistance = { value = .5f } };
            // With force 1 and a stopping distance of .5, the follow ends in Success.
            Assert.Equal(Status.Success, AITaskTests.Run(follow, body, bb, 300));
            // The body stops at rest between .3 and .55 from the target, around its .5 stopping
            // distance.
            Assert.InRange(Vector2.Distance(body.CurrentPosition, target.position), .3f, .55f);
            Assert.Equal(Vector2.zero, body.Velocity);

            // The controller's target is set here so the last check can see the task clear it.
            enemy.EnemyController.Target = target;
            var around = new WanderAroundTarget { target = { value = target }, speed = { value = 3f }, repeatWander = { value = 1f }, minWanderDistance = { value = 1.2f }, maxWanderDistance = { value = 1.5f }, stopBetweenWanders = { value = true }, wanderForce = { value = 1f } };
            // One wander around the target at 1.2 to 1.5 units, stopping between wanders, must end
            // within 600 frames.
            Assert.Equal(Status.Success, AITaskTests.Run(around, enemy, bb, 600));
            Assert.InRange(Vector2.Distance(body.CurrentPosition, target.position), .2f, 2.6f);
            Assert.Equal(Vector2.zero, body.Velocity);
            // Ending the wander leaves the controller with no target.
            Assert.Null(enemy.EnemyController.Target);
        }

        [Fact]
        public void BlackboardAndObjectTasksWriteTheirResultsOrFailWithoutTheirObject()
        {
            var bar = EnemyTests.Level();
            var enemy = EnemyTests.Enemy(World.Center(2, 2), 3f);
            var bb = enemy.GetComponent<Blackboard>();
            var animator = enemy.EnemyAnimation.Animator;
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            controller.AddState("Smash", new AnimationClip { name = "Smash", length = 1f });
            controller.AddTransition(null, "Smash", "Smash", true);
            animator.runtimeAnimatorController = controller;
            Engine.Frame();
            // This local Run calls each action once, with no frames between.
            System.Func<ActionTask, Status> Run = t => t.ExecuteAction(enemy, bb);

            var v = new NormalizeVector2 { targetVector = { value = new Vector2(3f, 4f) }, multiply = { value = 2f } };
            Run(v);
            // (3,4) has length 5, so normalized it is (.6,.8); multiplied by 2 it is (1.2,1.6),
            // written back into the same variable.
            Assert.Equal(new Vector2(1.2f, 1.6f), v.targetVector.value);
            var save = new SaveValueInBlackboard { value = { value = 7f }, saveAs = { name = "Health" } };
            Run(save);
            Assert.Equal(7f, bb.GetValue<float>("Health"));
            Run(new SetObjectWorldPositionValues { target = { value = enemy.gameObject }, currentLevel = { value = 2 }, shadowLevel = { value = 1 } });
            Assert.Equal(1, enemy.ObjectWorldPosition.ShadowLevel);
            // ToggleComponent looks the component up by type name on the agent given: EnemyAudio
            // exists and is switched off, while the Laser name gives Failure.
            Assert.Equal(Status.Success, new ToggleComponent { type = { value = "EnemyAudio" } }.ExecuteAction(enemy.transform, bb));
            Assert.False(enemy.GetComponent<EnemyAudio>().enabled);
            Assert.Equal(Status.Failure, new ToggleComponent { type = { value = "Laser" } }.ExecuteAction(enemy.transform, bb));
            var sfx = enemy.transform.Find("SFX").gameObject;
            Assert.Equal(Status.Success, Run(new ToggleGameObject { gameObject = { value = sfx } }));
            Assert.False(sfx.activeSelf);
            // With no gameObject set, the toggle fails.
            Assert.Equal(Status.Failure, Run(new ToggleGameObject()));
            Run(new UpdateEnemyHealthBar { enemyName = { value = "Skeleton" }, maxHealth = { value = 5f }, currentHealth = { value = 2f } });
            // The health bar returned by Level takes the max and current health given.
            Assert.Equal(5f, bar.health.maxValue);
            Assert.Equal(2f, bar.health.value);
            // The clone is placed at the SFX object's position and saved to the Clone variable.
            var pool = new PoolPrefabInstantiate { prefab = { value = EnemyTests.ProjectilePrefab() }, position = { value = sfx }, level = { value = 1 }, saveCloneAs = { name = "Clone" } };
            Run(pool);
            var clone = bb.GetValue<GameObject>("Clone");
            Assert.True(clone.activeSelf);
            Assert.Equal((Vector2)sfx.transform.position, (Vector2)clone.transform.position);

            animator.SetTrigger("Hit");
            new ResetTrigger { parameter = { value = "Hit" } }.ExecuteAction(animator, bb);
            // Resetting the trigger clears the bool read back from it.
            Assert.False(animator.GetBool("Hit"));
            enemy.EnemyAnimation.Attack("Smash"); // its trigger: the controller goes to Smash
            Engine.Frame();
            var state = new CheckMecanimStateName { stateName = { value = "Smash" }, normalizedTime = { value = .5f } };
            // One frame into the 1 s Smash clip, the normalized time is still below .5.
            Assert.False(state.CheckCondition(animator, bb));
            Engine.Frames(39);
            // After 39 more frames the time is past half the clip and the check passes; the Idle
            // name fails.
            Assert.True(state.CheckCondition(animator, bb));
            state.stateName.value = "Idle";
            Assert.False(state.CheckCondition(animator, bb));
        }
    }
}
