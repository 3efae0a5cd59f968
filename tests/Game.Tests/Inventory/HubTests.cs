/*
 * Boots the game and checks that the HUD and GUI controllers each exist once, parented under
 * "Singletons". It also checks that the same instances survive a return to the main menu and that
 * their gameplay parts show only in the Playing state.
 */
using CrossingSouls.GUI;
using CrossingSouls.HUD;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Inventory
{
    /// <summary>The GUI and HUD roots in the booted game.</summary>
    public class HubTests : EngineTest
    {
        /// <summary>
        /// Reads the enemy bar, the party HUD and the d-pad panel and asserts that all three agree,
        /// so one bool stands for them all.
        /// </summary>
        static bool GameplayHudShown()
        {
            bool enemy = HUDController.EnemyHealth.gameObject.activeSelf, party = HUDController.PlayersHUD.gameObject.activeSelf;
            bool dpad = GUIController.Dpad.transform.Find("Panel").gameObject.activeSelf;
            Assert.True(enemy == party && party == dpad);
            return enemy;
        }

        [Fact]
        public void The_gui_and_hud_come_once_from_their_prefabs_under_Singletons_and_show_the_gameplay_parts_only_in_play()
        {
            WindowTests.Booted();
            var hud = HUDController.Instance;
            var gui = GUIController.Instance;
            Assert.Single(Object.FindObjectsOfType<HUDController>());
            Assert.Single(Object.FindObjectsOfType<GUIController>());
            Assert.Equal("Singletons", hud.transform.parent.name);
            Assert.Equal("Singletons", gui.transform.parent.name);
            Assert.True(GameplayHudShown());

            // A cutscene state hides the gameplay parts, and going back to Playing shows them
            // again.
            GameManager.ChangeState(GameManager.States.InGameCutscene);
            Assert.False(GameplayHudShown());
            GameManager.ChangeState(GameManager.States.Playing);
            Assert.True(GameplayHudShown());

            // Escape opens the pause menu and Exit leaves for the main menu, where the same
            // instances remain but the gameplay parts are hidden.
            Press(KeyCode.Escape);
            GUIController.PauseMenu.Exit();
            MainMenu();
            Assert.Same(hud, HUDController.Instance);
            Assert.Same(gui, GUIController.Instance);
            Assert.False(GameplayHudShown());
        }
    }
}
