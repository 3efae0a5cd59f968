/*
 * Tests the race round. Scene wires a camera, the car (its Chris child holding the controller,
 * starting at y 8), an obstacle spawner with prefab end pieces, the manager with its stages, exit
 * scene and HUD, and the race HUD with its gas slider and time-travel image. Stage turns buttons
 * into a stage. Drive acts as the player, tapping the most recently announced button whenever the
 * car drops below y 7. The tests cover a won race, a lost race, the button prompts, and spawned
 * obstacles hitting the car. The static event handlers are removed in finally, so later tests do
 * not receive them.
 */
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls.Arcade;
using CrossingSouls.Arcade.Races;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Arcade.ArcadeKit;
using Buttons = CrossingSouls.Arcade.Races.ArcadeRacesStage.ArcadeRacesSubStage.Buttons;
using static Parts;
using static Tests.Start.StartTests;

namespace Tests.Arcade
{
    public class RacesTests : EngineTest
    {
        // The race scene: camera, the car (colliders + Chris), the spawner, the manager with its stages, the HUD.
        internal static ArcadeRacesManager Scene(out ChrisArcadeRacesController car, out ArcadeRaceHUD hud, params ArcadeRacesStage[] stages)
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>().orthographic = true;
            cam.AddComponent<ProCamera2DShake>();
            cam.AddComponent<ProCamera2D>();

            var carRoot = new GameObject("Car");
            Child(carRoot.transform, "Colliders");
            var chris = Child(carRoot.transform, "Chris");
            // Chris stays inactive while its audio and fire children are built and the controller
            // is added, so the controller is enabled with all of them present.
            chris.SetActive(false);
            chris.tag = "ArcadePlayer";
            chris.transform.position = new Vector3(0f, 8f, 0f);
            chris.AddComponent<Rigidbody2D>();
            chris.AddComponent<Animator>();
            Child(chris.transform, "SFX").AddComponent<AudioSource>();
            foreach (var f in new[] { "FireLeft", "FireRight" })
            {
                var fire = Child(chris.transform, f);
                fire.AddComponent<ParticleSystem>();
                fire.AddComponent<AudioSource>();
            }
            car = chris.AddComponent<ChrisArcadeRacesController>();
            chris.SetActive(true);

            var spawner = new GameObject("Spawner").AddComponent<ObstacleSpawnController>();
            // The three spawn anchors all share the spawner's own transform.
            spawner.canyonSpawn = spawner.canyonSpawntop = spawner.finalTracks = spawner.transform;
            spawner.finalCanyon = Engine.Prefab("FinalCanyon");
            spawner.trainTracks = Engine.Prefab("TrainTracks");
            spawner.finalTrainTracks = Engine.Prefab("FinalTrainTracks");

            var go = new GameObject("ArcadeManager");
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            Child(go.transform, "Buttons").AddComponent<AudioSource>();
            var m = go.AddComponent<ArcadeRacesManager>();
            Hud(m);
            m.stages = stages;
            Set(m, "obstacleSpawnController", spawner);
            // The win test expects this exit to show up in the load as lv08_future with the
            // FromRace destination.
            Set(m, "exitScene", new TeleportInfo { sceneName = "Levels/lv08_future", teleportDestination = "FromRace" });
            go.SetActive(true);

            var hudGo = new GameObject("RaceHUD");
            hudGo.SetActive(false);
            hudGo.AddComponent<Animator>();
            hud = hudGo.AddComponent<ArcadeRaceHUD>();
            hud.gasPedale = Child(hudGo.transform, "Gas").AddComponent<Slider>();
            hud.timeTraveler = Child(hudGo.transform, "TimeTravel").AddComponent<Image>();
            hudGo.SetActive(true);
            return m;
        }

        internal static ArcadeRacesStage Stage(float pps, params Buttons[] buttons)
        {
            var subs = new List<ArcadeRacesStage.ArcadeRacesSubStage>();
            foreach (var b in buttons) subs.Add(new ArcadeRacesStage.ArcadeRacesSubStage { button = b, duration = 1f });
            // Each button becomes a 1 s sub-stage, and totalDuration is the button count. For
            // example, Stage(2f, Option1, Option2) gives two sub-stages, totalDuration 2 and pps
            // 2.
            return new ArcadeRacesStage { pps = pps, totalDuration = buttons.Length, subStages = subs.ToArray() };
        }

