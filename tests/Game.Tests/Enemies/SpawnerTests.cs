/*
 * Tests two spawners that wait for the hero to enter. EnemySpawnArea releases a wave from its
 * spawn points, keeping a cap on how many are alive at once, and shuts the arena once all are
 * killed. InstantiatePrefabOverTime keeps dropping a prefab inside its spawn box. Private fields,
 * including the non-public nested EnemyAmout entry, are filled by reflection before each spawner
 * wakes. Alive counts enemies that are active and not flagged enemyKilled.
 */
using System.Collections;
using System.Linq;
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using NodeCanvas.Framework;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests.Enemies
{
    public class SpawnerTests : EngineTest
    {
        static EnemyManager[] Alive()
        {
            return Object.FindObjectsOfType<EnemyManager>().Where(e => e.gameObject.activeInHierarchy && !e.enemyKilled).ToArray();
        }

        [Fact]
        public void AWaveSpawnsOneEnemyAtATimeFromDifferentPointsUntilAllAreKilledThenTheArenaCloses()
        {
            EnemyTests.Level();
            var prefab = EnemyTests.Enemy(World.Center(0, 0), 1f);
            // The prefab enemy is switched off, so it serves only as a template and Alive never
            // counts it.
            prefab.gameObject.SetActive(false);
            var go = Tests.World.WorldKit.Placed("Arena", World.Center(3, 3), new Vector2(.5f, .5f));
            var points = new System.Collections.Generic.List<GameObject>();
            // The two spawn points, tiles (1,1) and (8,1), lie 4.48 apart. The later check that
            // the second enemy appeared more than 2 from the first relies on this gap.
            foreach (var at in new[] { World.Center(1, 1), World.Center(8, 1) })
            {
                var spawn = World.Part<BoxCollider2D>(go.transform, "Spawn");
                spawn.transform.position = at;
                points.Add(spawn.gameObject);
            }
            var spawner = go.AddComponent<EnemySpawnArea>();
            Inspector.Set(spawner, "spawns", points);
            var amounts = (IList)Inspector.Get(spawner, "enemiesAmout");
            // EnemyAmout is a private nested type. It is made by reflection and added to the
            // spawner's own enemiesAmout list.
            var amount = System.Activator.CreateInstance(typeof(EnemySpawnArea).GetNestedType("EnemyAmout", System.Reflection.BindingFlags.NonPublic));
            Inspector.Set(amount, "Enemy", prefab.gameObject);
            Inspector.Set(amount, "Amount", 2);
            amounts.Add(amount);
            // With a cap of one, the wave's two enemies come strictly one after the other.
            Inspector.Set(spawner, "maxEnemiesSameTime", 1);
            Inspector.Set(spawner, "minSpawnWaitTime", .1f);
            // Equal min and max waits fix the spawn delay at .1.
            Inspector.Set(spawner, "maxSpawnWaitTime", .1f);
            Inspector.Set(spawner, "actionDelay", .5f);
            // The killed-actions event is empty. The test watches for the arena object switching
            // itself off.
            Inspector.Set(spawner, "onAllEnemiesKilledActions", new UnityEvent());
            go.SetActive(true);
            var hero = Tests.World.WorldKit.MakeHero(World.Center(6, 5));
            Engine.Frames(5);
            // The hero starts at tile (6,5), outside the arena at (3,3), so nothing spawns.
            Assert.Empty(Alive());

            hero.transform.position = World.Center(3, 3);
            Engine.Frames(30);
            var first = Assert.Single(Alive());
            Assert.True(first.AI.isRunning);
            Engine.Frames(60);
            // Sixty frames later there is still only one enemy, so the cap holds while the first
            // lives.
            Assert.Single(Alive());

            Vector2 firstAt = first.ObjectWorldPosition.CurrentPosition;
            EnemyTests.Hit(first, 5f);
            Engine.Frames(30);
            var second = Assert.Single(Alive());
            Assert.True(Vector2.Distance(firstAt, second.ObjectWorldPosition.CurrentPosition) > 2f);
            // The arena stays open while one of its two enemies is still to come.
            Assert.True(go.activeSelf);

            EnemyTests.Hit(second, 5f);
            // Forty frames cover the .5 actionDelay, after which the arena has deactivated.
            Engine.Frames(40);
            Assert.False(go.activeSelf);
        }

        [Fact]
        public void ATimedSpawnerDropsItsPrefabInsideItsSpawnBoxAgainAndAgainOnceThePlayerEnters()
        {
            World.Playing();
            var prefab = World.Off("Rock");
            var go = Tests.World.WorldKit.Placed("Rockfall", World.Center(3, 3), new Vector2(.5f, .5f));
            // The 1x1 spawn box is centred on the spawner at tile (3,3). Any point inside lies
            // within its half-diagonal, √.5 ≈ .707, which is why the check uses .71.
            World.Part<BoxCollider2D>(go.transform, "Spawn").size = new Vector2(1f, 1f);
            var spawner = go.AddComponent<InstantiatePrefabOverTime>();
            Inspector.Set(spawner, "prefab", prefab);
            Inspector.Set(spawner, "minSpawnWaitTime", .5f);
            Inspector.Set(spawner, "maxSpawnWaitTime", .5f);
            go.SetActive(true);
            var hero = Tests.World.WorldKit.MakeHero(World.Center(8, 8));
            // With the hero far away at tile (8,8), no rock falls.
            Engine.Frames(60);
            Assert.Empty(Rocks());
            hero.transform.position = World.Center(3, 3);
            Engine.Frames(70);
            var rocks = Rocks();
            Assert.Equal(3, rocks.Length);
            Assert.All(rocks, r => Assert.True(Vector2.Distance(r.transform.position, World.Center(3, 3)) <= .71f));
        }

        static GameObject[] Rocks()
        {
            // The Rock template was made inactive, so it is left out and only dropped rocks count.
            return Object.FindObjectsOfType<Transform>().Where(t => t.name == "Rock" && t.gameObject.activeInHierarchy).Select(t => t.gameObject).ToArray();
        }
    }
}
