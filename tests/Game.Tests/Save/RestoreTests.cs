/*
 * Saves a slot in a kit-built game and then changes the Lua state, the inventory and an
 * achievement count after the save. It restores the Lua environment, the achievements and the
 * inventory straight from the slot, in that order, and checks that each matches what was saved.
 * The inventory checks include item positions, quantities, the d-pad link and the Lua item lookup.
 */
using CrossingSouls.Core;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.SaveSystem;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

namespace Tests.Save
{
    public class RestoreTests : EngineTest
    {
        /// <summary>
        /// Registers the item under "Inventory Items/&lt;name&gt;", the path the Lua HasItem check
        /// below looks up.
        /// </summary>
        static Item NewItem(string name, ItemPosition.TabsEnum tab, int slot, bool stack = true)
        {
            var item = ScriptableObject.CreateInstance<Item>();
            item.name = name;
            item.nameCode = "_" + name;
            item.itemPosition = new ItemPosition(tab, slot);
            item.stackeable = stack;
            Engine.Assets["Inventory Items/" + name] = item;
            return item;
        }

        [Fact]
        public void A_slot_gives_back_the_lua_state_achievements_and_inventory_it_saved()
        {
            SaveKit.Game(Vector2.zero);
            var inv = GUIController.InventaryController;
            var bat = NewItem("Bat", ItemPosition.TabsEnum.Inventary, 0);
            // The VHS is not stackable and sits in the Collections tab at slot 7, which the
            // restore check reads as tab 1.
            var vhs = NewItem("VHS_1", ItemPosition.TabsEnum.Collections, 7, false);
            inv.AddItem(bat, 2);
            inv.AddItem(vhs);
            // The count is read after the VHS is added, so the expected value already includes
            // whatever adding it did.
            int vhsCount = Achivement.achivements[AchivementEnum.ACHI_INV_VHS].currentAmount;
            // The Note value holds escaped quotes, so the check shows that quoting survives the
            // save and restore.
            Lua.Run("Variable[\"MetKevin\"] = true; Variable[\"Coins\"] = 12; Variable[\"Note\"] = \"say \\\"hi\\\"\"; " +
                    "Item[\"LT_01_TheGang\"].State = \"active\"; Conversation[1].Count = 3");
            Lua.Run("SaveSlotLua(0)");

            // Play on: everything changes after the save.
            Lua.Run("Variable[\"MetKevin\"] = false; Variable[\"Coins\"] = 0; Item[\"LT_01_TheGang\"].State = \"success\"; Conversation[1].Count = 9");
            inv.Reset();
            Achivement.achivements[AchivementEnum.ACHI_INV_VHS].currentAmount = 0;

            CrossingSouls.SaveSystem.Slot slot;
            // A fresh SerializedManager(3) reads the slot back from storage instead of from the
            // game's own manager.
            Assert.True(new SerializedManager(3).ExistSlot(0, out slot));
            slot.RestoreLuaEnviroment();
            slot.RestoreAchievements();
            slot.RestoreInventoryController();

            Assert.True(DialogueLua.GetVariable("MetKevin").asBool);
            Assert.Equal(12, DialogueLua.GetVariable("Coins").asInt);
            Assert.Equal("say \"hi\"", DialogueLua.GetVariable("Note").asString);
            Assert.Equal(QuestState.Active, QuestLog.GetQuestState("LT_01_TheGang"));
            Assert.Equal(3, Lua.Run("return Conversation[1].Count").asInt);
            Assert.Equal(vhsCount, Achivement.achivements[AchivementEnum.ACHI_INV_VHS].currentAmount);
            // The bat goes back to tab 0, slot 0 with both copies, and the d-pad's up link points
            // at that same restored slot.
            var batSlot = inv.GetSlot<ItemSlot>(0, 0);
            Assert.Equal(bat, batSlot.Item);
            Assert.Equal(2, batSlot.Quantity);
            Assert.Equal(vhs, inv.GetSlot<ItemSlot>(1, 7).Item);
            Assert.Same(batSlot, GUIController.Dpad.up.ItemLink);
            Assert.True(Lua.Run("return HasItem(\"Inventory Items/Bat\")").asBool);
        }
    }
}
