/*
 * Runs two menu checks on a saved and configured game. The game-over menu plays its submit clip
 * through its sfx source only after Return on the selected button, not on selection alone. The
 * item popup switches to IngameMenu and, when hidden, restores the state it was shown from,
 * Playing or InGameCutscene.
 */
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using Tests.Save;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Inventory
{
    public class MenuTests : EngineTest
    {
        /// <summary>
        /// A mono clip at 44100 samples per second with seconds × 44100 samples, so the 1 s submit
        /// clip still plays 30 frames (0.5 s) after the press.
        /// </summary>
        static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false); }

        [Fact]
        public void The_game_over_menu_plays_its_submit_sound_on_submit()
        {
            SaveKit.Game(Vector2.zero);
            SaveKit.Configured();
            var menu = GUIController.GameOverMenu;
            menu.onSelected = Clip("selected", 0.05f);
            menu.onSubmit = Clip("submit", 1f);
            GameManager.ChangeState(GameManager.States.GameOver);
            menu.panel.SetActive(true); // as Show leaves it
            menu.gameOverMenu.SetActive(true);
            var cont = menu.gameOverMenu.transform.GetChild(0).gameObject;
            EventSystem.current.SetSelectedGameObject(cont);
            // Ten frames with the button selected leave the sfx source silent.
            Engine.Frames(10);
            Assert.False(menu.sfxAudioSource.isPlaying);

            // Return is held for exactly one frame and then released, a single submit.
            Engine.SetKey(KeyCode.Return, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.Return, false);
            Engine.Frames(30);
            Assert.True(menu.sfxAudioSource.isPlaying);
        }

        [Fact]
        public void An_item_popup_puts_the_game_back_in_the_state_it_found()
        {
            SaveKit.Game(Vector2.zero);
            SaveKit.Configured();
            var popup = GUIController.PopupNotification;
            var item = ScriptableObject.CreateInstance<Item>();
            item.nameCode = "_Bat";
            GameManager.ChangeState(GameManager.States.Playing);

            popup.Show(item);
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);
            Assert.Equal("_Bat", popup.name.text);
            popup.Hide(false);
            Assert.Equal(GameManager.States.Playing, GameManager.State);

            // Shown from a cutscene through ShowInCutScene, hiding returns to InGameCutscene
            // rather than Playing.
            GameManager.ChangeState(GameManager.States.InGameCutscene);
            popup.ShowInCutScene(item);
            popup.Hide(false);
            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
        }
    }
}
