/*
 * Drives the two brawler managers through the engine and checks what they do to the game, the host
 * HUD and GUI, and the party. The first test follows one manager from activation through the
 * tutorial and the countdown until play is handed back. The second checks that the party's
 * animation component is swapped for the arcade one during the intro, and swapped back once a
 * scene without an arcade loads. Each manager is added to an inactive object and activated only
 * after Hud has wired its HUD.
 */
using System.Collections.Generic;
using CinemaDirector;
using CrossingSouls.Arcade;
using CrossingSouls.Arcade.Beats;
using CrossingSouls.GUI;
using CrossingSouls.HUD;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Arcade.ArcadeKit;
using static Parts;
using static Tests.Start.StartTests;

namespace Tests.Arcade
{
    public class BeatsTests : EngineTest
    {
        [Fact]
        public void The_brawler_puts_the_game_in_arcade_leaves_the_tutorial_on_interact_counts_down_to_fight_and_hands_play_back()
        {
            var gm = Managers(arcade: false);
            Set(gm, "_GameConfigured", true); // the brawler is reached in the middle of the game
            // The host's HUD and GUI, which the arcade state hides and the playing state shows again.
            Boot.Prepare();
            var enemyHealth = HUDController.EnemyHealth;
            var panel = GUIController.Dpad.transform.Find("Panel").gameObject;
            Save.SaveKit.Hero(Vector2.zero);

            var go = new GameObject("ArcadeManager");
            // Kept inactive until Hud(m) has set the HUD references, because Unity runs a
            // component's Awake and OnEnable only when its object becomes active.
            go.SetActive(false);
            var m = go.AddComponent<BeatsArcadeManager>();
            Hud(m);
            go.SetActive(true);
            // Activation alone switches the game to the arcade state and hides the enemy health
            // bar and the d-pad panel, before any frame runs.
            Assert.Equal(GameManager.States.Arcade, GameManager.State);
            Assert.False(enemyHealth.gameObject.activeSelf);
            Assert.False(panel.activeSelf);

            Engine.Frame();
            Assert.Equal(ArcadeManager.States.Tutorial, m.State);
            Assert.True(Tutorial(m).activeSelf);
            Press(KeyCode.Space);
            Assert.False(Tutorial(m).activeSelf);
            // The countdown starts on the tutorial press itself. The 2.1 s and 1 s waits put each
            // check just past a switch, so the round is Playing 3.1 s after the press.
            Assert.Equal("Ready?", CountDown(m).text);
            Seconds(2.1f);
            Assert.Equal("Fight!", CountDown(m).text);
            Seconds(1f);
            Assert.Equal(ArcadeManager.States.Playing, m.State);
            Assert.Equal(GameManager.States.Playing, GameManager.State);
            Assert.True(enemyHealth.gameObject.activeSelf);
        }
    
        [Fact]
        public void The_brawler_turns_the_party_into_arcade_fighters_during_its_intro_and_back_when_a_non_arcade_scene_loads()
        {
            Managers(arcade: false);
            var chrisGo = Save.SaveKit.Hero(Vector2.zero).ActiveCharacter.gameObject;   // the host's party

            var intro = new GameObject("Intro").AddComponent<Cutscene>();
            intro.Duration = 1f;
            var go = new GameObject("ArcadeBeats");
            go.SetActive(false);
            var m = go.AddComponent<ArcadeBeatsManager>();
            Hud(m);
            // Keeps the UI root alive through the LoadScene call further down.
            Object.DontDestroyOnLoad(GameObject.Find("UI"));
            Set(m, "StartingCutScene", intro.gameObject);
            go.SetActive(true);
            Engine.Frame();
            // Assert.Single fails if both components are still there, so this checks that the
            // arcade one replaced the plain one rather than being added beside it.
            Assert.IsType<ArcadeBeatsChrisAnimation>(Assert.Single(chrisGo.GetComponents<ChrisAnimation>())); // the plain one destroyed
            Assert.Equal(ArcadeManager.States.Tutorial, m.State);

            // Registers a builder so that loading "lv05_town" gives a scene holding only a tagged
            // main camera and no arcade.
            Engine.SceneBuilders["lv05_town"] = () => new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            UnityEngine.SceneManagement.SceneManager.LoadScene("lv05_town");
            // Two frames let the load finish and the swap back happen. Assert.False(m) relies on
            // Unity's bool conversion being false for a destroyed component.
            Engine.Frames(2);
            Assert.IsType<ChrisAnimation>(Assert.Single(chrisGo.GetComponents<ChrisAnimation>()));
            Assert.False(m);
        }
    }
}
