/*
 * Tests two boss set pieces built from bare objects. The run test places an OsisController 30
 * units left of the hero and checks that it moves right, speeds up while behind, copies the hero's
 * level onto its shadow, and deactivates the object tagged Boss on Stop. The memory puzzle test
 * records each colour SimonController lights through its static turnOnPressure event. A Duat hero
 * then repeats that sequence with Step on four pads built by Pad, and the test looks for a
 * ChangePhase event on the parent FSM graph.
 */
using CrossingSouls;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    public class BossTests : EngineTest
    {
        [Fact]
        public void Chase_run_moves_right_catching_up_follows_the_hero_level_and_lets_go_when_disabled()
        {
            GameState(GameManager.States.Playing);
            new GameObject("Camera").AddComponent<ProCamera2DShake>();
            // The object tagged Boss; Stop is expected to deactivate it.
            var boss = new GameObject("Osis");
            boss.tag = "Boss";
            var hero = MakeHero(Vector2.zero);
            GameObject go = Placed("OsisRun", new Vector2(-30, 0), new Vector2(1, 1));
            var run = go.AddComponent<OsisController>();
            Set(run, "speed", 5f);
            go.SetActive(true);
            Engine.Frame();

            Engine.Frames(10);
            // With speed 5, ten frames at 1/60 s each cover 0.83 units, so x must end past -29.17.
            Assert.True(go.transform.position.x > -30 + 10 * 5f / 60f);
            // The private _speed has risen above the set speed of 5 while the run is behind the
            // hero.
            Assert.True((float)Get(run, "_speed") > 5f);

            hero.PlayerWorldPosition.CurrentLevel = 2;
            // The run's shadow level follows the hero's level, from 1 to 2.
            Assert.Equal(2, go.GetComponent<ObjectWorldPosition>().ShadowLevel);

            run.Stop();
            Assert.False(boss.activeSelf);
            go.SetActive(false);
            hero.PlayerWorldPosition.CurrentLevel = 1;
            // Once the run is disabled, lowering the hero back to level 1 leaves its shadow level
            // at 2.
            Assert.Equal(2, go.GetComponent<ObjectWorldPosition>().ShadowLevel);
        }
    
        /// <summary>
        /// A tiny pad with its own box collider removed, a kinematic body and a trigger child named
        /// InteractiveArea, activated before it is returned.
        /// </summary>
        static SimonPressure Pad(SimonColor color, Vector2 at)
        {
            GameObject go = Placed("Pad " + color, at, new Vector2(0.1f, 0.1f));
            Object.Destroy(go.GetComponent<BoxCollider2D>());
            var body = go.AddComponent<Rigidbody2D>();
            body.bodyType = RigidbodyType2D.Kinematic;
            var area = new GameObject("InteractiveArea");
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            area.transform.SetParent(go.transform, false);
            go.AddComponent<Animator>();
            var pad = go.AddComponent<SimonPressure>();
            pad.color = color;
            go.SetActive(true);
            return pad;
        }

        /// <summary>
        /// Stands on the pad for 45 frames, then moves to (50, 50), away from every pad, so the
        /// next pad is entered fresh.
        /// </summary>
        void Step(CrossingSouls.Player.RealmPlayer hero, Vector2 on)
        {
            MoveHero(hero, on);
            Engine.Frames(45);
            MoveHero(hero, new Vector2(50, 50));
            Engine.Frames(5);
        }

        [Fact]
        public void Colour_memory_puzzle_lights_a_sequence_and_moves_the_boss_on_when_the_duat_hero_repeats_it()
        {
            GameState(GameManager.States.Playing);
            // The hero starts in the Duat realm at (50, 50), off all the pads.
            var hero = MakeHero(new Vector2(50, 50), Realms.Duat);
            var owner = new GameObject("Boss FSM").AddComponent<NodeCanvas.StateMachines.FSMOwner>();
            var simonGo = new GameObject("Simon");
            simonGo.transform.SetParent(owner.transform);
            var simon = simonGo.AddComponent<SimonController>();
            // A three-colour sequence with 0.1 s between colours.
            simon.sequences = new SimonSquence { steps = 3, timeBetweenColors = 0.1f };
            var pads = new System.Collections.Generic.Dictionary<SimonColor, Vector2>();
            for (int i = 0; i < 4; i++)
            {
                // One pad per colour value 0 to 3, at x = 0, 3, 6 and 9 on the same row.
                pads[(SimonColor)i] = new Vector2(3 * i, 0);
                Pad((SimonColor)i, pads[(SimonColor)i]);
            }
            var shown = new System.Collections.Generic.List<SimonColor>();
            // The event is static, so the handler is removed in finally to keep it from outliving
            // this test.
            SimonController.TurnOnPressure record = ct => shown.Add(ct.Key);
            SimonController.turnOnPressure += record;
            try
            {
                simon.debug = true;
                // Six seconds of frames for the three colours to be lit.
                Engine.Frames(60 * 6);
                Assert.Equal(3, shown.Count);
                Assert.NotEqual(shown[0], shown[1]);
                // Consecutive colours differ, though the first and third may match.
                Assert.NotEqual(shown[1], shown[2]);

                // Walks the pads in the order they were lit.
                foreach (SimonColor c in shown)
                    Step(hero, pads[c]);
                Engine.Frames(40);
                Assert.Contains(owner.graph.receivedEvents, e => e.name == "ChangePhase");
            }
            finally
            {
                SimonController.turnOnPressure -= record;
            }
        }
    }
}
