/*
 * Checks projectiles through a HitRecorder that logs every AttackInfo delivered as a TakeDamage
 * message. Prefab builds an inactive projectile template with a collision mask, an attack and an
 * optional gravity. Target builds a recorder whose collider is on a child. The tests check a
 * pooled straight shot, a returnable shot that is swung back, and an arcing ball that deals area
 * damage where it lands.
 */
using System.Collections.Generic;
using System.Reflection;
using CrossingSouls;
using CrossingSouls.Combat;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    // What any object hit by an attack receives through SendMessageUpwards("TakeDamage", attackInfo).
    class HitRecorder : MonoBehaviour
    {
        public readonly List<AttackInfo> hits = new List<AttackInfo>();
        /// <summary>
        /// Private is enough: SendMessageUpwards finds the method by name.
        /// </summary>
        void TakeDamage(AttackInfo attackInfo) { hits.Add(attackInfo); }
    }

    public class ProjectileTests : EngineTest
    {
        /// <summary>
        /// The Enemy layer's index; it is shifted into a mask bit for the straight shot.
        /// </summary>
        static readonly int EnemyLayer = LayerMask.NameToLayer("Enemy");

        // A projectile prefab (inactive template the pool clones) that collides with `mask`.
        internal static GameObject Prefab<T>(int mask, float gravity = 0f) where T : Projectile
        {
            var go = World.Entity("Ball", Vector2.zero, 0, typeof(T));
            var body = go.GetComponent<CSRigidbody>();
            // Only the layers in the mask stop or hit the projectile; mask 0 is given to the
            // arcing ball, which damages by radius on landing.
            body.collisionLayer = mask;
            body.gravityScale = gravity;
            var p = go.GetComponent<T>();
            p.attackInfo = new AttackInfo(null, 1f);
            typeof(Projectile).GetField("ignoreTags", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p, ""); // the inspector's empty string
            return go;
        }

        /// <summary>
        /// The collider is on a child and the recorder on the root, so a hit on the child reaches
        /// the root through SendMessageUpwards.
        /// </summary>
        static HitRecorder Target(Vector2 at, string child, int layer, float size)
        {
            var go = new GameObject("Target");
            go.transform.position = at;
            var c = new GameObject(child);
            c.layer = layer;
            c.transform.SetParent(go.transform, false);
            c.AddComponent<BoxCollider2D>().size = Vector2.one * size;
            return go.AddComponent<HitRecorder>();
        }

        [Fact]
        public void APooledProjectileHitsWhatItMeetsAndGoesBackToThePool()
        {
            World.Playing();
            World.Map(10, 4);
            var prefab = Prefab<Projectile>(1 << EnemyLayer);
            var target = Target(World.Center(6, 1), "Collider", EnemyLayer, .5f);

            // At 4 units a second from column 1, the shot reaches the target at column 6 well
            // within the 90 frames.
            var shot = Projectile.Instantiate(prefab, World.Center(1, 1), new Vector2(4f, 0f), 0f, 0);
            Engine.Frames(90);

            Assert.Single(target.hits);
            // The attack names the shot's own ObjectWorldPosition as the attacker.
            Assert.Same(shot.ObjectWorldPosition, target.hits[0].Attacker);
            // After the hit the shot is inactive again, back in the pool.
            Assert.False(shot.gameObject.activeSelf);
        }

        [Fact]
        public void ASwungReturnableProjectileGainsTheEnemyLayersOnceAndGetsItsMaskBackWhenDisabled()
        {
            World.Playing();
            World.Map(10, 4);
            int wallMask = LayerMask.GetMask("Wall");
            var prefab = Prefab<Projectile>(wallMask);
            prefab.GetComponent<Projectile>().returnable = true;
            var shot = Projectile.Instantiate(prefab, World.Center(5, 1), new Vector2(-2f, 0f), 0f, 0);
            var body = shot.GetComponent<CSRigidbody>();
            var swing = new AttackInfo(null, 1f) { AttackDirection = Vector2.right };

            // The swing points right, against the shot's velocity of −2.
            shot.TakeSwing(swing);
            shot.TakeSwing(swing);

            // The swing adds the Enemy and EnemyWall layers to the wall-only mask and turns the
            // shot rightward.
            Assert.Equal(wallMask | LayerMask.GetMask("Enemy", "EnemyWall"), body.collisionLayer.value);
            Assert.True(body.Velocity.x > 0f);
            shot.gameObject.SetActive(false);
            // Disabling the shot restores its original wall-only mask.
            Assert.Equal(wallMask, body.collisionLayer.value);
        }

        [Fact]
        public void AnArcingBallDamagesWhatStandsInItsRadiusWhereItLands()
        {
            World.Playing();
            World.Map(10, 4);
            var prefab = Prefab<ParaboleProjectile>(0, 1f);
            // damageRadius is private; .5 reaches the near target at the landing point but not the
            // far one three tiles away.
            typeof(ParaboleProjectile).GetField("damageRadius", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prefab.GetComponent<ParaboleProjectile>(), .5f);
            var near = Target(World.Center(5, 1), "DamageArea", LayerMask.NameToLayer("DamageArea"), .3f);
            var far = Target(World.Center(8, 1), "DamageArea", LayerMask.NameToLayer("DamageArea"), .3f);

            var ball = ParaboleProjectile.Instantiate(prefab, World.Center(1, 1), 0, .3f, World.Center(5, 1), 3f, 1f);
            // 180 frames let the ball land, deal its damage and switch itself off.
            Engine.Frames(180);

            Assert.Single(near.hits);
            Assert.Empty(far.hits);
            Assert.False(ball.gameObject.activeSelf);
        }
    }
}
