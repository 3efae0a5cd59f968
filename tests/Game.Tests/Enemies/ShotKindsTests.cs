using System.Linq;
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class ShotKindsTests : EngineTest
    {
        static GameObject[] Active(string name)
        {
            return Object.FindObjectsOfType<Transform>().Where(t => t.name == name && t.gameObject.activeInHierarchy).Select(t => t.gameObject).ToArray();
        }

        [Fact]
        public void ARocketTurnsTowardItsTargetAndBlowsUpWhenItGetsClose()
        {
            World.Playing();
            World.Map(12, 8);
            var prefab = ProjectileTests.Prefab<RocketProjectile>(0);
            prefab.transform.Find("Sprite").gameObject.AddComponent<ParticleSystemRenderer>();
            prefab.GetComponent<RocketProjectile>().autoDisableTime = 0f;
            Inspector.Set(prefab.GetComponent<RocketProjectile>(), "maxSpeedRotation", 8f);
            Inspector.Set(prefab.GetComponent<RocketProjectile>(), "distanceToTarget", .3f);
            var target = new GameObject("Player").transform;
            target.position = World.Center(4, 6);

            var rocket = RocketProjectile.Instantiate(prefab, World.Center(1, 1), Vector2.right, 2f, target, Quaternion.identity, 0f, 0);
            var body = rocket.GetComponent<CSRigidbody>();
            Engine.Frames(30);
            Assert.True(body.Velocity.y > 0f);
            Assert.Equal(2f, body.Velocity.magnitude, 2);
            for (int i = 0; i < 600 && rocket.gameObject.activeSelf; i++) Engine.Frame();
            Assert.False(rocket.gameObject.activeSelf);
            Assert.True(Vector2.Distance(rocket.transform.position, target.position) < .5f);
        }

        [Fact]
        public void AnImpactEffectPlaysItsSoundThenLeavesItsDecalAndGoesBackToThePool()
        {
            var gm = World.Playing();
            World.Pads(gm);
            World.Map(10, 4);
            var decal = new GameObject("Decal");
            decal.SetActive(false);
            var prefab = Tests.World.WorldKit.Placed("Splash", Vector2.zero, Vector2.one * .1f);
            new GameObject("SFX").AddComponent<AudioSource>().transform.SetParent(prefab.transform, false);
            new GameObject("Sprite").AddComponent<SpriteRenderer>().transform.SetParent(prefab.transform, false);
            var fx = prefab.AddComponent<ProjectileDestroyParticles>();
            Inspector.Set(fx, "decalLeft", decal);
            Inspector.Set(fx, "disableAfterTime", .5f);
            Inspector.Set(fx, "audioClip", AudioClip.Create("splat", 44100, 1, 44100, false));

            var shown = ProjectileDestroyParticles.Instantiate(prefab, World.Center(3, 2), .2f, 0);
            Assert.True(shown.GetComponentInChildren<AudioSource>().isPlaying);
            Assert.Equal(.2f, shown.GetComponent<ObjectWorldPosition>().EntitySize);
            Assert.Empty(Active("Decal"));
            Engine.Frames(35);
            Assert.False(shown.gameObject.activeSelf);
            Assert.Single(Active("Decal"));
        }

        [Fact]
        public void AProjectileTrailTakesItsSpritesPartOfTheTextureAndStartsHidden()
        {
            var root = new GameObject("Shot");
            root.SetActive(false);
            var sprite = new GameObject("Sprite");
            sprite.transform.SetParent(new GameObject("Projectile").transform, false);
            sprite.transform.parent.SetParent(root.transform, false);
            var texture = new Texture2D(64, 32);
            sprite.AddComponent<SpriteRenderer>().sprite = Sprite.Create(texture, new Rect(16, 8, 16, 16), new Vector2(.5f, .5f));
            var trail = new GameObject("Trail");
            trail.transform.SetParent(root.transform, false);
            var particles = trail.AddComponent<ParticleSystemRenderer>();
            particles.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            sprite.AddComponent<ProjectileInteraction>();
            root.SetActive(true);
            Engine.Frame();

            Assert.Same(texture, particles.material.mainTexture);
            Assert.Equal(new Vector2(.25f, .5f), particles.material.GetTextureScale("_MainTex"));
            Assert.Equal(new Vector2(.25f, .25f), particles.material.GetTextureOffset("_MainTex"));
            Assert.False(trail.activeSelf);
        }

        [Fact]
        public void TheSpreadShooterFiresItsBulletsAtRandomAnglesInItsRangeOnTheClipEvent()
        {
            EnemyTests.Level();
            var enemy = EnemyTests.Enemy(World.Center(5, 3), 3f);
            var spread = ScriptableObject.CreateInstance<SarducciRandomShootingBehaviour>();
            spread.projectilePrefab = EnemyTests.ProjectilePrefab();
            spread.projectileSpeed = 2f;
            spread.bullets = 5;
            spread.minAngle = 0;
            spread.maxAngle = 90;
            var shooting = EnemyTests.RangedWeapon(enemy, spread);
            Engine.Frame();

            shooting.StartCoroutine(shooting.Shoot());
            Engine.Frames(10);
            Assert.Empty(Object.FindObjectsOfType<Projectile>());
            enemy.EnemyAnimation.MeaningfulEvent("Shoot"); // the clip's event
            Engine.Frames(30);
            var bullets = Object.FindObjectsOfType<Projectile>();
            Assert.Equal(5, bullets.Length);
            Assert.All(bullets, b =>
            {
                var v = b.GetComponent<CSRigidbody>().Velocity;
                Assert.Equal(2f, v.magnitude, 2);
                Assert.True(v.x >= -.01f && v.y <= .01f, v.ToString());
            });
        }
    }
}
