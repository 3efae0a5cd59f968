/*
 * Tests NodeCanvas action tasks on their own, outside a graph. These are steering, tweens, utility
 * tasks that write to a Blackboard, and InstancePrefabInPath run on an enemy over a baked path
 * grid. Body sets the game to Playing, lays out a 12x6 map and returns the CSRigidbody of an
 * active "Rat" entity with a fresh Blackboard. Each task is either run through AITaskTests.Run
 * with a frame cap or called directly with ExecuteAction, and the test checks its Status.
 */
using System.Linq;
using CrossingSouls;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class TaskKindsTests : EngineTest
    {
        static CSRigidbody Body(Vector2 at, out Blackboard bb)
        {
            World.Playing();
            World.Map(12, 6);
            var go = World.Entity("Rat", at);
            go.SetActive(true);
            // The Blackboard is added after activation. It starts empty, and the tests declare any
            // variables they need.
            bb = go.AddComponent<Blackboard>();
            return go.GetComponent<CSRigidbody>();
        }

        static Transform Point(Vector2 at)
        {
            var t = new GameObject("Point").transform;
            t.position = at;
            return t;
        }

        [Fact]
        public void SteeringTasksFleeToTheirDistanceAndMoveToTheirTarget()
        {
            Blackboard bb;
            var body = Body(World.Center(4, 3), out bb);
            var player = Point(World.Center(3, 3));

            // The rat at tile (4,3) starts one tile (.64) from the player at (3,3). It flees until
            // it is 3 away, and the check allows up to 3.2.
            var far = new FleeDistance2D { speed = { value = 3f }, distanceToTarget = { value = 3f }, targetPosition = { value = player } };
            Assert.Equal(Status.Success, AITaskTests.Run(far, body, bb, 200));
            Assert.InRange(Vector2.Distance(body.CurrentPosition, player.position), 3f, 3.2f);

            // The move continues from wherever the flee ended and must reach within .2 of tile
            // (8,1).
            var move = new MoveToTarget { targetPosition = { value = Point(World.Center(8, 1)) }, speed = { value = 4f } };
            Assert.Equal(Status.Success, AITaskTests.Run(move, body, bb, 300));
            Assert.True(Vector2.Distance(body.CurrentPosition, World.Center(8, 1)) < .2f);
        }

        [Fact]
        public void TweenTasksLiftTheSpriteAndGlideTheBodyThenEndWhenTheirTweenDoes()
        {
            Blackboard bb;
            var body = Body(World.Center(2, 2), out bb);
            var hop = new TweenSpriteHeight { height = { value = .5f }, duration = { value = .5f } };
            // The first call starts the tween and reports Running. A call made after its .5 s have
            // passed reports Success.
            Assert.Equal(Status.Running, hop.ExecuteAction(body.ObjectWorldPosition, bb));
            Engine.Frames(15);
            // Partway through, the height lies strictly between 0 and the .5 target.
            Assert.InRange(body.ObjectWorldPosition.SpriteHeight, .1f, .4f);
            Engine.Frames(20);
            Assert.Equal(Status.Success, hop.ExecuteAction(body.ObjectWorldPosition, bb));
            Assert.Equal(.5f, body.ObjectWorldPosition.SpriteHeight, 3);

            var rb = new GameObject("Platform").AddComponent<Rigidbody2D>();
            rb.isKinematic = true;
            // Relative mode adds (1, 0) to the platform's starting position. The body is
            // kinematic, so only the tween moves it.
            var glide = new TweenRigidbodyPosition { vector = { value = new Vector2(1f, 0f) }, duration = { value = .5f }, relative = true };
            Vector2 from = rb.position;
            Assert.Equal(Status.Success, AITaskTests.Run(glide, rb, bb, 60));
            Engine.Frame(); // MovePosition lands on the next physics step
            Assert.True(Vector2.Distance(from + new Vector2(1f, 0f), rb.position) < .01f);
        }

        [Fact]
        public void UtilityTasksSpawnIntoTheBlackboardAndPickATileAroundATarget()
        {
            Blackboard bb;
            var body = Body(World.Center(5, 3), out bb);
            bb.AddVariable("Clone", typeof(GameObject));
            // Both variables are declared before the tasks write into them by name.
            bb.AddVariable("Spot", Vector3.zero);
            var prefab = World.Off("Spit");

            var spawn = new InstantiatePrefab { prefab = { value = prefab }, target = { value = body.transform }, saveCloneAs = { name = "Clone" } };
            Assert.Equal(Status.Success, spawn.ExecuteAction(body, bb));
            var clone = bb.GetValue<GameObject>("Clone");
            Assert.True(clone.activeSelf && clone != prefab);
            // The clone is placed at the target's position, here the rat's own.
            Assert.Equal((Vector2)body.transform.position, (Vector2)clone.transform.position);
            // An InstantiatePrefabPosition with nothing set fails.
            Assert.Equal(Status.Failure, new InstantiatePrefabPosition().ExecuteAction(body, bb));

            var pick = new RandomPositionArroundTarget { targetPosition = { value = body.transform }, distance = { value = 1f }, randomPosition = { name = "Spot" } };
            Assert.Equal(Status.Success, pick.ExecuteAction(body, bb));
            // The spot is checked against tile (5,3)'s centre, where the rat stands, and must fall
            // between .6 and .95 from it.
            Assert.InRange(Vector2.Distance(bb.GetValue<Vector3>("Spot"), World.Center(5, 3)), .6f, .95f);

        }

        [Fact]
        public void InstancePrefabInPathLaysOnePrefabPerTileAlongThePathAndOnUpToTheWallBehindTheTarget()
        {
            EnemyTests.Level();
            // This is a 10x6 floor with one wall at tile (9,2), on the same row as the enemy at
            // (1,2) and the target at (5,2).
            var map = World.Map(10, 6, (9, 2));
            World.PathGrid(map);
            var enemy = EnemyTests.Enemy(World.Center(1, 2), 3f);
            var target = new GameObject("Player").transform;
            target.position = World.Center(5, 2);
            var fire = World.Off("Fire");
            // One frame lets the enemy and the pathfinding objects wake before the task runs.
            Engine.Frame();
            var task = new InstancePrefabInPath();
            task.target.value = target;
            task.prefab.value = fire;
            task.tileSize.value = World.Tile;
            task.timeBetweenInstance.value = .1f;

            Assert.Equal(Status.Success, AITaskTests.Run(task, enemy, enemy.GetComponent<Blackboard>(), 200));
            // Running the task also sets the enemy controller's Target to the task's target.
            Assert.Same(target, enemy.EnemyController.Target);
            var xs = Object.FindObjectsOfType<Transform>().Where(t => t.name == "Fire" && t.gameObject.activeInHierarchy)
                .Select(t => { Assert.Equal(World.Center(0, 2).y, t.position.y, 3); return Mathf.FloorToInt(t.position.x / World.Tile); })
                .OrderBy(x => x).ToArray();
            // There are seven fires, one per column from 3 to 9. They run past the target at 5 up
            // to the wall column.
            Assert.Equal(new[] { 3, 4, 5, 6, 7, 8, 9 }, xs);
        }
    }
}
