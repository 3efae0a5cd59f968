using System.Collections.Generic;
using CrossingSouls;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    // A leaf of the tree that notes the blackboard's "Current" each time it runs (the graph asset's child node).
    class NoteCurrent : BTNode
    {
        public readonly List<Transform> seen = new List<Transform>();
        protected override Status OnExecute(Component agent, IBlackboard blackboard)
        {
            seen.Add(blackboard.GetValue<Transform>("Current"));
            return Status.Success;
        }
    }

    public class TaskKindsTests : EngineTest
    {
        static CSRigidbody Body(Vector2 at, out Blackboard bb)
        {
            World.Playing();
            World.Map(12, 6);
            var go = World.Entity("Rat", at);
            go.SetActive(true);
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

            var far = new FleeDistance2D { speed = { value = 3f }, distanceToTarget = { value = 3f }, targetPosition = { value = player } };
            Assert.Equal(Status.Success, AITaskTests.Run(far, body, bb, 200));
            Assert.InRange(Vector2.Distance(body.CurrentPosition, player.position), 3f, 3.2f);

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
            Assert.Equal(Status.Running, hop.ExecuteAction(body.ObjectWorldPosition, bb));
            Engine.Frames(15);
            Assert.InRange(body.ObjectWorldPosition.SpriteHeight, .1f, .4f);
            Engine.Frames(20);
            Assert.Equal(Status.Success, hop.ExecuteAction(body.ObjectWorldPosition, bb));
            Assert.Equal(.5f, body.ObjectWorldPosition.SpriteHeight, 3);

            var rb = new GameObject("Platform").AddComponent<Rigidbody2D>();
            rb.isKinematic = true;
            var glide = new TweenRigidbodyPosition { vector = { value = new Vector2(1f, 0f) }, duration = { value = .5f }, relative = true };
            Vector2 from = rb.position;
            Assert.Equal(Status.Success, AITaskTests.Run(glide, rb, bb, 60));
            Engine.Frame(); // MovePosition lands on the next physics step
            Assert.True(Vector2.Distance(from + new Vector2(1f, 0f), rb.position) < .01f);
        }

        [Fact]
        public void UtilityTasksSpawnIntoTheBlackboardPickATileAroundATargetAndWalkAParentsChildren()
        {
            Blackboard bb;
            var body = Body(World.Center(5, 3), out bb);
            bb.AddVariable("Clone", typeof(GameObject));
            bb.AddVariable("Spot", Vector3.zero);
            var prefab = World.Off("Spit");

            var spawn = new InstantiatePrefab { prefab = { value = prefab }, target = { value = body.transform }, saveCloneAs = { name = "Clone" } };
            Assert.Equal(Status.Success, spawn.ExecuteAction(body, bb));
            var clone = bb.GetValue<GameObject>("Clone");
            Assert.True(clone.activeSelf && clone != prefab);
            Assert.Equal((Vector2)body.transform.position, (Vector2)clone.transform.position);
            Assert.Equal(Status.Failure, new InstantiatePrefabPosition().ExecuteAction(body, bb));

            var pick = new RandomPositionArroundTarget { targetPosition = { value = body.transform }, distance = { value = 1f }, randomPosition = { name = "Spot" } };
            Assert.Equal(Status.Success, pick.ExecuteAction(body, bb));
            Assert.InRange(Vector2.Distance(bb.GetValue<Vector3>("Spot"), World.Center(5, 3)), .6f, .95f);

            var parent = new GameObject("Spawns").transform;
            Point(Vector2.zero).SetParent(parent);
            Point(Vector2.one).SetParent(parent);
            bb.AddVariable("Spawns", parent);
            bb.AddVariable("Current", typeof(Transform));
            var tree = new BehaviourTree();
            var iterate = tree.AddNode<IteratorTransform>("Iterate");
            iterate.target.name = "Spawns";
            iterate.current.name = "Current";
            var leaf = tree.AddNode<NoteCurrent>("Note");
            tree.ConnectNodes(iterate, leaf);
            Assert.Equal(Status.Success, iterate.Execute(body, bb));
            Assert.Equal(new[] { parent.GetChild(0), parent.GetChild(1) }, leaf.seen);
        }
    }
}
