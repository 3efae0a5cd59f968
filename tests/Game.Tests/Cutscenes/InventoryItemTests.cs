/*
 * Checks that an AddItem event with a popup puts the item in its inventory slot, pauses the
 * cutscene and moves the game to the in-game menu state. This lasts until the popup is accepted
 * with Space. A RemoveItem event at 0.5 s then takes the item back out of the same slot.
 */
using CinemaDirector;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using UnityEngine;
using Xunit;
using static Tests.Cutscenes.CutsceneBuild;

namespace Tests.Cutscenes
{
    public class InventoryItemTests : EngineTest
    {
        [Fact]
        public void AddItemWithPopupPausesUntilThePopupIsAcceptedAndRemoveItemTakesItBack()
        {
            PlayingGame();
            GameManager.ChangeState(GameManager.States.InGameCutscene);
            var bat = ScriptableObject.CreateInstance<Item>();
            bat.name = "Bat";
            bat.nameCode = "_Bat";
            bat.itemPosition = new ItemPosition(ItemPosition.TabsEnum.Inventary, 1);
            var cutscene = NewCutscene("Cutscene", 1f);
            var add = Global<AddItem>(cutscene, 0.1f);
            add.item = bat;
            add.usePopup = true;
            Global<RemoveItem>(cutscene, 0.5f).item = bat;
            cutscene.gameObject.SetActive(true);
            cutscene.Play();

            Engine.Frames(20);
            // The slot is looked up at the coordinates matching the item's ItemPosition (Inventary
            // tab, index 1). The same reference is read again once RemoveItem has run.
            var slot = GUIController.InventaryController.GetSlot<ItemSlot>(0, 1);
            Assert.Same(bat, slot.Item);
            Assert.Equal(1, slot.Quantity);
            Assert.Equal(Cutscene.CutsceneState.Paused, cutscene.State);
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);

            Engine.Frames(20); // the popup's show animation
            // Space is held for one frame and released on the next, so the popup sees a single
            // press and the cutscene state can be checked right after.
            Engine.SetKey(KeyCode.Space, true);
            Engine.Frames(1);
            Engine.SetKey(KeyCode.Space, false);
            Engine.Frames(1);
            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
            Assert.Equal(Cutscene.CutsceneState.Playing, cutscene.State);

            Engine.Frames(30);
            Assert.Equal(0, slot.Quantity);
        }
    }
}
