/*
 * Tests two floor traps with hand-built animator controllers: a looping arrow trap that fires down
 * from its muzzle until it is disabled, and spikes that hit a hero standing on them. Each trap is
 * built inactive from Placed, configured, activated, then stepped frame by frame.
 */
using CrossingSouls;
using CrossingSouls.HazardsV2;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class TrapTests : EngineTest
    {
        /// <summary>
        /// Adds one idle state with a 0.2 s clip per layer; layer 0 is the controller's base layer,
        /// so only layers from 1 up are added.
        /// </summary>
        static Animator Clips(GameObject go, int layers)
        {
            var controller = new RuntimeAnimatorController();
            for (int i = 0; i < layers; i++)
            {
                if (i > 0) controller.AddLayer("Layer" + i);
                controller.AddState("Idle" + i, new AnimationClip { length = 0.2f }, null, i);
            }
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        [Fact]
        public void Looping_arrow_trap_drops_its_area_reloads_on_its_own_and_shoots_down_from_its_muzzle()
        {
            GameState(GameManager.States.Playing);
            Tests.Enemies.World.Map(20, 20);
            GameObject go = Placed("Arrows", new Vector2(3, 6), new Vector2(1, 1));
            // Leaves the InteractiveArea child as the trap's only trigger.
            Object.DestroyImmediate(go.GetComponent<BoxCollider2D>());
            Child(go, "InteractiveArea", true, typeof(BoxCollider2D));
            // A muzzle at local (0, -0.5) sits at world (3, 5.5), where the arrow is expected to
            // spawn.
            Child(go, "Muzzle").transform.localPosition = new Vector2(0, -0.5f);
            var sfx = go.AddComponent<AudioSource>();
            // Its controller: each trigger plays its clip; the load clip's event shoots, then the trap is idle again.
            var load = new AnimationClip { length = 0.2f };
            load.AddEvent(new AnimationEvent { functionName = "Shoot", time = 0.1f });
            var controller = new RuntimeAnimatorController();
            controller.AddState("Idle", new AnimationClip { length = 0.2f });
            controller.AddState("Activation", new AnimationClip { length = 0.2f });
            controller.AddState("Load", load);
            controller.AddTransition("Idle", "Activation", "Activation", true);
            controller.AddTransition("Activation", "Load", "Load", true);
            controller.AddExitTransition("Load", "Idle");
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            var trap = go.AddComponent<Arrows>();
            trap.arrowType = Arrows.ArrowsType.Loop;
            trap.arrowAnticipation = Clip();
            trap.arrowShotVFX = Child(go, "VFX").AddComponent<ParticleSystem>();
            trap.projectiles = new[] { Tests.Enemies.EnemyTests.ProjectilePrefab().GetComponent<Projectile>() };
            trap.speed = 2f;
            go.SetActive(true);
            Engine.Frame();

            // Activating removes the InteractiveArea within one frame, so Find returns null.
            trap.Active();
            Engine.Frame();
            Assert.Null(go.transform.Find("InteractiveArea"));
            Engine.Frames(47);                                            // half a second, the activation clip, half the load clip
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Load"));
            Assert.True(trap.arrowShotVFX.isPlaying);                     // the load clip's event
            Transform arrow = GameObject.Find("Bullet").transform;
            // The arrow spawns at the muzzle; 10 frames later it is lower than 5.4 at the same x,
            // so it flies straight down.
            Assert.Equal(new Vector2(3, 5.5f), (Vector2)arrow.position);
            Engine.Frames(10);
            Assert.True(arrow.position.y < 5.4f);
            Assert.Equal(3f, arrow.position.x, 3);
            // The anticipation clip is the last sound set on the trap's source.
            Assert.Same(trap.arrowAnticipation, sfx.clip);

            // Disabling mid-loop still lets the trap reach Activation, and the check below shows
            // it stays there.
            trap.Disable();
            Engine.Frames(60);
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            Assert.True(state.IsName("Activation") && state.normalizedTime > 2f);  // no load after the next activation
        }

        [Fact]
        public void Spike_floor_hits_the_hero_standing_on_it_with_its_own_attack()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(new Vector2(10, 10));
            // The hero's DamageArea child records the hits that reach it; it sits on the
            // DamageArea layer and is a trigger.
            var area = Child(hero.gameObject, "DamageArea", true, typeof(BoxCollider2D), typeof(HitTaker));
            area.layer = LayerMask.NameToLayer("DamageArea");
            area.GetComponent<BoxCollider2D>().isTrigger = true;
            GameObject go = Placed("Spikes", Vector2.zero, new Vector2(1, 1));
            Child(go, "InteractiveArea", true, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().isTrigger = true;
            Child(go, "AttackArea", true, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().isTrigger = true;
            Child(go, "Spikes", true, typeof(AudioSource));
            // Gives the spikes' animator two layers of idle states.
            Clips(go, 2);
            go.AddComponent<Spikes>();
            go.SetActive(true);
            Engine.Frame();

            // Moves the hero onto the spikes at the origin; the 60 frames give them time to
            // strike.
            MoveHero(hero, Vector2.zero);
            Engine.Frames(60);
            var hits = area.GetComponent<HitTaker>().Hits;
            Assert.NotEmpty(hits);
            // The last hit's attacker is the spikes' own ObjectWorldPosition, added by Placed,
            // rather than some other source.
            Assert.Same(go.GetComponent<ObjectWorldPosition>(), hits[hits.Count - 1].Attacker);
        }
    }
}
