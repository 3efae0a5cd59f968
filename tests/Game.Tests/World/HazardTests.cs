/*
 * Exercises hazard and trigger components by building each object by hand, stepping engine frames,
 * and then checking animator states, animator bools, collider flags or listener counters. The
 * spike floor test wires up its own animator controller, whose clips switch the attack collider,
 * so the collider follows the spike sequence. DamageArea and ClipAnimator are shared builders. The
 * first gives the hero a Player-tagged hit receiver. The second gives an object one state per
 * layer with a fixed clip length, so that bools set by a hazard can be read back afterwards.
 */
using CrossingSouls;
using CrossingSouls.HazardsV2;
using UnityEngine;
using UnityEngine.Events;
using CrossingSouls.Player;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class HazardTests : EngineTest
    {
        [Fact]
        public void Spike_floor_runs_its_whole_sequence_while_the_hero_stands_on_it()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(new Vector2(10, 10));
            GameObject go = Placed("Spikes", Vector2.zero, new Vector2(1, 1));
            // These child names must match the Find calls below, which look the children up again
            // by name.
            foreach (string child in new[] { "InteractiveArea", "AttackArea", "Spikes" })
                new GameObject(child).transform.SetParent(go.transform, false);
            go.transform.Find("InteractiveArea").gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            go.transform.Find("AttackArea").gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            go.transform.Find("Spikes").gameObject.AddComponent<AudioSource>();
            // Its controller's spikes layer: each trigger plays its clip, whose curve turns the attack area on or off.
            var controller = new RuntimeAnimatorController();
            controller.AddLayer("Spikes");
            foreach (var state in new[] { "Deactive", "Activation", "Spike_Activation", "Spike_Deactivation" })
            {
                var clip = new AnimationClip { name = state, length = 0.25f };
                // Only Spike_Activation's curve holds m_Enabled at 1. The attack collider is
                // therefore on exactly while that clip plays and off during the other three clips.
                clip.SetCurve("AttackArea", typeof(BoxCollider2D), "m_Enabled", AnimationCurve.Constant(0f, 0.25f, state == "Spike_Activation" ? 1f : 0f));
                controller.AddState(state, clip, null, 1);
                // Deactive gets no trigger transition of its own. It is returned to only through
                // the exit transition from Spike_Deactivation.
                if (state != "Deactive") controller.AddTransition(null, state, state, true, 1);
            }
            controller.AddExitTransition("Spike_Deactivation", "Deactive", 1f, 1);
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            go.AddComponent<Spikes>();
            go.SetActive(true);
            // One frame lets Spikes start. Before any hero arrives, the attack collider must be
            // disabled.
            Engine.Frame();
            var attack = go.transform.Find("AttackArea").GetComponent<BoxCollider2D>();
            Assert.False(attack.enabled);

            MoveHero(hero, Vector2.zero);
            // Thirty frames carry the animator through Activation into Spike_Activation. Ten more
            // frames reach Spike_Deactivation, where the curve switches the collider off again.
            Engine.Frames(30);                                                      // the click, then the spikes
            // State info is read from layer index 1, the Spikes layer added above.
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Spike_Activation"));
            Assert.True(attack.enabled);
            Engine.Frames(10);
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Spike_Deactivation"));
            Assert.False(attack.enabled);
        }

        [Fact]
        public void Trigger_event_fires_on_each_entry_or_once_with_onlyOnce()
        {
            int every = 0, once = 0;
            var a = new GameObject("Every").AddComponent<OnStateUnityEvent>();
            a.events = new UnityEvent();
            a.events.AddListener(() => every++);
            a.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            var b = new GameObject("Once").AddComponent<OnStateUnityEvent>();
            b.onlyOnce = true;
            b.events = new UnityEvent();
            b.events.AddListener(() => once++);
            b.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            b.transform.position = new Vector2(5, 0);
            var visitor = new GameObject("Visitor").AddComponent<BoxCollider2D>();

            // The visitor enters Every at the origin, then Once at (5,0), leaves both at (20,0),
            // and finally enters each of them again. Three frames per stop let the trigger
            // callbacks run.
            foreach (var at in new[] { Vector2.zero, new Vector2(5, 0), new Vector2(20, 0), Vector2.zero, new Vector2(5, 0) })
            {
                visitor.transform.position = at;
                Engine.Frames(3);
            }
            // Every fires on both of its entries and Once only on its first, giving (2, 1).
            Assert.Equal((2, 1), (every, once));
            Assert.Equal(1, once);
        }

        [Fact]
        public void UnityEvent_activable_fires_its_events_after_their_delays()
        {
            int on = 0, off = 0;
            var act = new GameObject("Act").AddComponent<UnityEventActivable>();
            act.onActivedelay = 0.5f;
            act.onActiveAction = new UnityEvent();
            act.onActiveAction.AddListener(() => on++);
            act.onDisableAction = new UnityEvent();
            act.onDisableAction.AddListener(() => off++);

            // With a 0.5 s delay, the listener has not run after 15 frames but has run after 35.
            act.Active();
            Engine.Frames(15);
            Assert.Equal(0, on);
            Engine.Frames(20);
            Assert.Equal(1, on);
            // The disable event shows up one frame after Disable.
            act.Disable();
            Engine.Frame();
            Assert.Equal(1, off);
            // Restore fires the active event again straight away, with no frame stepped and no
            // delay, and leaves isActive true.
            act.Restore();
            Assert.Equal(2, on);
            Assert.True(act.isActive);
        }
    
        /// <summary>
        /// Gives the hero a Player-tagged trigger on the DamageArea layer, parented to the hero,
        /// and returns the HitTaker that records whatever reaches it.
        /// </summary>
        static HitTaker DamageArea(CrossingSouls.Player.RealmPlayer hero)
        {
            var area = new GameObject("DamageArea");
            area.tag = "Player";
            area.layer = LayerMask.NameToLayer("DamageArea");
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            area.transform.SetParent(hero.transform, false);
            return area.AddComponent<HitTaker>();
        }

        /// <summary>
        /// Creates one state per layer, named Idle0, Idle1 and so on, each playing an empty clip of
        /// the given length. Only layers after index 0 are added here, so the first state goes on
        /// the controller's existing layer 0.
        /// </summary>
        static Animator ClipAnimator(GameObject go, float length, int layers = 1)
        {
            var controller = new RuntimeAnimatorController();
            for (int i = 0; i < layers; i++)
            {
                if (i > 0) controller.AddLayer("Layer" + i);
                controller.AddState("Idle" + i, new AnimationClip { length = length }, null, i);
            }
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        [Fact]
        public void Spike_wall_starts_out_hurts_on_contact_and_retracts_when_activated()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(new Vector2(10, 10));
            var taker = DamageArea(hero);
            GameObject go = Placed("SpikesWall", Vector2.zero, new Vector2(1, 1));
            foreach (string child in new[] { "AttackArea", "Collider", "Spikes" })
                new GameObject(child).transform.SetParent(go.transform, false);
            go.transform.Find("AttackArea").gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            go.transform.Find("Collider").gameObject.AddComponent<BoxCollider2D>();
            go.AddComponent<AudioSource>();
            var animator = ClipAnimator(go, 0.25f);
            var wall = go.AddComponent<SpikesWall>();
            // A wall that starts Disabled shows its spikes at once. The activation bool is already
            // set when SetActive returns, before any frame runs.
            wall.startingState = Activable.States.Disabled;
            go.SetActive(true);
            Assert.True(animator.GetBool("Spike_Activation"));

            MoveHero(hero, Vector2.zero);
            Engine.Frames(3);
            // Touching the wall while its spikes are out delivers exactly one hit to the damage
            // area.
            Assert.Single(taker.Hits);

            // On this wall, Active retracts the spikes: isActive reads false and the deactivation
            // bool is set, both without stepping a frame.
            wall.Active();
            Assert.False(wall.isActive);
            Assert.True(animator.GetBool("Spike_Deactivation"));
        }

        [Fact]
        public void Wall_smasher_loads_then_smashes_and_holds_a_hero_caught_inside()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(Vector2.zero);
            GameObject go = Placed("Smasher", Vector2.zero, new Vector2(1, 1));
            new GameObject("AttackArea").AddComponent<BoxCollider2D>().transform.SetParent(go.transform, false);
            go.AddComponent<AudioSource>();
            var animator = ClipAnimator(go, 0.25f);
            var smasher = go.AddComponent<WallSmasher>();
            // Two walls, each with a Sprite child, are assigned to the smasher's left and right
            // slots.
            foreach (string side in new[] { "Left", "Right" })
            {
                GameObject wallGo = Placed(side, Vector2.zero, new Vector2(0.1f, 0.1f));
                new GameObject("Sprite").AddComponent<SpriteRenderer>().transform.SetParent(wallGo.transform, false);
                wallGo.SetActive(true);
                if (side == "Left") smasher.leftWall = wallGo.transform; else smasher.rightWall = wallGo.transform;
            }
            // With both timings at 0.2 s, Load is on and Smash off one frame after Active, and
            // Smash is on twenty frames later.
            smasher.timeBeforeLoad = 0.2f;
            smasher.timeBetweenSmash = 0.2f;
            go.SetActive(true);
            Engine.Frames(3);

            smasher.Active();
            Engine.Frame();
            Assert.True(animator.GetBool("Load"));
            Assert.False(animator.GetBool("Smash"));
            Engine.Frames(20);
            Assert.True(animator.GetBool("Smash"));
            Engine.Frames(20);
            // The hero started at the origin, inside the smasher, so after the smash its movement
            // is forbidden. After Disable and forty more frames, it can move again.
            Assert.True(PlayerManager.Instance.ActiveCharacter.CharacterController.MovementForbidden);
            smasher.Disable();                                                      // the last load lets him go
            Engine.Frames(40);
            Assert.False(PlayerManager.Instance.ActiveCharacter.CharacterController.MovementForbidden);
        }
    
        [Fact]
        public void Arrow_trap_loads_and_warns_when_a_hero_on_its_level_steps_in()
        {
            GameState(GameManager.States.Playing);
            var hero = MakeHero(new Vector2(10, 10));
            GameObject go = Placed("Arrows", Vector2.zero, new Vector2(1, 1));
            new GameObject("Muzzle").transform.SetParent(go.transform, false);
            var sfx = go.AddComponent<AudioSource>();
            var animator = ClipAnimator(go, 0.2f);
            var trap = go.AddComponent<Arrows>();
            trap.arrowAnticipation = new AudioClip();
            trap.timeBetweenLoops = 0.2f;
            go.SetActive(true);
            Engine.Frames(3);
            // With the hero at (10,10), three frames leave Activation off.
            Assert.False(animator.GetBool("Activation"));

            // Standing at the origin on the trap's level sets Activation. Load follows after
            // timeBetweenLoops, and twenty frames after that the anticipation clip is the one
            // loaded in the AudioSource.
            MoveHero(hero, Vector2.zero);
            Engine.Frames(3);
            Assert.True(animator.GetBool("Activation"));
            Assert.False(animator.GetBool("Load"));
            Engine.Frames(20);
            Assert.True(animator.GetBool("Load"));
            Engine.Frames(20);
            Assert.Same(trap.arrowAnticipation, sfx.clip);
        }
    }
}
