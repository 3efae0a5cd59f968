/*
 * Checks the save slots. A slot saved through the Lua function goes to a per-Steam-user file that
 * a freshly built SerializedManager reads back. An autosave checkpoint keeps its slot in memory
 * only. Deleting slots and calling Reset clear them. Each test starts with SaveKit.Game at a given
 * hero position, which a restored checkpoint then reports.
 */
using System.IO;
using CrossingSouls.HUD;
using CrossingSouls.SaveSystem;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

namespace Tests.Save
{
    public class SlotTests : EngineTest
    {
        [Fact]
        public void The_checkpoint_conversation_saves_a_slot_that_a_restarted_game_finds()
        {
            SaveKit.Game(new Vector2(3, 4));
            Lua.Run("Variable[\"MetKevin\"] = true; Variable[\"Coins\"] = 12; Item[\"LT_01_TheGang\"].State = \"active\"");

            Lua.Run("SaveSlotLua(1)");

            string file = GameManager.SerializedManager.SaveURI;
            Assert.True(File.Exists(file));
            // The file sits under DataPath in a folder named after the Steam user id.
            Assert.Equal(Path.Combine(DataPath, Steamworks.SteamUser.GetSteamID().ToString(), "GameSave.sav"), file);
            // The save shows one event notification on the HUD panel.
            Assert.Equal(1, HUDController.EventNotification.panel.childCount);

            // A second manager, as a restarted game would build it; it knows only what the file
            // holds.
            var restarted = new SerializedManager(3);
            Slot slot;
            Assert.True(restarted.ExistAnySavedGame());
            Assert.True(restarted.ExistSlot(1, out slot));
            Assert.False(restarted.ExistSlot(0, out _));
            Assert.Equal(1, restarted.LastSlotUsed);
            CheckPointInfo info = slot.RestoreCheckPoint();
            Assert.Equal("_Chapter1", info.chapterTitle);
            Assert.Equal("Street", info.sceneName);
            Assert.Equal(new Vector3(3, 4, 0), info.playerPosition);
            // The stored screenshot is 240 by 135 pixels.
            Assert.Equal(240, info.screenshot.texture.width);
            Assert.Equal(135, info.screenshot.texture.height);
        }

        [Fact]
        public void Walking_into_an_autosave_point_keeps_a_slot_in_memory_once()
        {
            SaveKit.Game(new Vector2(0, 0));
            SaveKit.State(GameManager.States.Playing);
            CrossingSouls.Player.PlayerManager.SetActive(true);              // as Playing's Enter left it
            var go = new GameObject("AutoCheckPoint");
            go.SetActive(false);
            var cp = go.AddComponent<CrossingSouls.AutoCheckPoint>();
            SaveKit.Set(cp, "_uniqueID", "auto-1");
            // Placed 5 units from the hero at the origin, so one frame passes without an autosave.
            go.transform.position = new Vector3(5, 0, 0);
            go.SetActive(true);
            Engine.Frame();
            Assert.False(GameManager.SerializedManager.ExistAutoSave());

            // Moved onto the hero; two frames are enough for the checkpoint to save.
            go.transform.position = Vector3.zero;
            Engine.Frames(2);

            Slot auto;
            Assert.True(GameManager.SerializedManager.ExistAutoSave(out auto));
            Assert.Equal("Street", auto.RestoreCheckPoint().sceneName);
            // The autosave neither writes the file nor counts for ExistAnySavedGame.
            Assert.False(File.Exists(GameManager.SerializedManager.SaveURI));
            Assert.False(GameManager.SerializedManager.ExistAnySavedGame());
            Assert.True((bool)SaveKit.Get(cp, "_isUsed"));
        }

        [Fact]
        public void Deleting_a_slot_removes_it_from_the_file_and_reset_forgets_the_autosave()
        {
            SaveKit.Game(new Vector2(1, 1));
            Lua.Run("SaveSlotLua(0)");
            Lua.Run("SaveSlotLua(2)");
            // Saving a slot through Lua also leaves an autosave, which Reset below must clear.
            Assert.True(GameManager.SerializedManager.ExistAutoSave());

            // Deleting on the live manager reaches the file: a new manager no longer sees slot 2
            // but still sees slot 0.
            GameManager.SerializedManager.DeleteSlot(2);
            var restarted = new SerializedManager(3);
            Assert.False(restarted.ExistSlot(2, out _));
            Assert.True(restarted.ExistSlot(0, out _));
            restarted.DeleteSlot(0);
            Assert.False(new SerializedManager(3).ExistAnySavedGame());

            GameManager.SerializedManager.Reset();
            Assert.False(GameManager.SerializedManager.ExistAutoSave());
        }
    }
}
