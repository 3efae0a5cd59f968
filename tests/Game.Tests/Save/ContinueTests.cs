/*
 * Plays the booted game to a save and back through Continue. The first test walks the hero, saves
 * slot 0 through Lua, then changes the Lua variable and the position after the save, quits to the
 * main menu and continues. It then checks that the position, the variable, the active hero and the
 * load-from-save flag come back as they were saved. The second test saves, restores the slot's Lua
 * environment directly and checks the log lines written during the restore.
 */
using System;
using CrossingSouls;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Save
{
    /// <summary>Save at a checkpoint, quit to the main menu, Continue: the booted game, as the host runs it.</summary>
    public class ContinueTests : EngineTest
    {
        /// <summary>
        /// Holds the key for the given frames, releases it, and then runs 10 more frames before the
        /// caller reads anything.
        /// </summary>
        static void Walk(KeyCode key, int frames)
        {
            Engine.SetKey(key, true);
            Engine.Frames(frames);
            Engine.SetKey(key, false);
            Engine.Frames(10);
        }

        [Fact]
        public void Continue_brings_back_the_saved_scene_position_and_lua_state()
        {
            SaveKit.Boot();
            NewGameToPlaying();

            Walk(KeyCode.D, 30);
            Vector2 saved = HeroAt();
            Lua.Run("Variable[\"Checkpoint\"] = \"lake\"");
            // The checkpoint variable is set before saving, so the restored value "lake" can be
            // told apart from the "later" set after the save.
            Lua.Run("SaveSlotLua(0)");
            Assert.True(GameManager.SerializedManager.ExistAnySavedGame());
            // Saving is expected to post one entry to the HUD's event notification panel.
            Assert.Equal(1, CrossingSouls.HUD.HUDController.EventNotification.panel.childCount);
            Lua.Run("Variable[\"Checkpoint\"] = \"later\"");
            Walk(KeyCode.W, 30);
            Assert.True(Vector2.Distance(saved, HeroAt()) > 1f);

            GameManager.SceneController.LoadLevel(Boot.MainMenuScene, false, GameManager.States.MainMenu);
            MainMenu();
            // With a save present, Continue is the button selected when the menu opens, so Return
            // picks it.
            Assert.Equal("Continue", EventSystem.current.currentSelectedGameObject.name);
            Press(KeyCode.Return);
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing && SceneManager.GetActiveScene().name == Boot.FirstLevel));
            Engine.Frames(60);

            // The hero must come back within 0.05 units of the saved position, not where the walk
            // after the save left it.
            Assert.True(Vector2.Distance(saved, HeroAt()) < 0.05f, "hero at " + HeroAt() + ", saved at " + saved);
            Assert.Equal("lake", DialogueLua.GetVariable("Checkpoint").asString);
            Assert.Equal(CharacterNames.Chris, PlayerManager.Instance.ActiveCharacter.CharacterName);
            Assert.True(GameManager.SerializedManager.IsGameLoadedFromSave);
        }

        [Fact]
        public void A_saved_slot_reloads_the_dialogue_database_by_its_resources_path()
        {
            SaveKit.Boot();
            NewGameToPlaying();
            Lua.Run("SaveSlotLua(0)");
            // The log collection is taken before the restore, so the entries the restore writes
            // can be checked in it.
            var logs = Dialogue.DialogueKit.Logs();
            Assert.True(GameManager.SerializedManager.ExistSlot(0, out CrossingSouls.SaveSystem.Slot slot));
            slot.RestoreLuaEnviroment();
            Assert.Contains("Log: SerializedManager.RestoreLuaEnviroment: Restoring db: " + DialogueManager.Instance.initialDatabase.name, logs);
            Assert.DoesNotContain(logs, l => l.StartsWith("Error"));
        }
    }
}
