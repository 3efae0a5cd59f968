/*
 * Tests a homing rocket and its blast effect, a projectile trail that copies its sprite's part of
 * the texture, and the spread shooter. Active finds objects by name that are active in the
 * hierarchy. This is how the test sees a blast or decal only once the code has shown one, while
 * the templates built with World.Off stay unseen.
 */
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
        public void ARocketTurnsTowardItsTargetBlowsUpWhenCloseAndItsImpactEffectSoundsThenLeavesADecal()
        {
            World.Playing();
            World.Map(12, 8);
            // The decal is an inactive template that the blast is given as decalLeft.
            var decal = World.Off("Decal");
            var fx = Tests.World.WorldKit.Placed("Blast", Vector2.zero, Vector2.one * .1f);
            World.Part<AudioSource>(fx.transform, "SFX");
            World.Part<SpriteRenderer>(fx.transform, "Sprite");
            var blast = fx.AddComponent<ProjectileDestroyParticles>();
            Inspector.Set(blast, "decalLeft", decal);
            Inspector.Set(blast, "disableAfterTime", .5f);
            // The clip holds 44100 samples at 44100 Hz, which is one second of sound. So it is
            // still playing when the test checks it right after the blast.
            Inspector.Set(blast, "audioClip", AudioClip.Create("boom", 44100, 1, 44100, false));
            var prefab = ProjectileTests.Prefab<RocketProjectile>(0);
            prefab.transform.Find("Sprite").gameObject.AddComponent<ParticleSystemRenderer>();
            var rocket = prefab.GetComponent<RocketProjectile>();
            rocket.autoDisableTime = 0f;
            Inspector.Set(rocket, "maxSpeedRotation", 8f);
            Inspector.Set(rocket, "distanceToTarget", .3f);
            Inspector.Set(rocket, "destroyParticles", fx);
            var target = new GameObject("Player").transform;
            // The target sits at tile (4,6), which is (2.88, 4.16). The rocket starts at tile
            // (1,1), heading right at speed 2.
            target.position = World.Center(4, 6);

            rocket = RocketProjectile.Instantiate(prefab, World.Center(1, 1), Vector2.right, 2f, target, Quaternion.identity, 0f, 0);
            var body = rocket.GetComponent<CSRigidbody>();
            Engine.Frames(30);
            // A positive y velocity shows the rocket has turned from straight right toward the
            // target above it.
            Assert.True(body.Velocity.y > 0f);
            // The loop runs at most 600 frames and ends when the rocket deactivates on blowing up.
            for (int i = 0; i < 600 && rocket.gameObject.activeSelf; i++) Engine.Frame();
            Assert.False(rocket.gameObject.activeSelf);
            Assert.True(Vector2.Distance(rocket.transform.position, target.position) < .5f);
            var shown = Active("Blast").Single().GetComponent<ProjectileDestroyParticles>();
            Assert.True(shown.GetComponentInChildren<AudioSource>().isPlaying);
            // While the blast is still showing, no decal is out yet.
            Assert.Empty(Active("Decal"));
            // These 35 frames run past the blast's disableAfterTime of .5. The effect is then off
            // and has left exactly one decal.
            Engine.Frames(35);
            Assert.False(shown.gameObject.activeSelf);
            Assert.Single(Active("Decal"));
        }

        [Fact]
        public void AProjectileTrailTakesItsSpritesPartOfTheTextureAndStartsHidden()
        {
            // The shot is built inactive, so the trail finds the Projectile/Sprite sibling already
            // in place when the root wakes.
            var root = World.Off("Shot");
            var texture = new Texture2D(64, 32);
            var sprite = World.Part<SpriteRenderer>(World.Part<Transform>(root.transform, "Projectile"), "Sprite");
            // The sprite takes a 16x16 region at (16,8) of a 64x32 texture.
            sprite.sprite = Sprite.Create(texture, new Rect(16, 8, 16, 16), new Vector2(.5f, .5f));
            sprite.gameObject.AddComponent<ProjectileInteraction>();
            var trail = World.Part<ParticleSystemRenderer>(root.transform, "Trail");
            trail.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            root.SetActive(true);
            Engine.Frame();
            Assert.Same(texture, trail.material.mainTexture);
            // The scale is 16/64 = .25 across and 16/32 = .5 down.
            Assert.Equal(new Vector2(.25f, .5f), trail.material.GetTextureScale("_MainTex"));
            // The offset is 16/64 = .25 and 8/32 = .25, which puts the region's corner at (16,8).
            Assert.Equal(new Vector2(.25f, .25f), trail.material.GetTextureOffset("_MainTex"));
            Assert.False(trail.gameObject.activeSelf);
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
            // This test uses EnemyTests.RangedWeapon in place of Gun and sets the controller
            // itself. Shoot is started with no Aim.
            var shooting = EnemyTests.RangedWeapon(enemy, spread);
            enemy.EnemyAnimation.Animator.runtimeAnimatorController = World.ShooterController();
            Engine.Frame();

            shooting.StartCoroutine(shooting.Shoot());
            Engine.Frames(10);
            // After 10 frames, no bullet is out yet before the clip event.
            Assert.Empty(Object.FindObjectsOfType<Projectile>());
            Engine.Frames(30); // the Shoot clip's event at 0.2 s, then a bullet each 0.05 s
            var bullets = Object.FindObjectsOfType<Projectile>();
            Assert.Equal(5, bullets.Length);
            // Each bullet's velocity has x of 0 or more and y of 0 or less, each with .01 of
            // slack. That places all five in one quadrant for the 0 to 90 range.
            Assert.All(bullets, b => Assert.True(b.GetComponent<CSRigidbody>().Velocity.x >= -.01f && b.GetComponent<CSRigidbody>().Velocity.y <= .01f));
        }
    }
}