        /// <summary>
        /// Option1 maps to S, Option2 to D and any other button to W. This is the same order as the
        /// S, D and W prompt hands in the prompt test.
        /// </summary>
        static KeyCode Key(Buttons b) { return b == Buttons.Option1 ? KeyCode.S : b == Buttons.Option2 ? KeyCode.D : KeyCode.W; }

        // Taps the sub-stage's button whenever the car sinks below 7, until the state leaves Driving or time is up.
        static void Drive(ChrisArcadeRacesController car, ArcadeManager m, float seconds, List<Buttons> shown)
        {
            // Runs seconds × 60 steps, for example 72 steps for 1.2 s. Each step is either a press
            // or one frame.
            for (int i = 0; i < seconds * 60; i++)
            {
                // shown gains an entry each time a sub-stage starts, so its last entry is the
                // button of the current sub-stage. Nothing is tapped until one has been announced.
                if (car.State == ChrisArcadeRacesController.States.Driving && shown.Count > 0 && car.transform.position.y < 7f)
                    Press(Key(shown[shown.Count - 1]));
                else
                    Engine.Frame();
            }
        }

        [Fact]
        public void A_race_boosts_into_each_stage_keeps_the_car_up_on_the_prompted_button_and_flies_off_to_a_win()
        {
            Managers();
            var shown = new List<Buttons>();
            ArcadeRacesManager.ArcadeRacesSubStageEvent onSub = s => shown.Add(s.button);
            // Static events stay subscribed across tests unless removed, which is why the finally
            // block below unsubscribes both handlers.
            ArcadeRacesManager.OnSubStageStarted += onSub;
            var pressed = new List<string>();
            ChrisArcadeRacesController.ChrisArcadeEvent onPress = b => pressed.Add(b.Name);
            ChrisArcadeRacesController.OnButtonPressed += onPress;
            try
            {
                var m = Scene(out var car, out var hud, Stage(2f, Buttons.Option1), Stage(2f, Buttons.Option2));
                var hudAnimator = hud.GetComponent<Animator>();
                Engine.Frame();
                Assert.Equal(ChrisArcadeRacesController.States.Idle, car.State);
                Press(KeyCode.Space);
                Assert.True(hudAnimator.GetBool("Show"));
                Assert.Equal("Ready?", CountDown(m).text);
                Seconds(2.1f);
                Assert.Equal("Drive!", CountDown(m).text);
                Seconds(1f);
                Assert.Equal(ArcadeManager.States.Playing, m.State);
                Assert.Equal(ChrisArcadeRacesController.States.Boost, car.State);
                // Entering a stage boosts the car: the speed multiplier rises to 1.5 and the car's
                // colliders stay off until it is back in Driving.
                Assert.Equal(1.5f, m.speedMultiplier);
                Assert.False(GameObject.Find("Car").transform.Find("Colliders").gameObject.activeSelf);

                Seconds(1.6f); // the boost climbs, then falls back to 10
                Assert.Equal(ChrisArcadeRacesController.States.Driving, car.State);
                Assert.True(GameObject.Find("Car").transform.Find("Colliders").gameObject.activeSelf);
                Assert.Equal(new[] { Buttons.Option1 }, shown);
                Drive(car, m, 1.2f, shown);
                Assert.Contains("Option1", pressed);
                // After the first 1 s stage, the time-travel image is filled about a fifth of the
                // way.
                Assert.InRange(hud.timeTraveler.fillAmount, 0.2f, 0.24f);
                Assert.Equal(ChrisArcadeRacesController.States.Boost, car.State); // second stage
                // No end pieces exist yet. They are expected only after the last stage.
                Assert.Null(GameObject.Find("FinalCanyon(Clone)"));
                Drive(car, m, 3f, shown);
                Assert.Equal(new[] { Buttons.Option1, Buttons.Option2 }, shown);
                Assert.Contains("Option2", pressed);
                // The gas slider follows the car's height through the HUD's own Clamp01.
                Assert.Equal(hud.Clamp01(car.transform.position.y), hud.gasPedale.value);

                Assert.NotNull(GameObject.Find("FinalCanyon(Clone)")); // after the second stage
                Assert.NotNull(GameObject.Find("TrainTracks(Clone)"));
                Assert.NotNull(GameObject.Find("FinalTrainTracks(Clone)"));
                Assert.Equal(ChrisArcadeRacesController.States.Flying, car.State);
                // Winning flies the car off with "Well done!". After 1.6 s the multiplier is down
                // to 0.25 and the round is Won, and 1.1 s later lv08_future loads.
                Assert.Equal("Well done!", GameOver(m).text);
                Seconds(1.6f);
                Assert.Equal(0.25f, m.speedMultiplier);
                Assert.Equal(ArcadeManager.States.Won, m.State);
                Seconds(1.1f);
                Assert.Equal("lv08_future|FromRace|Playing", LoadOrder());
            }
            finally
            {
                ArcadeRacesManager.OnSubStageStarted -= onSub;
                ChrisArcadeRacesController.OnButtonPressed -= onPress;
            }
        }
    
