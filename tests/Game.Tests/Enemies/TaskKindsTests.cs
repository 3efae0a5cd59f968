using System.Collections.Generic;
using CrossingSouls;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using NodeCanvas.Tasks.Conditions;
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
        public void SteeringTasksFleeForTheirTimeOrDistanceFollowAndMoveToTheirTarget()
        {
            Blackboard bb;
            var body = Body(World.Center(4, 3), out bb);
            var player = Point(World.Center(3, 3));

            var flee = new Flee2D();
            flee.speed.value = 2f;
            flee.fleeTime.value = .5f;
            flee.targetPosition.value = player;
            flee.stopAtEnd.value = true;
            Assert.Equal(Status.Success, AITaskTests.Run(flee, body, bb, 100));
            Assert.InRange(body.CurrentPosition.x - World.Center(4, 3).x, .8f, 1.2f);
            Assert.Equal(Vector2.zero, body.Velocity);

            var far = new FleeDistance2D();
            far.speed.value = 3f;
            far.distanceToTarget.value = 3f;
            far.targetPosition.value = player;
            Assert.Equal(Status.Success, AITaskTests.Run(far, body, bb, 200));
            Assert.InRange(Vector2.Distance(body.CurrentPosition, player.position), 3f, 3.2f);

            var follow = new FollowTargetWithRigidbody();
            follow.targetPosition.value = player;
            follow.speed.value = 3f;
            follow.force.value = 10f;
            follow.stoppingDistance.value = .3f;
            Assert.Equal(Status.Success, AITaskTests.Run(follow, body, bb, 300));
            Assert.True(Vector2.Distance(body.ObjectWorldPosition.ShadowTransform.position, player.position) <= .3f);

            var move = new MoveToTarget();
            move.targetPosition.value = Point(World.Center(8, 1));
            move.speed.value = 4f;
            Assert.Equal(Status.Success, AITaskTests.Run(move, body, bb, 300));
            Assert.True(Vector2.Distance(body.CurrentPosition, World.Center(8, 1)) < .2f);
        }

        [Fact]
        public void TweenTasksLiftTheSpriteAndGlideTheBodyThenEndWhenTheirTweenDoes()
        {
            Blackboard bb;
            var body = Body(World.Center(2, 2), out bb);
            var hop = new TweenSpriteHeight();
            hop.height.value = .5f;
            hop.duration.value = .5f;
            Assert.Equal(Status.Running, hop.ExecuteAction(body.ObjectWorldPosition, bb));
            Engine.Frames(15);
            Assert.InRange(body.ObjectWorldPosition.SpriteHeight, .1f, .4f);
            Engine.Frames(20);
            Assert.Equal(Status.Success, hop.ExecuteAction(body.ObjectWorldPosition, bb));
            Assert.Equal(.5f, body.ObjectWorldPosition.SpriteHeight, 3);

            var rb = new GameObject("Platform").AddComponent<Rigidbody2D>();
            rb.isKinematic = true;
            var glide = new TweenRigidbodyPosition();
            glide.vector.value = new Vector2(1f, 0f);
            glide.duration.value = .5f;
            glide.relative = true;
            Vector2 from = rb.position;
            Assert.Equal(Status.Success, AITaskTests.Run(glide, rb, bb, 60));
            Engine.Frame(); // MovePosition lands on the next physics step
            Assert.True(Vector2.Distance(from + new Vector2(1f, 0f), rb.position) < .01f);
            var stay = new TweenRigidbodyPosition();
            stay.vector.value = rb.position;
            Assert.Equal(Status.Success, stay.ExecuteAction(rb, bb));
        }

        [Fact]
        public void UtilityTasksSpawnIntoTheBlackboardPickATileScaleAVectorAndWalkAParentsChildren()
        {
            Blackboard bb;
            var body = Body(World.Center(5, 3), out bb);
            bb.AddVariable("Clone", typeof(GameObject));
            bb.AddVariable("Spot", Vector3.zero);
            bb.AddVariable("Dir", new Vector2(3f, 4f));
            var prefab = new GameObject("Spit");
            prefab.SetActive(false);

            var spawn = new InstantiatePrefab();
            spawn.prefab.value = prefab;
            spawn.target.value = body.transform;
            spawn.saveCloneAs.name = "Clone";
            Assert.Equal(Status.Success, spawn.ExecuteAction(body, bb));
            var clone = bb.GetValue<GameObject>("Clone");
            Assert.True(clone.activeSelf && clone != prefab);
            Assert.Equal((Vector2)body.transform.position, (Vector2)clone.transform.position);
            var none = new InstantiatePrefabPosition();
            Assert.Equal(Status.Failure, none.ExecuteAction(body, bb));

            var pick = new RandomPositionArroundTarget();
            pick.targetPosition.value = body.transform;
            pick.distance.value = 1f;
            pick.randomPosition.name = "Spot";
            Assert.Equal(Status.Success, pick.ExecuteAction(body, bb));
            Assert.InRange(Vector2.Distance(bb.GetValue<Vector3>("Spot"), World.Center(5, 3)), .6f, .95f);

            var norm = new NormalizeVector2();
            norm.targetVector.name = "Dir";
            norm.multiply.value = 2f;
            Assert.Equal(Status.Success, norm.ExecuteAction(body, bb));
            Assert.Equal(new Vector2(1.2f, 1.6f), bb.GetValue<Vector2>("Dir"));

            var animator = body.gameObject.AddComponent<Animator>();
            animator.SetTrigger("Jump");
            var reset = new ResetTrigger();
            reset.parameter.value = "Jump";
            Assert.Equal(Status.Success, reset.ExecuteAction(animator, bb));
            Assert.False(animator.GetBool("Jump"));
            animator.Play("Land");
            var landed = new CheckMecanimStateName();
            landed.stateName.value = "Land";
            landed.normalizedTime.value = .5f;
            Assert.False(landed.CheckCondition(animator, bb));
            Engine.Frames(40);
            Assert.True(landed.CheckCondition(animator, bb));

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
