/*
 * Drives the booted game with simulated Escape presses. The first press opens the pause menu,
 * switches the game to the in-game menu state and stops time, and the second press closes it and
 * brings back play at normal speed. Calling the menu's exit while paused returns to the main menu
 * scene with the menu closed.
 */
using CrossingSouls.GUI;
using Tests.Save;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Inventory
{
    /// <summary>The pause menu in the booted game.</summary>
    public class PauseTests : EngineTest
    {
        [Fact]
        public void Escape_pauses_with_the_chapter_shown_and_resumes_and_exit_goes_to_the_main_menu()
        {
            SaveKit.Boot();
            NewGameToPlaying();
            var pause = GUIController.PauseMenu;

            Press(KeyCode.Escape);
            Assert.True(pause.IsActive);
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);
            Assert.Equal("_Chapter 1 - _Chapter1", pause.chapterTitle.text);
            // Time scale is compared as below a small bound rather than equal to zero, so any
            // near-zero value counts as paused.
            Assert.True(Time.timeScale < 0.001f);

            Press(KeyCode.Escape);
            Assert.False(pause.IsActive);
            Assert.Equal(GameManager.States.Playing, GameManager.State);
            Assert.Equal(1f, Time.timeScale);

            // Paused again, so that Exit is called on an open menu.
            Press(KeyCode.Escape);
            pause.Exit();
            MainMenu();
            Assert.Equal(Boot.MainMenuScene, SceneManager.GetActiveScene().name);
            Assert.False(pause.IsActive);
        }
    }
}
