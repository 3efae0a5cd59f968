/*
 * Drives the bike arcade round through its state machine and checks, at each step, the recorded
 * states, HUD text, pause bindings, scene loads and the unlocked achievement. BikeScene builds the
 * manager that every test here and the scrolling piece tests start from. Each test calls Managers
 * first and then moves time only through Engine.Frame and Seconds, so every asserted value follows
 * from the order of those steps.
 */
using CinemaDirector;
using CrossingSouls.Arcade;
using CrossingSouls.Arcade.Bikes;
using CrossingSouls.Core;
using Steamworks;
using UnityEngine;
using Xunit;
using static Tests.Arcade.ArcadeKit;
using static Tests.Start.StartTests;

namespace Tests.Arcade
{
    public class RoundFlowTests : EngineTest
    {
        /// <summary>
        /// gameOverSeconds becomes gameOverSecondsLength. When intro is null, StartingCutScene is
        /// left unset, and the first test expects the round to go straight from StartSequence to
        /// Tutorial.
        /// </summary>
        internal static ArcadeBikesManager BikeScene(float gameOverSeconds = 1f, Cutscene intro = null)
        {
            var go = new GameObject("ArcadeManager");
            // The object stays inactive until every field below is set, so the component's
            // start-up code sees the HUD, the intro, the exit scene, the game-over length and the
            // achievement.
            go.SetActive(false);
            var m = go.AddComponent<ArcadeBikesManager>();
            Hud(m);
            if (intro != null) Set(m, "StartingCutScene", intro.gameObject);
            Set(m, "exitScene", new TeleportInfo { sceneName = "Levels/lv09_bikes_exit", teleportDestination = "FromBikes" });
            m.gameOverSecondsLength = gameOverSeconds;
            m.achivement = AchivementEnum.ACHI_HIS_5;
            go.SetActive(true);
            return m;
        }

        [Fact]
        public void A_bike_round_goes_from_tutorial_through_the_countdown_to_play_and_a_win_that_leaves_for_the_exit_scene()
        {
            Managers();
            using (var log = new StateLog())
            {
                var m = BikeScene();
                Engine.Frame();
                // With no intro, the first frame records StartSequence and then Tutorial. Pause
                // has no bindings until play begins.
                Assert.Equal(new[] { ArcadeManager.States.StartSequence, ArcadeManager.States.Tutorial }, log.States);
                Assert.True(Tutorial(m).activeSelf);
                Assert.Empty(GameManager.InputDeviceController.ArcadeInputProfile.Pause.Bindings);

                // Interact closes the tutorial and opens the countdown panel in the Starting
                // state.
                Press(KeyCode.Space); // Interact
                Assert.False(Tutorial(m).activeSelf);
                Assert.Equal(ArcadeManager.States.Starting, m.State);
                Assert.True(CountDown(m).gameObject.activeSelf);
                Assert.Equal("Ready?", CountDown(m).text);
                // The countdown text moves on once a second: Ready?, Steady..., Run!. After the
                // third second the round is Playing, the panel is hidden and pause gets its
                // bindings.
                Seconds(1f);
                Assert.Equal("Steady...", CountDown(m).text);
                Seconds(1f);
                Assert.Equal("Run!", CountDown(m).text);
                Seconds(1f);
                Assert.Equal(ArcadeManager.States.Playing, m.State);
                Assert.False(CountDown(m).gameObject.activeSelf);
                Assert.NotEmpty(GameManager.InputDeviceController.ArcadeInputProfile.Pause.Bindings);

                // Setting FinalStretch shows "Well done!" at once. Two seconds later the round is
                // Won, and after one more second the panel is hidden and the exit scene has been
                // loaded.
                m.State = ArcadeManager.States.FinalStretch;
                Assert.Equal("Well done!", GameOver(m).text);
                Assert.True(GameOver(m).gameObject.activeSelf);
                Seconds(2f);
                Assert.Equal(ArcadeManager.States.Won, m.State);
                Seconds(1f);
                Assert.False(GameOver(m).gameObject.activeSelf);
                // The expected load string is the scene name without its "Levels/" folder, then
                // the teleport destination, then the mode, joined by bars.
                Assert.Equal("lv09_bikes_exit|FromBikes|Playing", LoadOrder());
                bool unlocked;
                SteamUserStats.GetAchievement("ACHI_HIS_5", out unlocked);
                Assert.True(unlocked);
            }
        }
    
        [Fact]
        public void A_lost_bike_round_winds_the_speed_down_then_reloads_the_scene_in_arcade_and_the_end_sequence_runs_the_same_ending()
        {
            Managers();
            var m = BikeScene(gameOverSeconds: 1f);
            Engine.Frame();
            // With a one-second game over, the speed multiplier is partway down at 0.5 s and at 0
            // by 1.1 s while the manager still exists. Two seconds later the active scene is
            // reloaded with an empty destination in Arcade mode, and the manager is gone.
            m.State = ArcadeManager.States.GameOver;
            Assert.True(GameOver(m).gameObject.activeSelf);
            Assert.Empty(GameManager.InputDeviceController.ArcadeInputProfile.Pause.Bindings);
            Seconds(0.5f);
            Assert.InRange(m.speedMultiplier, 0.01f, 0.99f);
            Seconds(0.6f);
            Assert.Equal(0f, m.speedMultiplier);
            Assert.True(m);
            Seconds(2f);
            Assert.Equal(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "||Arcade", LoadOrder());
            Assert.False(m);

            // A fresh engine and a 0.5 s wind-down: EndSequence shows the same game-over panel,
            // and the manager is destroyed within three seconds.
            Engine.Reset();
            Managers();
            var ending = BikeScene(gameOverSeconds: 0.5f);
            Engine.Frame();
            ending.State = ArcadeManager.States.EndSequence;
            Assert.True(GameOver(ending).gameObject.activeSelf);
            Seconds(3f);
            Assert.False(ending);
        }
    
        [Fact]
        public void With_an_intro_cutscene_the_round_waits_for_it_to_finish_before_the_tutorial_and_pause_stays_off()
        {
            Managers();
            var intro = new GameObject("Intro").AddComponent<Cutscene>();
            intro.Duration = 2f;
            using (var log = new StateLog())
            {
                var m = BikeScene(intro: intro);
                Engine.Frame();
                // A two-second intro keeps the round in StartSequence while the cutscene runs.
                // Space does not skip it, and the tutorial appears only after 2.1 s.
                Assert.Equal(new[] { ArcadeManager.States.StartSequence }, log.States);
                Assert.NotEqual(Cutscene.CutsceneState.Inactive, intro.State);
                Assert.Empty(GameManager.InputDeviceController.ArcadeInputProfile.Pause.Bindings);
                Press(KeyCode.Space);
                Assert.Equal(ArcadeManager.States.StartSequence, m.State); // no skipping the intro
                Seconds(2.1f);
                Assert.Equal(ArcadeManager.States.Tutorial, m.State);
                Assert.True(Tutorial(m).activeSelf);
            }
        }
    }
}
