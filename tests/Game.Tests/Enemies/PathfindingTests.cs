/*
 * Checks the grid pathfinding: an agent that asks for a path and walks it, path requests answered
 * through PathRequestManager, and obstacles that mark and free grid tiles as they move. The tests
 * also check that wander waypoints stay on the agent's side of a wall. Each test builds a map and
 * a path grid, lets frames pass so requests are answered, then reads the agent's state, the grid's
 * nodes or the stored path.
 */
using System.Collections.Generic;
using CrossingSouls;
using Telnoro.PathFinding;
using Telnoro.PathFinding.Core;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class PathfindingTests : EngineTest
    {
        NavMeshAgent2D Agent(Vector2 at)
        {
            var go = World.Entity("Walker", at, 9, typeof(NavMeshAgent2D));
            var agent = go.GetComponent<NavMeshAgent2D>();
            // The agent measures itself from feet, the Shadow child; the test reads that position
            // to see it move.
            agent.feet = go.transform.Find("Shadow");
            agent.force = 10f;
            agent.Speed = 2f;
            // The agent counts itself arrived within .2 of the target.
            agent.stoppingDistance = .2f;
            go.SetActive(true);
            return agent;
        }

        [Fact]
        public void AgentOnTheMapEdgeGetsAPathAroundAWallAndWalksIt()
        {
            World.Playing();
            // A wall column at x=3, rows 0-3 (the bake erodes one tile around it).
            var map = World.Map(8, 8, (3, 0), (3, 1), (3, 2), (3, 3));
            World.PathGrid(map);
            var agent = Agent(World.Center(0, 0));
            Engine.Frame();

            // The target at column 6 is on the far side of the wall, so the path must go round its
            // top.
            agent.FindPath(World.Center(6, 0));
            Engine.Frames(3);

            Assert.Equal(NavMeshAgent2D.PathState.Success, agent.pathState);
            Assert.True(agent.IsPathPending);
            Vector2 start = agent.feet.position;
            Engine.Frames(30);
            // In 30 frames the feet have moved more than .3.
            Assert.True(((Vector2)agent.feet.position - start).magnitude > .3f);
            Assert.True(agent.CSRigidbody.Velocity.y > 0f); // heads up to the gap first
        }
    

        [Fact]
        public void ANewerRequestFromTheSameAgentIsTheOneAnswered()
        {
            var map = World.Map(8, 8);
            World.PathGrid(map);
            Engine.Frame();
            Vector2[] last = null;
            // Both requests come from agent id 7; only the later one, to (6, 7), is checked, and
            // the earlier callback does nothing.
            PathRequestManager.RequestPath(7, World.Center(0, 0), World.Center(6, 0), 0, (p, ok) => { });
            PathRequestManager.RequestPath(7, World.Center(0, 0), World.Center(6, 7), 0, (p, ok) => last = p);
            Engine.Frames(4);

            Assert.NotNull(last);
            // The last point of the answered path lies within .01 of the later target.
            Assert.True(Vector2.Distance(World.Center(6, 7), last[last.Length - 1]) < .01f);
        }

        [Fact]
        public void AMovingObstacleBlocksItsTileAndAnAgentStandingOnItStartsFromANeighbour()
        {
            World.Playing();
            var map = World.Map(8, 8);
            var grid = World.PathGrid(map, LayerMask.GetMask("Wall"));
            var crate = World.Entity("Crate", World.Center(0, 2));
            // The crate loses its rigidbody; only its Wall-layer block, which carries
            // UpdateGridAgent, affects the grid.
            Object.Destroy(crate.GetComponent<CSRigidbody>());
            var block = new GameObject("Block");
            block.layer = LayerMask.NameToLayer("Wall");
            block.transform.SetParent(crate.transform, false);
            block.AddComponent<BoxCollider2D>().size = new Vector2(.5f, .5f);
            block.AddComponent<UpdateGridAgent>();
            crate.SetActive(true);
            Engine.Frames(3);

            // The grid walls off the crate's tile (0, 2).
            Assert.False(grid.GetNode(0, 2).GetIsWalkable(0));
            // Asked from that blocked tile, FindClosedNode returns a walkable neighbour in the
            // same column 0.
            Node from = grid.FindClosedNode(World.Center(0, 2), 0);
            Assert.True(from.GetIsWalkable(0));
            Assert.Equal(0, from.gridX);

            crate.transform.position = World.Center(2, 2);
            Engine.Frames(3);
            // After the move the old tile is walkable again and the new tile (2, 2) is blocked.
            Assert.True(grid.GetNode(0, 2).GetIsWalkable(0));
            Assert.False(grid.GetNode(2, 2).GetIsWalkable(0));
        }

        [Fact]
        public void WanderWaypointsStayOnTheAgentsSideOfAWall()
        {
            World.Playing();
            // A fixed seed makes the random waypoints the same on every run.
            Random.InitState(3);
            var map = World.Map(8, 8);
            World.PathGrid(map);
            var wall = new GameObject("Wall");
            wall.layer = LayerMask.NameToLayer("Wall");
            // The wall is .1 wide at x .5, so its left face is at .5 − .05 = .45, and it is tall
            // enough to cross the whole map.
            wall.transform.position = new Vector2(.5f, 2f);
            wall.AddComponent<BoxCollider2D>().size = new Vector2(.1f, 12f);
            var agent = Agent(World.Center(0, 2));
            Engine.Frame();

            // The target is on the wall's far side; with true passed, the agent's stored waypoints
            // are checked below.
            agent.FindPath(World.Center(6, 2), true);
            Engine.Frames(3);

            // The waypoint list is private, so reflection reads it.
            var path = (List<Vector2>)typeof(NavMeshAgent2D).GetField("path", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(agent);
            Assert.Equal(NavMeshAgent2D.PathState.Success, agent.pathState);
            // Every waypoint lies left of the wall's face at .45.
            Assert.All(path, p => Assert.True(p.x < .45f));
        }
    }
}
