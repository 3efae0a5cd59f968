using System;
using CrossingSouls;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Save
{
    /// <summary>Save at a checkpoint, quit to the main menu, Continue: the booted game, as the host runs it.</summary>
    public class ContinueTests : EngineTest
    {
        static bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            for (int i = 0; i < seconds * 60 && !condition(); i++) Engine.Frame();
            return condition();
        }

        static void Press(KeyCode key)
        {
            Engine.SetKey(key, true);
            Engine.Frame();
            Engine.SetKey(key, false);
        }

        static Vector2 HeroAt() { return PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowTransform.position; }

        static void Walk(KeyCode key, int frames)
        {
            Engine.SetKey(key, true);
            Engine.Frames(frames);
            Engine.SetKey(key, false);
            Engine.Frames(10);
        }

        static MainMenuController Menu()
        {
            Assert.True(RunUntil(() => GameManager.IsAwake && GameManager.State == GameManager.States.MainMenu));
            var menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
            Assert.True(RunUntil(() => menu.allowInteraction, 5f));
            return menu;
        }

        [Fact]
        public void Continue_brings_back_the_saved_scene_position_and_lua_state()
        {
            Boot.Prepare();
            // The level's scene asset holds its SceneInfo; the dialogue database is a Resources asset too.
            var level = Engine.SceneBuilders[Boot.FirstLevel];
            Engine.SceneBuilders[Boot.FirstLevel] = () => { level(); new GameObject("SceneInfo").AddComponent<SceneInfo>().chapterNum = 1; };
            // The GUI prefab's inventory has its four tabs, the HUD prefab's event toasts their prefab.
            SaveKit.AddTabs(((GameObject)Engine.Assets["UI/GUI"]).GetComponentInChildren<CrossingSouls.GUI.Inventory.InventoryController>(true));
            SaveKit.Toasts(((GameObject)Engine.Assets["UI/HUD"]).GetComponentInChildren<CrossingSouls.HUD.Notifications.EventNotification>(true));
            Boot.Start();
            Menu();
            Engine.Assets["DialogueDatabases/Crossing Souls"] = DialogueManager.Instance.initialDatabase;
            Press(KeyCode.Return); // New Game
            Assert.True(RunUntil(() => DialogueManager.IsConversationActive, 10f));
            Engine.Frames(120);
            Press(KeyCode.Space);
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing));

            Walk(KeyCode.D, 30);
            Vector2 saved = HeroAt();
            Lua.Run("Variable[\"Checkpoint\"] = \"lake\"");
            Lua.Run("SaveSlotLua(0)");
            Assert.True(GameManager.SerializedManager.ExistAnySavedGame());
            Assert.Equal(1, CrossingSouls.HUD.HUDController.EventNotification.panel.childCount);
            Lua.Run("Variable[\"Checkpoint\"] = \"later\"");
            Walk(KeyCode.W, 30);
            Assert.True(Vector2.Distance(saved, HeroAt()) > 1f);

            GameManager.SceneController.LoadLevel(Boot.MainMenuScene, false, GameManager.States.MainMenu);
            Menu();
            Assert.Equal("Continue", EventSystem.current.currentSelectedGameObject.name);
            Press(KeyCode.Return);
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing && SceneManager.GetActiveScene().name == Boot.FirstLevel));
            Engine.Frames(60);

            Assert.True(Vector2.Distance(saved, HeroAt()) < 0.05f, "hero at " + HeroAt() + ", saved at " + saved);
            Assert.Equal("lake", DialogueLua.GetVariable("Checkpoint").asString);
            Assert.Equal(CharacterNames.Chris, PlayerManager.Instance.ActiveCharacter.CharacterName);
            Assert.True(GameManager.SerializedManager.IsGameLoadedFromSave);
        }
    }
}
