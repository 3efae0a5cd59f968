using System;
using CrossingSouls;
using CrossingSouls.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Tests.Start.StartTests;
using static Parts;

namespace Tests.Menu
{
    /// <summary>The main menu: its panel stack and sounds, New Game, Continue and the buttons the saves enable.</summary>
    public class MainMenuTests : EngineTest
    {
        static AudioClip Clip(string name) { return AudioClip.Create(name, 441, 1, 44100, false); }

        static Button MenuButton(GameObject panel, string name, UnityEngine.Events.UnityAction onClick)
        {
            var b = Child(panel, name, typeof(Image), typeof(Button), typeof(EventTrigger)).GetComponent<Button>();
            if (onClick != null) b.onClick.AddPersistentListener(onClick);
            b.transform.localPosition = new Vector3(0f, -40f * (panel.transform.childCount - 1), 0f); // one under the other
            return b;
        }

        // The host's main menu with its sounds and an Options panel (Back button) that a button of the first panel opens.
        static void BuildMainMenu()
        {
            var cam = new GameObject("Main Camera", typeof(Camera), typeof(Com.LuisPedroFonseca.ProCamera2D.ProCamera2D));
            cam.tag = "MainCamera";
            var canvas = new GameObject("Canvas", typeof(Canvas));
            var go = Child(canvas, "MainMenu");
            go.SetActive(false);
            var menu = go.AddComponent<MainMenuController>();
            go.AddComponent<AudioSource>();
            menu.onSubmit = Clip("submit");
            menu.onSelected = Clip("selected");
            menu.onBack = Clip("back");
            menu.onStartGame = Clip("start");
            menu.startScene = Boot.FirstLevel;
            menu.backgroundPanel = Child(canvas, "Background", typeof(Image));
            menu.legend = Child(canvas, "Legend");
            menu.version = Child(canvas, "Version", typeof(Text)).GetComponent<Text>();
            menu.panels = Child(canvas, "Panels");
            var first = Child(menu.panels, "Menu");
            menu.firstPanel = first;
            var options = Child(menu.panels, "Options");
            options.SetActive(false);
            MenuButton(options, "Back", menu.GoBack);
            MenuButton(first, "Continue", menu.Continue);
            MenuButton(first, "New Game", menu.StartNewGame);
            MenuButton(first, "Load Game", null);
            MenuButton(first, "Options", () => menu.OpenPanel(options));
            go.SetActive(true);
        }

        static MainMenuController Boot2Menu()
        {
            return BootToMainMenu(() => Engine.SceneBuilders[Boot.MainMenuScene] = BuildMainMenu);
        }

        static string Selected() { return EventSystem.current.currentSelectedGameObject.name; }
        static string Playing(MainMenuController m) { return m.GetComponent<AudioSource>().clip.name; }

        [Fact]
        public void PanelsOpenAndCloseWithTheirSoundsAndSelection()
        {
            var menu = Boot2Menu();
            var panels = menu.panels.transform;
            Assert.Equal("1.0", menu.version.text);
            Assert.True(GameManager.IncontrolInputModule.focusOnMouseHover);
            // No save: Continue and Load Game are off, New Game is selected.
            Assert.False(panels.Find("Menu/Continue").GetComponent<Button>().interactable);
            Assert.False(panels.Find("Menu/Load Game").GetComponent<Button>().interactable);
            Assert.Equal("New Game", Selected());

            Press(KeyCode.DownArrow); // skips Load Game
            Assert.Equal("Options", Selected());
            Assert.Equal("selected", Playing(menu));
            Press(KeyCode.Return);
            Assert.False(panels.Find("Menu").gameObject.activeSelf);
            Assert.True(panels.Find("Options").gameObject.activeSelf);
            Assert.Equal("Back", Selected());
            Assert.Equal("submit", Playing(menu));

            Press(KeyCode.Escape); // Cancel goes back
            Assert.True(panels.Find("Menu").gameObject.activeSelf);
            Assert.False(panels.Find("Options").gameObject.activeSelf);
            Assert.Equal("New Game", Selected());
            Assert.Equal("back", Playing(menu));
            Press(KeyCode.Escape); // the first panel stays
            Assert.True(panels.Find("Menu").gameObject.activeSelf);
        }

        [Fact]
        public void NewGameLoadsTheStartSceneThroughCharliesLineAndTheCameraFollowsTheHero()
        {
            var menu = Boot2Menu();
            Press(KeyCode.Return);
            Assert.True(RunUntil(() => PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive, 10f));
            Assert.Equal("LoadingScreen/01", PixelCrushers.DialogueSystem.DialogueManager.LastConversationStarted);
            Engine.Frames(120);
            Press(KeyCode.Space);
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing));
            Assert.Equal(Boot.FirstLevel, SceneManager.GetActiveScene().name);
            var sprite = CrossingSouls.Player.PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.SpriteTransform;
            Assert.Contains(GameManager.CSCamera.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>().CameraTargets,
                            t => t.TargetTransform == sprite);
        }

        [Fact]
        public void ASaveEnablesContinueWhichLoadsIt()
        {
            Boot2Menu();
            var level = Engine.SceneBuilders[Boot.FirstLevel];
            Engine.SceneBuilders[Boot.FirstLevel] = () => { level(); new GameObject("SceneInfo").AddComponent<SceneInfo>().chapterNum = 1; };
            NewGameToPlaying();
            PixelCrushers.DialogueSystem.Lua.Run("SaveSlotLua(0)");
            Engine.Frames(300); // the level's load ends
            GameManager.SceneController.LoadLevel(Boot.MainMenuScene, false, GameManager.States.MainMenu, 0, 0);
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == Boot.MainMenuScene && GameManager.State == GameManager.States.MainMenu));
            var menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
            Assert.True(RunUntil(() => menu.allowInteraction, 5f));
            Assert.True(menu.panels.transform.Find("Menu/Continue").GetComponent<Button>().interactable);
            Assert.True(menu.panels.transform.Find("Menu/Load Game").GetComponent<Button>().interactable);
            Assert.Equal("Continue", Selected());

            Press(KeyCode.Return); // the save's scene loads (the host's one-tab inventory stops its restore there)
            Assert.True(GameManager.SerializedManager.IsGameLoadedFromSave);
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == Boot.FirstLevel));
        }
    }
}
