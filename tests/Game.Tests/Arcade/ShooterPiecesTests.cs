using CrossingSouls.Arcade;
using CrossingSouls.Arcade.Planes;
using UnityEngine;
using Xunit;
using static Tests.Arcade.ArcadeKit;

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
            var shot = (GameObject)Object.Instantiate(ShotPrefab(2f, boom), new Vector3(0f, 3f, 0f), Quaternion.identity);
            Engine.Frames(2);
            Assert.Equal(10f, Get<float>(plane, "health"));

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
            Assert.Null(GameObject.Find("EnemyShot(Clone)")); // tutorial: no shots
            Assert.InRange(early.transform.position.y, 6f - 4f * 1.6f, 6f - 4f * 1.4f);

            PlanesTests.Play(m);
            var live = (GameObject)Object.Instantiate(shipPrefab, new Vector3(2f, 6f, 0f), Quaternion.identity);
            Seconds(2.5f);
            Assert.Equal(3, Count("EnemyShot(Clone)")); // at 0.25, 1.25 and 2.25 s
            Seconds(3f);
            Assert.False(live);
            Assert.False(early);
        }

        static int Count(string name)
        {
            int n = 0;
            foreach (var t in Object.FindObjectsOfType<Transform>()) if (t.name == name) n++;
            return n;
        }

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
            Assert.Equal(1f, rb.velocity.magnitude, 3);
            Seconds(0.75f); // homing since 0.5 s, speed tween of 0.5 s done
            Assert.Equal(6f, rb.velocity.magnitude, 2);
            Assert.True(rb.velocity.x < 0f); // heading for the plane on its left
            Assert.True(rocket.GetComponent<Animator>().GetBool("Warning"));

            Seconds(1f);
            Assert.Equal(7f, Get<float>(plane, "health"));
            Assert.False(rocket.transform.Find("Sprite").GetComponent<SpriteRenderer>().enabled);
            Assert.False(rocket.transform.Find("DamageArea").GetComponent<Collider2D>().enabled);
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("RocketBoom")); // the pooled explosion, shown
        }
    }
}