        [Fact]
        public void A_car_left_to_fall_below_the_road_dies_and_the_race_fades_to_game_over_and_reloads_in_arcade()
        {
            Managers();
            // Five Option3 sub-stages, but Drive is never called, so nothing keeps the car up.
            var m = Scene(out var car, out var hud, Stage(2f, Buttons.Option3, Buttons.Option3, Buttons.Option3, Buttons.Option3, Buttons.Option3));
            Engine.Frame();
            Press(KeyCode.Space);
            Seconds(3.1f);
            Seconds(4f); // boost, then no taps
            Assert.Equal(ChrisArcadeRacesController.States.Death, car.State);
            Assert.Equal(ArcadeManager.States.GameOver, m.State);
            // Death drops the speed multiplier to 0 and sets the race HUD's Hide flag.
            Assert.Equal(0f, m.speedMultiplier);
            Assert.True(hud.GetComponent<Animator>().GetBool("Hide"));
            Seconds(1.1f);
            Assert.True(GameOver(m).gameObject.activeSelf);
            Seconds(2.1f);
            // The same scene reloads in the Arcade state, and the manager has been destroyed.
            Assert.Equal(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "||Arcade", LoadOrder());
            Assert.False(m);
        }
    
        /// <summary>
        /// Builds one prompt with hand, button and sparks images on their own children, plus the
        /// Animator whose Push and DeviceType values the prompt test reads.
        /// </summary>
        static Hand Hand(Transform parent, string name)
        {
            var go = Child(parent, name);
            go.AddComponent<Animator>();
            var hand = go.AddComponent<Hand>();
            hand.hand = Child(go.transform, "Hand").AddComponent<Image>();
            hand.button = Child(go.transform, "Button").AddComponent<Image>();
            hand.sparks = Child(go.transform, "Sparks").AddComponent<Image>();
            return hand;
        }

        [Fact]
        public void The_button_prompts_light_the_sub_stages_button_push_on_its_press_dim_at_the_stage_end_and_show_the_keyboard_art()
        {
            Managers();
            var m = Scene(out var car, out var hud, Stage(2f, Buttons.Option2), Stage(2f, Buttons.Option3, Buttons.Option3));
            var prompts = new GameObject("Prompts");
            prompts.SetActive(false);
            var hands = new[] { Hand(prompts.transform, "S"), Hand(prompts.transform, "D"), Hand(prompts.transform, "W") };
            // HandController is looked up by name in the assembly that holds ArcadeRacesManager
            // and added through AddComponent(Type).
            var controller = (MonoBehaviour)prompts.AddComponent(typeof(ArcadeRacesManager).Assembly.GetType("CrossingSouls.Arcade.Races.HandController"));
            Set(controller, "hands", hands);
            prompts.SetActive(true);
            Engine.Frame();
            // Before play every hand is hidden, its button is half transparent, and DeviceType is
            // 1, the keyboard art the test name refers to.
            foreach (var h in hands)
            {
                Assert.False(h.hand.enabled);
                Assert.Equal(0.5f, h.button.color.a);
                Assert.Equal(1f, h.GetComponent<Animator>().GetFloat("DeviceType"));
            }

            Press(KeyCode.Space);
            // The 3.1 s countdown plus the 1.6 s boost bring the first sub-stage. Its Option2
            // lights the second hand, the D prompt, and no other.
            Seconds(3.1f + 1.6f);
            Assert.True(hands[1].hand.enabled);
            Assert.Equal(1f, hands[1].button.color.a);
            Assert.False(hands[0].hand.enabled);
            Press(KeyCode.D);
            Assert.True(hands[1].GetComponent<Animator>().GetBool("Push"));
            // 0.6 s after the press the one-button stage has ended, so the hand is hidden and the
            // button is dimmed again.
            Seconds(0.6f);
            Assert.False(hands[1].hand.enabled); // stage over
            Assert.Equal(0.5f, hands[1].button.color.a);
        }
    
