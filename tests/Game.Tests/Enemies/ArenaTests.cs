/*
 * Checks two effects that reach many enemies: the player's stun item, which acts on enemies within
 * a radius of the hero, and an arena object that waits for a list of enemies to die and then runs
 * its event after a delay. Stunnable builds enemies with the collider tag and the stun-star child
 * that the stun needs. A bare enemy without the stars shows how the item treats one that lacks
 * that child. Time passes only through Engine.Frames, so each assertion sits after enough frames
 * for one timer to run but not the next.
 */
using System.Collections.Generic;
using CrossingSouls.Entity.Enemies;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests.Enemies
{
    public class ArenaTests : EngineTest
    {
        // An enemy whose body collider is tagged "Enemy" (as the prefab holds it), with its "Sprite/StunStars".
        static EnemyManager Stunnable(Vector2 at)
        {
            // The parts callback edits the enemy before it starts: the collider tag lets the stun
            // pick it, and the stars start switched off.
            return EnemyTests.Enemy(at, 3f, null, null, go =>
            {
                go.transform.Find("Shadow/Collider").tag = "Enemy";
                World.Off("StunStars", go.transform.Find("Sprite"));
            });
        }

        [Fact]
        public void TheStunItemBlinksTheScreenAndStunsTheEnemiesAroundThePlayerForItsTime()
        {
            EnemyTests.Level();
            Tests.World.WorldKit.MakeHero(World.Center(3, 3));
            var near = Stunnable(World.Center(4, 3));
            var far = Stunnable(World.Center(9, 3));
            var bare = EnemyTests.Enemy(World.Center(2, 3), 3f, null, null, go => go.transform.Find("Shadow/Collider").tag = "Enemy"); // no stun stars
            Engine.Frames(2);

            var item = World.Off("Stun");
            World.Part<AudioSource>(item.transform, "SFX");
            World.Part<ParticleSystem>(item.transform, "Stun Particles");
            var stun = item.AddComponent<PlayerStun>();
            Inspector.Set(stun, "radius", 1.5f);
            Inspector.Set(stun, "effectTime", 1f);
            Inspector.Set(stun, "affectedLayers", (LayerMask)LayerMask.GetMask("Enemy"));
            // The fields are set through Inspector while the item is inactive, so it starts with
            // them when switched on.
            item.SetActive(true);

            var fade = GameManager.SceneController.GetComponentInChildren<UnityEngine.UI.Image>();
            Engine.Frames(5);
            // The screen fade image has become partly visible.
            Assert.True(fade.canvasRenderer.GetAlpha() > 0f);
            Assert.True(near.transform.Find("Sprite/StunStars").gameObject.activeSelf);
            // The stunned enemy has its graph stopped and its animator frozen at speed 0, while
            // the far enemy outside the 1.5 radius keeps running.
            Assert.False(near.AI.isRunning);
            Assert.Equal(0f, near.EnemyAnimation.Animator.speed);
            Assert.True(far.AI.isRunning);
            EnemyTests.Hit(bare, 1f);
            // The enemy without stun stars still takes the hit: its 3 less 1 leaves 2.
            Assert.Equal(2f, bare.EnemyDamage.CurrentHealth);
            // 70 more frames run past the 1 s effect time, so the stars go off and the graph runs
            // again.
            Engine.Frames(70);
            Assert.False(near.transform.Find("Sprite/StunStars").gameObject.activeSelf);
            Assert.True(near.AI.isRunning);
        }

        [Fact]
        public void WhenEveryListedEnemyIsKilledTheArenaRunsItsActionsAfterItsDelay()
        {
            EnemyTests.Level();
            var a = EnemyTests.Enemy(World.Center(3, 3), 1f);
            var b = EnemyTests.Enemy(World.Center(6, 3), 1f);
            var go = World.Off("Arena");
            var arena = go.AddComponent<OnDestroyEnemiesAction>();
            Inspector.Set(arena, "enemies", new List<GameObject> { a.gameObject, b.gameObject });
            Inspector.Set(arena, "delay", .5f);
            int cleared = 0;
            var actions = new UnityEvent();
            actions.AddPersistentListener(() => cleared++);
            Inspector.Set(arena, "onAllEnemiesKilledActions", actions);
            go.SetActive(true);
            go.SetActive(false);                                // switched off and on again: still two to kill
            go.SetActive(true);
            Engine.Frames(2);

            // Hit for 5, more than its 1 health, a dies; with b still alive nothing runs, even 60
            // frames on.
            EnemyTests.Hit(a, 5f);
            Engine.Frames(60);
            Assert.Equal(0, cleared);
            EnemyTests.Hit(b, 5f);
            // 20 frames after the last kill fall short of the .5 s delay; 20 more pass it, and the
            // event runs exactly once.
            Engine.Frames(20);
            Assert.Equal(0, cleared);
            Engine.Frames(20);
            Assert.Equal(1, cleared);
            // Killed enemies are removed from the list, which ends empty.
            Assert.Empty((List<GameObject>)Inspector.Get(arena, "enemies"));
        }
    }
}
