/*
 * Checks the boss's V2, V4, V5 and V6 bullet bursts and the up/down ship spawner in the planes
 * round. Shots counts active objects with a given name whose parent's name ends in "Pool", which
 * are bullets taken from a pool. Z rounds a z rotation to whole degrees so angles compare exactly.
 * Before each burst the first test swaps the boss's shot prefab, then checks the number of shots,
 * how the spawn points or rings are turned, and that the turn is undone within 0.8 s.
 */
using System.Linq;
using System.Reflection;
using CrossingSouls.Arcade.Planes;
using UnityEngine;
using Xunit;
using static Tests.Arcade.ArcadeKit;
using static Parts;

namespace Tests.Arcade
{
    /// <summary>The boss's other bullet patterns (V2, V4, V5, V6) and the up/down ship spawner.</summary>
    public class BossPatternsTests : EngineTest
    {
        static int Shots(string name)
        {
            return Object.FindObjectsOfType<Transform>().Count(t => t.name == name && t.gameObject.activeInHierarchy && t.parent.name.EndsWith("Pool"));
        }

        /// <summary>
        /// eulerAngles lies in 0..360, so a turn of -7 degrees reads 353, which is what the V5
        /// check expects for the second ring.
        /// </summary>
        static float Z(Transform t) { return Mathf.Round(t.eulerAngles.z); }

        [Fact]
        public void Each_pattern_fires_its_own_points_turns_them_its_own_way_and_turns_them_back_after_the_burst()
        {
            Managers();
            var m = PlanesTests.Scene(out var plane);
            var boss = ShooterPiecesTests.Boss(new Vector3(0f, 4f, 0f), out var circle, out var circle2);
            var go = boss.gameObject;
            var left = Get<Transform>(boss, "leftShotSpawn");
            go.SetActive(true);
            PlanesTests.Play(m);

            // Each burst is called with 0.3, and one frame lets the shots appear before they are
            // counted.
            void Fire(string shot, System.Action<float> burst, int count)
            {
                Set(boss, "shotPrefab", Engine.Prefab(shot));
                burst(0.3f);
                Engine.Frame();
                Assert.Equal(count, Shots(shot));
            }

            Fire("V2", boss.ShootBurstV2, 2); // left and right points
            Seconds(0.2f);
            Assert.NotEqual(0f, Z(left)); // swinging
            Seconds(0.5f);
            Assert.Equal(0f, Z(left));

            Fire("V4", boss.ShootBurstV4, 24); // both rings of 12
            Assert.Equal(10f, Z(circle));
            Assert.Equal(10f, Z(circle2));
            Seconds(0.8f);
            // Neither angle can be negative, so a sum of 0 shows that both rings are back at rest.
            Assert.Equal(0f, Z(circle) + Z(circle2));

            Fire("V5", boss.ShootBurstV5, 8); // the four axes of both rings, turned opposite ways
            Assert.Equal(7f, Z(circle));
            Assert.Equal(353f, Z(circle2));
            Seconds(0.8f);
            Assert.Equal(0f, Z(circle) + Z(circle2));

            Fire("V6", boss.ShootBurstV6, 3); // a fan aimed at the plane
            Vector2 to = plane.transform.position - circle.position;
            // The expected angle is the direction from the ring to the plane: Atan2 in degrees,
            // shifted into 0..360 to match eulerAngles. For example, a plane straight below gives
            // -90 + 360 = 270.
            Assert.Equal(Mathf.Round((Mathf.Atan2(to.y, to.x) * Mathf.Rad2Deg + 360f) % 360f), Z(circle));
            Seconds(0.8f);
            Assert.Equal(0f, Z(circle));
        }

        [Fact]
        public void The_up_down_spawner_sends_one_ship_from_each_point_every_ten_seconds_of_play()
        {
            Managers();
            var m = PlanesTests.Scene(out var plane);
            var go = new GameObject("Spawner");
            go.SetActive(false);
            var spawn = go.AddComponent<ShipSpawnUpDown>();
            Set(spawn, "enemyShipUp", Engine.Prefab("Up"));
            Set(spawn, "enemyShipDown", Engine.Prefab("Down"));
            var up = new GameObject("PU").transform;
            up.position = new Vector3(1f, 6f, 0f);
            var down = new GameObject("PD").transform;
            down.position = new Vector3(-1f, -6f, 0f);
            Set(spawn, "spawnPointUp", up);
            Set(spawn, "spawnPointDown", down);
            go.SetActive(true);

            Engine.Frame(); // its first tick, before play: skipped
            float start = Time.time;
            Assert.Null(GameObject.Find("Up(Clone)"));
            PlanesTests.Play(m);
            // The wait is start + 10 − now + 0.2, so it ends 10.2 s after the spawner's first
            // tick, however long Play took.
            Seconds(start + 10f - Time.time + 0.2f);
            Assert.Equal(up.position, GameObject.Find("Up(Clone)").transform.position);
            Assert.Equal(down.position, GameObject.Find("Down(Clone)").transform.position);
            // Assert.Single shows that only one up ship was sent in that span.
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Up(Clone)");
        }
    }
}
