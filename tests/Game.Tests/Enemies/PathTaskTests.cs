using System.Linq;
using NodeCanvas.Framework;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class PathTaskTests : EngineTest
    {
        [Fact]
        public void InstancePrefabInPathLaysOnePrefabPerTileAlongThePathAndOnUpToTheWallBehindTheTarget()
        {
            EnemyTests.Level();
            var map = World.Map(10, 6, (9, 2));
            World.PathGrid(map);
            var enemy = EnemyTests.Enemy(World.Center(1, 2), 3f);
            var target = new GameObject("Player").transform;
            target.position = World.Center(5, 2);
            var fire = World.Off("Fire");
            Engine.Frame();
            var task = new InstancePrefabInPath();
            task.target.value = target;
            task.prefab.value = fire;
            task.tileSize.value = World.Tile;
            task.timeBetweenInstance.value = .1f;

            Assert.Equal(Status.Success, AITaskTests.Run(task, enemy, enemy.GetComponent<Blackboard>(), 200));
            Assert.Same(target, enemy.EnemyController.Target);
            var xs = Object.FindObjectsOfType<Transform>().Where(t => t.name == "Fire" && t.gameObject.activeInHierarchy)
                .Select(t => { Assert.Equal(World.Center(0, 2).y, t.position.y, 3); return Mathf.FloorToInt(t.position.x / World.Tile); })
                .OrderBy(x => x).ToArray();
            Assert.Equal(new[] { 3, 4, 5, 6, 7, 8, 9 }, xs);
        }
    }
}
