using CrossingSouls.Arcade;
using CrossingSouls.Arcade.Beats;
using CrossingSouls.GUI;
using CrossingSouls.HUD;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.Arcade.ArcadeKit;

namespace Tests.Arcade
{
    public class BeatsTests : EngineTest
    {
        [Fact]
        public void The_brawler_puts_the_game_in_arcade_leaves_the_tutorial_on_interact_counts_down_to_fight_and_hands_play_back()
        {
            var gm = Managers(arcade: false);
            Set(gm, "_GameConfigured", true); // the brawler is reached in the middle of the game
            // The game's HUD and GUI, which the arcade state hides and the playing state shows again.
            var hud = new GameObject("HUD").AddComponent<HUDController>();
            var enemyHealth = Child(hud.transform, "EnemyHealth").AddComponent<EnemyHealth>();
            var players = Child(hud.transform, "Players").AddComponent<PlayersHUD>();
            Set(hud, "_enemyHealth", enemyHealth);
            Set(hud, "_playerHUD", players);
            var gui = new GameObject("GUI").AddComponent<GUIController>();
            var dpadGo = Child(gui.transform, "Dpad");
            dpadGo.SetActive(false);
            var panel = Child(dpadGo.transform, "Panel");
            Set(gui, "_dpad", dpadGo.AddComponent<DpadManager>());
            dpadGo.SetActive(true);
            new GameObject("PlayerManager").AddComponent<PlayerManager>();

            var go = new GameObject("ArcadeManager");
            go.SetActive(false);
            var m = go.AddComponent<BeatsArcadeManager>();
            Hud(m);
            go.SetActive(true);
            Assert.Equal(GameManager.States.Arcade, GameManager.State);
            Assert.False(enemyHealth.gameObject.activeSelf);
            Assert.False(panel.activeSelf);

            Engine.Frame();
            Assert.Equal(ArcadeManager.States.Tutorial, m.State);
            Assert.True(Tutorial(m).activeSelf);
            Press(KeyCode.Space);
            Assert.False(Tutorial(m).activeSelf);
            Assert.Equal("Ready?", CountDown(m).text);
            Seconds(2.1f);
            Assert.Equal("Fight!", CountDown(m).text);
            Seconds(1f);
            Assert.Equal(ArcadeManager.States.Playing, m.State);
            Assert.Equal(GameManager.States.Playing, GameManager.State);
            Assert.True(enemyHealth.gameObject.activeSelf);
        }
    }
}