        [Fact]
        public void The_spawner_puts_pooled_obstacles_on_their_lanes_and_a_touched_obstacle_plays_its_hit_shakes_and_tells_the_car()
        {
            Managers();
            var m = Scene(out var car, out var hud, Stage(2f, Buttons.Option1));
            var log = car.gameObject.AddComponent<MessageLog>();
            var area = Child(car.transform, "DamageArea");
            area.tag = "ArcadePlayer";
            area.layer = LayerMask.NameToLayer("DamageArea");
            area.AddComponent<BoxCollider2D>().isTrigger = true;

            // Each prefab carries a trigger "Hit" child. The rock's child deals 1 damage through
            // ObstacleDamage, and the oil's child uses TrackObstacle.
            var rock = Engine.Prefab("Rock", typeof(Animator));
            var hit = new GameObject("Hit");
            hit.transform.SetParent(rock.transform, false);
            hit.AddComponent<BoxCollider2D>().isTrigger = true;
            hit.AddComponent<Rigidbody2D>().gravityScale = 0f;
            Set(hit.AddComponent<ObstacleDamage>(), "damage", 1f);
            var oil = Engine.Prefab("OilTrack");
            var oilHit = new GameObject("Hit");
            oilHit.transform.SetParent(oil.transform, false);
            oilHit.AddComponent<BoxCollider2D>().isTrigger = true;
            oilHit.AddComponent<Rigidbody2D>().gravityScale = 0f;
            oilHit.AddComponent<TrackObstacle>();

            var spawner = Object.FindObjectOfType<ObstacleSpawnController>();
            spawner.middle = new GameObject("Middle").transform;
            spawner.middle.position = new Vector3(5f, 8f, 0f);
            spawner.leftCorner = new GameObject("LeftCorner").transform;
            spawner.leftCorner.position = new Vector3(5f, 20f, 0f);
            spawner.obstacles = new[] { rock };
            spawner.Middle();
            Engine.Frames(2);
            // The lookup accepts the obstacle whether or not it is named as a clone.
            var spawned = GameObject.Find("Rock(Clone)") ?? GameObject.Find("Rock");
            Assert.Equal(new Vector3(5f, 8f, 0f), spawned.transform.position);
            // Spawning alone sends the car nothing.
            Assert.Empty(log.Got);

            var camera = Camera.main.transform.position;
            // Moving the car onto the rock plays the rock's Hit, moves the camera, and sends the
            // car TakeDamage 1 followed by Deccel.
            car.transform.position = spawned.transform.position;
            Engine.Frames(2);
            Assert.True(spawned.GetComponent<Animator>().GetBool("Hit"));
            Assert.NotEqual(camera, Camera.main.transform.position);
            Assert.Equal(new[] { "TakeDamage 1", "Deccel" }, log.Got);

            spawner.obstacles = new[] { oil };
            spawner.LeftCorner();
            Engine.Frames(2);
            car.transform.position = new Vector3(5f, 20f, 0f);
            Engine.Frames(2);
            // The oil track at the left corner, (5, 20), adds Oil and Deccel2 but no damage.
            Assert.Equal(new[] { "TakeDamage 1", "Deccel", "Oil", "Deccel2" }, log.Got);
        }
    }
}
