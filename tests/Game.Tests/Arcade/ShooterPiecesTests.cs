/*
 * Builds enemy pieces of the planes arcade (shots, ships, homing rockets, spawners and the boss)
 * and checks damage, firing times, movement and lifetimes. PlanesTests.Scene supplies the manager
 * and the player plane, and most tests call PlanesTests.Play first, because several pieces act
 * only while the round is played. Count and Live count objects by name in the hierarchy. Live also
 * counts pooled instances kept under a parent whose name ends in Pool, so clones and pooled copies
 * are tallied the same way. Boss fills the boss's private Transform fields by reflection, so the
 * spawn points match the field names.
 */
using System.Linq;
using System.Reflection;
using CrossingSouls.Arcade;
using UnityEngine.Events;
using CrossingSouls.Arcade.Planes;
using UnityEngine;
using Xunit;
using static Tests.Arcade.ArcadeKit;
using static Parts;

namespace Tests.Arcade
{
    public class ShooterPiecesTests : EngineTest
    {
        // The shot prefab: a root with an audio source and a trigger child carrying ArcadePlanesShot.
        static GameObject ShotPrefab(float damage, GameObject particles)
        {
            var root = Engine.Prefab("Shot");
            var hit = new GameObject("Hit");
            hit.transform.SetParent(root.transform, false);
            hit.AddComponent<AudioSource>();
            hit.AddComponent<CircleCollider2D>().isTrigger = true;
            hit.AddComponent<Rigidbody2D>().gravityScale = 0f;
            var shot = hit.AddComponent<ArcadePlanesShot>();
            // Damage and destroyParticles are read from the child holding ArcadePlanesShot, not
            // from the root.
            Set(shot, "damage", damage);
            Set(shot, "destroyParticles", particles);
            return root;
        }

        [Fact]
        public void An_enemy_shot_touching_the_planes_damage_area_hurts_it_explodes_and_is_gone()
        {
            Managers();
            var m = PlanesTests.Scene(out var plane, health: 10f);
            PlanesTests.Play(m);
            var boom = Engine.Prefab("Boom");
            // Shot with damage 2, starting three units above the plane; at that distance it does
            // no harm.
            var shot = (GameObject)Object.Instantiate(ShotPrefab(2f, boom), new Vector3(0f, 3f, 0f), Quaternion.identity);
            Engine.Frames(2);
            Assert.Equal(10f, Get<float>(plane, "health"));

            // Moving the shot onto the plane takes 2 from 10, leaving 8. The shot object is
            // destroyed and a clone of its Boom particles is left in the scene.
            shot.transform.position = plane.transform.position;
            Engine.Frames(2);
            Assert.Equal(8f, Get<float>(plane, "health"));
            Assert.False(shot);
            Assert.NotNull(GameObject.Find("Boom(Clone)"));
        }

        [Fact]
        public void An_enemy_ship_flies_down_fires_while_the_round_is_played_and_is_gone_after_five_seconds()
        {
            Managers();
            var m = PlanesTests.Scene(out var plane);
            var shotPrefab = Engine.Prefab("EnemyShot");
            // The ship prefab needs a gravity-free body, and the shooter child is where shots are
            // spawned.
            var shipPrefab = Engine.Prefab("Ship", typeof(Rigidbody2D));
            shipPrefab.GetComponent<Rigidbody2D>().gravityScale = 0f;
            var shooter = new GameObject("Shooter");
            shooter.transform.SetParent(shipPrefab.transform, false);
            var ship = shipPrefab.AddComponent<EnemyShipBehaviour>();
            Set(ship, "shotPrefab", shotPrefab);
            Set(ship, "shooter", shooter.transform);
            Set(ship, "timeBetweenShots", 1f);

            var early = (GameObject)Object.Instantiate(shipPrefab, new Vector3(0f, 6f, 0f), Quaternion.identity);
            Seconds(1.5f);
            // During the tutorial the ship fires nothing but still moves down at about 4 u/s, so
            // after 1.5 s y is between 6 - 6.4 and 6 - 5.6.
            Assert.Null(GameObject.Find("EnemyShot(Clone)")); // tutorial: no shots
            Assert.InRange(early.transform.position.y, 6f - 4f * 1.6f, 6f - 4f * 1.4f);

            PlanesTests.Play(m);
            var live = (GameObject)Object.Instantiate(shipPrefab, new Vector3(2f, 6f, 0f), Quaternion.identity);
            Seconds(2.5f);
            // The ship made during play fires a first shot at 0.25 s and then one every
            // timeBetweenShots of 1 s.
            Assert.Equal(3, Count("EnemyShot(Clone)")); // at 0.25, 1.25 and 2.25 s
            Seconds(3f);
            // At 5.5 s the live ship is gone, and so is the early one at 7 s, which bounds each
            // lifetime at about five seconds.
            Assert.False(live);
            Assert.False(early);
        }

