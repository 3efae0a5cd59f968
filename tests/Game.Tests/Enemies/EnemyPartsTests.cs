/*
 * Checks an enemy's audio and effects parts through what an outside hit triggers, and its animator
 * and sprite facing. EnemyTests builds the level and enemies and sends the hits. The tests compare
 * clip names on the SFX and DamageArea audio sources. They also check the active Sparks object and
 * the sign of the sprite's x scale. The frame counts between steps give the enemy's coroutines and
 * animator time to run.
 */
using System.Linq;
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using UnityEngine;
using Xunit;

namespace Tests.Enemies
{
    public class EnemyPartsTests : EngineTest
    {
        /// <summary>
        /// Each clip is one second of mono sound at 44100 Hz; only its name matters, since the
        /// assertions tell sounds apart by clip name.
        /// </summary>
        static AudioClip Clip(string name) { return AudioClip.Create(name, 44100, 1, 44100, false); }

        [Fact]
        public void AHitEnemyYellsThudsAndCriesOutWhenItDiesAndABlockingOneClanksAndThrowsItsSparks()
        {
            EnemyTests.Level();
            var enemy = EnemyTests.Enemy(World.Center(4, 2), 2f);
            Inspector.Set(enemy.EnemyAudio, "damageYellClip", Clip("yell"));
            Inspector.Set(enemy.EnemyAudio, "damageHitClip", Clip("thud"));
            Inspector.Set(enemy.EnemyAudio, "deathClip", Clip("death"));
            // The voice (yell, death) plays on the SFX child and the impact on the DamageArea
            // child, which lets one hit play both at once.
            var voice = enemy.transform.Find("SFX").GetComponent<AudioSource>();
            var body = enemy.transform.Find("DamageArea").GetComponent<AudioSource>();
            var sparks = World.Off("Sparks");
            // The parts callback runs before Enemy activates the object, so these fields are in
            // place before the components first run.
            var blocker = EnemyTests.Enemy(World.Center(7, 2), 2f, null, null, go =>
            {
                // The inspector's blocking flag is set so the hit on this enemy is blocked and
                // takes no health.
                Inspector.Set(go.GetComponent<EnemyDamage>(), "blocking", true);
                Inspector.Set(go.GetComponent<EnemyFXs>(), "blockingParticlesPrefab", sparks);
                Inspector.Set(go.GetComponent<EnemyAudio>(), "blockingClip", Clip("clank"));
            });
            // Two frames let both enemies start before any hit.
            Engine.Frames(2);

            // 1 damage on 2 health leaves 1, so this is a non-lethal hit: yell and thud, not
            // death.
            EnemyTests.Hit(enemy, 1f);
            Assert.Equal("yell", voice.clip.name);
            Assert.True(voice.isPlaying && body.isPlaying);
            Assert.Equal("thud", body.clip.name);
            // Five frames pass between the hits.
            Engine.Frames(5);
            // The second 1 damage takes health from 1 to 0, so the voice source swaps the yell for
            // the death clip.
            EnemyTests.Hit(enemy, 1f);
            Assert.Equal("death", voice.clip.name);

            EnemyTests.Hit(blocker, 1f);
            // The blocker keeps its full 2 health after the same 1-damage hit.
            Assert.Equal(2f, blocker.EnemyDamage.CurrentHealth);
            Assert.Equal("clank", blocker.transform.Find("SFX").GetComponent<AudioSource>().clip.name);
            // Single throws unless exactly one active object is named Sparks, so only the shown
            // effect may match.
            var shown = Object.FindObjectsOfType<Transform>().Single(t => t.name == "Sparks" && t.gameObject.activeInHierarchy);
            // The sparks appear within .001 of the blocker's position.
            Assert.True(Vector2.Distance(blocker.transform.position, shown.position) < .001f);
        }

        [Fact]
        public void TheEnemysAnimatorFollowsItsMotionAndItFacesWhereItGoesButNotWhileHitOrDead()
        {
            EnemyTests.Level();
            var enemy = EnemyTests.Enemy(World.Center(4, 2), 2f);
            var animator = enemy.EnemyAnimation.Animator;
            // Its controller: Hit on the "Damage" trigger from any state, back to Idle at its clip's end; Death once "Dead".
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle");
            controller.AddState("Hit", new AnimationClip { name = "Hit", length = .3f });
            controller.AddState("Death", new AnimationClip { name = "Death", length = .5f });
            controller.AddTransition(null, "Death", "Dead", true);
            controller.AddTransition(null, "Hit", "Damage", true);
            controller.AddExitTransition("Hit", "Idle");
            animator.runtimeAnimatorController = controller;
            // The sprite child's x scale carries the facing: negative for left, positive for
            // right.
            var sprite = enemy.transform.Find("Sprite");
            var body = enemy.GetComponent<CSRigidbody>();
            Engine.Frames(2);
            // The velocity points left and a little up, so the enemy is moving (Idle off) and
            // faces left.
            body.SetVelocity(new Vector2(-1f, .5f));
            Engine.Frame();
            Assert.False(animator.GetBool("Idle"));
            Assert.True(sprite.localScale.x < 0f);

            EnemyTests.Hit(enemy, 1f); // from its left: it turns there
            // The velocity now points right, yet the facing stays left while the Hit state plays.
            body.SetVelocity(new Vector2(1f, 0f));
            Engine.Frame();
            Assert.True(sprite.localScale.x < 0f);
            Engine.Frames(18); // the Hit clip ends
            Assert.True(sprite.localScale.x > 0f);

            body.SetVelocity(new Vector2(-1f, 0f));
            Engine.Frame();
            // 5 damage is more than the 2 health, so this hit kills the enemy and sets Dead.
            EnemyTests.Hit(enemy, 5f);
            Assert.True(animator.GetBool("Dead"));
            body.SetVelocity(new Vector2(1f, 0f));
            Engine.Frame();
            // Once the enemy is dead, a rightward velocity no longer turns the sprite.
            Assert.True(sprite.localScale.x < 0f);
        }
    }
}
