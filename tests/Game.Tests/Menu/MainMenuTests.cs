/*
 * Drives the main menu with key presses through StartTests.Press and reads the result from
 * EventSystem selection, panel activity and the clip on the menu's AudioSource. Menus come either
 * from a plain boot or from SaveKit.SavedAtMainMenu with a slot index, which leaves a save in
 * place so Continue and Load Game are enabled. The tests then follow a path into New Game or
 * Continue and check the scene and camera that result.
 */
using CrossingSouls;
using CrossingSouls.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Menu
{
    /// <summary>The main menu: its panel stack and sounds, New Game, Continue and the buttons the saves enable.</summary>
    public class MainMenuTests : EngineTest
    {
        /// <summary>
        /// Throws if nothing is selected, so each call also checks that the menu keeps a selection.
        /// </summary>
        static string Selected() { return EventSystem.current.currentSelectedGameObject.name; }
        /// <summary>
        /// Returns the clip currently assigned to the menu's AudioSource, which is the last menu
        /// sound played.
        /// </summary>
        static string Playing(MainMenuController m) { return m.GetComponent<AudioSource>().clip.name; }

        [Fact]
        public void ArrowsReachEachButtonAndLoadGameOpensItsPanelOfThreeSlotsWithTheirSoundsAndSelection()
        {
            var menu = Tests.Save.SaveKit.SavedAtMainMenu(1);
            var panels = menu.panels.transform;
            Assert.Equal("1.0", menu.version.text);
            Assert.True(GameManager.IncontrolInputModule.focusOnMouseHover);
            // With a save present, Continue is the first selection.
            Assert.Equal("Continue", Selected());
            Press(KeyCode.DownArrow);
            Assert.Equal("New Game", Selected());
            Assert.Equal("Menu selected", Playing(menu));
            Press(KeyCode.DownArrow);
            Press(KeyCode.DownArrow);
            // From New Game, two Downs reach Exit and one Up from Exit reaches Load Game. So the
            // buttons run Continue, New Game, Load Game, Exit.
            Assert.Equal("Exit", Selected());
            Press(KeyCode.UpArrow);
            Assert.Equal("Load Game", Selected());

            Press(KeyCode.Return);
            Assert.False(panels.Find("Menu").gameObject.activeSelf);
            // The load panel always shows three slot entries, whichever slots hold saves.
            Assert.Equal(3, panels.Find("Load Game Panel").GetComponentsInChildren<SlotMenu>().Length);
            Assert.Equal("Slot 1", Selected()); // the saved one
            Assert.Equal("Menu submit", Playing(menu));

            Press(KeyCode.Escape); // Cancel goes back
            Assert.True(panels.Find("Menu").gameObject.activeSelf);
            Assert.False(panels.Find("Load Game Panel").gameObject.activeSelf);
            Assert.Equal("Continue", Selected());
            Assert.Equal("Menu back", Playing(menu));
            Press(KeyCode.Escape); // the first panel stays
            Assert.True(panels.Find("Menu").gameObject.activeSelf);
        }

        [Fact]
        public void NewGameLoadsTheStartSceneThroughCharliesLineAndTheCameraFollowsTheHero()
        {
            BootToMainMenu();
            // Return submits the button selected at boot, which starts New Game here.
            Press(KeyCode.Return);
            Assert.True(RunUntil(() => PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive, 10f));
            Assert.Equal("LoadingScreen/01", PixelCrushers.DialogueSystem.DialogueManager.LastConversationStarted);
            // Frames run while the loading conversation is shown, before Space advances it.
            Engine.Frames(120);
            Press(KeyCode.Space);
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing));
            Assert.Equal(Boot.FirstLevel, SceneManager.GetActiveScene().name);
            var sprite = CrossingSouls.Player.PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.SpriteTransform;
            // The camera must list the active hero's sprite transform, not the hero root, among
            // its targets.
            Assert.Contains(GameManager.CSCamera.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>().CameraTargets,
                            t => t.TargetTransform == sprite);
        }

        [Fact]
        public void ASaveEnablesContinueWhichLoadsIt()
        {
            var menu = Tests.Save.SaveKit.SavedAtMainMenu(0);
            Assert.True(menu.panels.transform.Find("Menu/Continue").GetComponent<Button>().interactable);
            Assert.True(menu.panels.transform.Find("Menu/Load Game").GetComponent<Button>().interactable);
            Assert.Equal("Continue", Selected());

            Press(KeyCode.Return); // the save's scene loads (the host's one-tab inventory stops its restore there)
            // The flag is set as soon as Continue is submitted, before the scene has finished
            // loading.
            Assert.True(GameManager.SerializedManager.IsGameLoadedFromSave);
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == Boot.FirstLevel));
        }
    }
}