        /// <summary>
        /// Counts every Transform whose name matches exactly, active or not, as FindObjectsOfType
        /// returns them.
        /// </summary>
        static int Count(string name)
        {
            int n = 0;
            foreach (var t in Object.FindObjectsOfType<Transform>()) if (t.name == name) n++;
            return n;
        }

        /// <summary>
        /// Rocket with start speed 1, homing speed 6, turn rate 10, 0.8 s warning and a 20 s
        /// self-destroy. It is built inactive so that the children DamageArea, Smoke and Sprite
        /// exist when it wakes.
        /// </summary>
        static RocketBehaviour Rocket(Vector3 at, float damage)
        {
            var go = new GameObject("Rocket");
            go.SetActive(false);
            go.transform.position = at;
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            go.AddComponent<Animator>();
            var area = Child(go.transform, "DamageArea");
            area.AddComponent<CircleCollider2D>().isTrigger = true;
            Child(go.transform, "Smoke").AddComponent<ParticleSystem>();
            Child(go.transform, "Sprite").AddComponent<SpriteRenderer>();
            var rocket = go.AddComponent<RocketBehaviour>();
            rocket.MissileStartSpeed = 1f;
            rocket.MissileSpeed = 6f;
            rocket.DestroyTime = 20f;
            rocket.WarningTime = 0.8f;
            rocket.turn = 10f;
            rocket.damage = damage;
            rocket.Explosion = Engine.Prefab("RocketBoom");
            go.SetActive(true);
            return rocket;
        }

        [Fact]
        public void A_homing_rocket_reaches_its_speed_half_a_second_after_homing_starts_turns_to_the_plane_warns_and_hits_it()
        {
            Managers();
            var m = PlanesTests.Scene(out var plane, health: 10f);
            PlanesTests.Play(m);
            var body = plane.GetComponent<Rigidbody2D>();
            body.position = new Vector2(-3f, 0f);
            var rocket = Rocket(new Vector3(3f, 0f, 0f), 3f);
            var rb = rocket.GetComponent<Rigidbody2D>();

            Seconds(0.3f);
            // Before homing the rocket flies at its start speed of 1.
            Assert.Equal(1f, rb.velocity.magnitude, 3);
            Seconds(0.75f); // homing since 0.5 s, speed tween of 0.5 s done
            // Homing starts at 0.5 s and the speed tween lasts 0.5 s, so by 1.05 s the speed is 6.
            // With the plane at x -3, x velocity is negative, and the Warning animator flag is on.
            Assert.Equal(6f, rb.velocity.magnitude, 2);
            Assert.True(rb.velocity.x < 0f); // heading for the plane on its left
            Assert.True(rocket.GetComponent<Animator>().GetBool("Warning"));

            Seconds(1f);
            // One second later the rocket has hit: health 10 - 3 = 7, and its sprite and damage
            // trigger are switched off instead of destroyed.
            Assert.Equal(7f, Get<float>(plane, "health"));
            Assert.False(rocket.transform.Find("Sprite").GetComponent<SpriteRenderer>().enabled);
            Assert.False(rocket.transform.Find("DamageArea").GetComponent<Collider2D>().enabled);
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("RocketBoom")); // the pooled explosion, shown
        }
    
        static GameObject Ship(string name) { return Engine.Prefab(name); }

        /// <summary>The arcade boss, inactive, with its two rings and every spawn point on them (the 22° one turned 22°).</summary>
        internal static OhRusBehaviour Boss(Vector3 position, out Transform circle, out Transform circle2)
        {
            var go = new GameObject("OhRus");
            go.SetActive(false);
            go.AddComponent<Animator>();
            go.AddComponent<AudioSource>();
            go.transform.position = position;
            var boss = go.AddComponent<OhRusBehaviour>();
            circle = Child(go.transform, "ShotCircle").transform;
            circle2 = Child(go.transform, "ShotCircle2").transform;
            // Every private Transform field other than the two rings gets a child of the same
            // name. Names ending in 2 go on ShotCircle2 and the rest on ShotCircle, so a new field
            // needs a matching name to be placed on the right ring.
            foreach (var f in typeof(OhRusBehaviour).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Transform)))
            {
                if (f.Name == "ShotCircle") { f.SetValue(boss, circle); continue; }
                if (f.Name == "ShotCircle2") { f.SetValue(boss, circle2); continue; }
                var point = Child(f.Name.EndsWith("2") ? circle2 : circle, f.Name).transform;
                if (f.Name == "twentytwoShotSpawn") point.localRotation = Quaternion.Euler(0f, 0f, 22f);
                f.SetValue(boss, point);
            }
            return boss;
        }

        static int Live(string prefabName)
        {
            // Matches "Name(Clone)" for instantiated copies, or the bare name for a pooled copy
            // whose parent's name ends in Pool.
            return Object.FindObjectsOfType<Transform>().Count(t => t.name == prefabName + "(Clone)" || (t.name == prefabName && t.parent != null && t.parent.name.EndsWith("Pool")));
        }

        [Fact]
        public void Spawners_send_ship_pairs_every_ten_seconds_of_play_and_the_scripted_waves_send_theirs_on_their_events()
        {
            Managers();
            var m = PlanesTests.Scene(out var plane);
            // Spawn points sit at y 6; the four wave points share x 0.
            Transform Point(string n, float x) { var t = new GameObject(n).transform; t.position = new Vector3(x, 6f, 0f); return t; }

            var timed = new GameObject("Spawner");
            timed.SetActive(false);
            var spawn = timed.AddComponent<ShipSpawnBehaviour>();
            Set(spawn, "enemyShipRight", Ship("R"));
            Set(spawn, "enemyShipLeft", Ship("L"));
            Set(spawn, "spawnPointRight", Point("PR", 3f));
            Set(spawn, "spawnPointLeft", Point("PL", -3f));
            timed.SetActive(true);

            var waves = new GameObject("Waves");
            waves.SetActive(false);
            var manager = waves.AddComponent<ShipManagerBehaviour>();
            Set(manager, "enemyShipRight", Ship("WR"));
            Set(manager, "enemyShipLeft", Ship("WL"));
            Set(manager, "enemyShipUp", Ship("WU"));
            Set(manager, "enemyShipDown", Ship("WD"));
            var sideShip = Engine.Prefab("Side", typeof(Rigidbody2D));
            sideShip.GetComponent<Rigidbody2D>().gravityScale = 0f;
            var shooter = new GameObject("Shooter");
            shooter.transform.SetParent(sideShip.transform, false);
            var side = sideShip.AddComponent<EnemyShipBehaviour>();
            Set(side, "shotPrefab", Engine.Prefab("SideShot"));
            Set(side, "shooter", shooter.transform);
            // A 10 s gap between shots keeps the side ships from firing within the test.
            Set(side, "timeBetweenShots", 10f);
            Set(manager, "enemyShip", sideShip);
            foreach (var n in new[] { "Right", "Left", "Up", "Down" }) Set(manager, "spawnPoint" + n, Point(n, 0f));
            waves.SetActive(true);

            var script = new GameObject("Enemies").AddComponent<EnemiesManager>();
            UnityEvent Call(UnityAction a) { var e = new UnityEvent(); e.AddPersistentListener(a); return e; }
            // Each entry runs its event once play time reaches `time`. The 30 s entry is never
            // reached.
            script.shotInfo = new[]
            {
                new EnemiesManager.ShotInfo { time = 1f, enemyEvent = Call(manager.ShipSpawn1) },
                new EnemiesManager.ShotInfo { time = 2f, enemyEvent = Call(manager.ShipSpawn2) },
                new EnemiesManager.ShotInfo { time = 3f, enemyEvent = Call(() => manager.ShipSpawn3(0f)) },
                new EnemiesManager.ShotInfo { time = 30f, enemyEvent = new UnityEvent() },
            };

            Seconds(1f);
            // The timed spawner makes nothing during the tutorial.
            Assert.Equal(0, Live("R")); // nothing before play
            PlanesTests.Play(m);
            // ShipSpawn1 sends one WR and one WL, ShipSpawn2 two Side ships with their shooters
            // turned to 90 and 270 degrees, and ShipSpawn3 one WU and one WD.
            Seconds(3.5f); // the script's waves at 1, 2 and 3 s of play
            Assert.Equal(1, Live("WR"));
            Assert.Equal(1, Live("WL"));
            Assert.Equal(2, Live("Side"));
            var turned = Object.FindObjectsOfType<EnemyShipBehaviour>().Select(e => Mathf.Round(e.transform.Find("Shooter").eulerAngles.z)).OrderBy(z => z).ToArray();
            Assert.Equal(new[] { 90f, 270f }, turned); // shooters turned to the sides
            Assert.Equal(1, Live("WU"));
            Assert.Equal(1, Live("WD"));
            // After 10.5 s of play the timed spawner has sent one right and one left ship.
            Seconds(7f); // the timed spawner's round at 10 s after its start
            Assert.Equal(1, Live("R"));
            Assert.Equal(1, Live("L"));
        }

        [Fact]
        public void The_boss_fires_its_circle_pattern_from_its_turning_spawn_points_launches_rockets_and_flies_off_on_a_win()
        {
            Managers();
            var m = PlanesTests.Scene(out var plane);
            var boss = Boss(Vector3.zero, out var circle, out var circle2);
            var go = boss.gameObject;
            Set(boss, "shotPrefab", Engine.Prefab("BossShot"));
            go.SetActive(true);
            PlanesTests.Play(m);

            // One ring of the burst gives eight active BossShot copies, pool parents excluded. The
            // 22° spawn point on a ring turned by 5° fires at 27°.
            boss.ShootBurstV3(0.5f);
            Engine.Frame();
            var shots = Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("BossShot") && !t.name.EndsWith("Pool") && t.gameObject.activeInHierarchy).ToArray();
            Assert.Equal(8, shots.Length); // one ring
            Assert.Contains(shots, t => Mathf.Abs(t.eulerAngles.z - 27f) < 0.01f); // 22° point of a ring turned by 5°
            Seconds(0.7f);
            // After 0.7 s the ring's rotation is back to identity.
            Assert.Equal(Quaternion.identity, circle.rotation); // turned back after the burst

            // ShootBurstV7 sets the RocketLaunch animator flag at once.
            boss.ShootBurstV7(1f);
            Assert.True(go.GetComponent<Animator>().GetBool("RocketLaunch"));

            // On a win the boss flies off, reaching local y 30 within 4.1 s.
            m.State = ArcadeManager.States.Won;
            Seconds(4.1f);
            Assert.Equal(30f, go.transform.localPosition.y, 3);
        }
    
        [Fact]
        public void A_rocket_ship_launches_rockets_while_the_round_is_played_and_is_gone_after_eight_seconds()
        {
            Managers();
            var m = PlanesTests.Scene(out var plane);
            PlanesTests.Play(m);
            var prefab = Engine.Prefab("RocketShip");
            var shooter = new GameObject("Shooter");
            shooter.transform.SetParent(prefab.transform, false);
            var ship = prefab.AddComponent<EnemyShipUpDown>();
            Set(ship, "rocketPrefab", Engine.Prefab("ShipRocket"));
            Set(ship, "shooter", shooter.transform);
            // A 3 s gap gives rockets at 0 and 3 s, so two exist at 3.5 s.
            Set(ship, "timeBetweenShots", 3f);
            var live = (GameObject)Object.Instantiate(prefab, new Vector3(0f, -6f, 0f), Quaternion.identity);
            Seconds(3.5f);
            Assert.Equal(2, Live("ShipRocket")); // at 0 and 3 s
            // At 8.1 s after being made, the ship is gone.
            Seconds(4.6f);
            Assert.False(live);
        }
    }
}
