/*
 * Builds one-second cutscenes whose AddItem and RemoveItem events sit on the director group's
 * global track, then plays them in the booted game. It checks slot contents, the toast count and
 * the key slot's link to the d-pad's gold entry. It also checks that an item event with a popup
 * puts the game in IngameMenu and holds the cutscene's running time until the popup is hidden.
 */
using CinemaDirector;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.HUD;
using Tests.Save;
using UnityEngine;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Inventory
{
    /// <summary>Items and keys given and taken by a cutscene's events, in the booted game.</summary>
    public class ItemEventTests : EngineTest
    {
        /// <summary>
        /// The name code is "_" plus the name, the item is stackable unless stack is false, and it
        /// is placed at the given slot of the Inventary tab.
        /// </summary>
        static Item NewItem(string name, int slot, bool stack = true)
        {
            var item = ScriptableObject.CreateInstance<Item>();
            item.name = name;
            item.nameCode = "_" + name;
            item.stackeable = stack;
            item.itemPosition = new ItemPosition(ItemPosition.TabsEnum.Inventary, slot);
            return item;
        }

        // An event on the global track of the cutscene's director group.
        static T Event<T>(Cutscene cutscene, float firetime) where T : TimelineItem { return Cutscenes.CutsceneBuild.Global<T>(cutscene, firetime); }

        // The booted game in play, and a cutscene of a second (inactive until its events are placed).
        static Cutscene InPlay()
        {
            SaveKit.Boot();
            NewGameToPlaying();
            return Cutscenes.CutsceneBuild.NewCutscene("Cutscene", 1f);
        }

        [Fact]
        public void A_cutscene_gives_an_item_and_a_key_with_toasts_then_takes_the_item_back()
        {
            var cutscene = InPlay();
            var bat = NewItem("Bat", 0);
            var key = NewItem("GoldKey", 21);
            // Events fire at 0.1 s (give the bat), 0.2 s (give the key) and 0.5 s (take the bat).
            Event<AddItem>(cutscene, 0.1f).item = bat;
            Event<AddItem>(cutscene, 0.2f).item = key;
            Event<RemoveItem>(cutscene, 0.5f).item = bat;
            cutscene.gameObject.SetActive(true);
            var toasts = HUDController.EventNotification.panel;
            int before = toasts.childCount;

            cutscene.Play();
            // Nine frames, 0.15 s at 60 per second, fall after the first event and before the
            // second, so only the bat and one toast have arrived.
            Engine.Frames(9);
            var batSlot = GUIController.InventaryController.GetSlot<ItemSlot>(0, 0);
            Assert.Equal(bat, batSlot.Item);
            Assert.Equal(before + 1, toasts.childCount);
            Engine.Frames(10);
            // Slot 21 holds keys, and the new key becomes the d-pad gold entry's link.
            var keySlot = GUIController.InventaryController.GetSlot<KeySlot>(0, 21);
            Assert.Equal(key, keySlot.Item);
            Assert.Same(keySlot, GUIController.Dpad.gold.ItemLink);
            Assert.Equal(before + 2, toasts.childCount);

            // 49 frames in all, about 0.82 s, pass the removal at 0.5 s: the bat's slot is emptied
            // while the key stays.
            Engine.Frames(30);
            Assert.Null(batSlot.Item);
            Assert.Equal(0, batSlot.Quantity);
            Assert.Equal(key, keySlot.Item);
        }

        [Fact]
        public void A_cutscene_item_with_a_popup_waits_for_the_popup_to_close()
        {
            var cutscene = InPlay();
            var give = Event<AddItem>(cutscene, 0.1f);
            give.item = NewItem("Bat", 0);
            give.usePopup = true;
            cutscene.gameObject.SetActive(true);

            cutscene.Play();
            Engine.Frames(20);
            var popup = GUIController.PopupNotification;
            Assert.Equal("_Bat", popup.name.text);
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);
            // The running time is recorded while the popup is up, and 30 more frames leave it
            // unchanged.
            float paused = cutscene.RunningTime;
            Engine.Frames(30);
            Assert.Equal(paused, cutscene.RunningTime);

            // Hiding the popup restores Playing, and the cutscene then advances again.
            popup.Hide(false);
            Assert.Equal(GameManager.States.Playing, GameManager.State);
            Engine.Frames(30);
            Assert.True(cutscene.RunningTime > paused);
        }
    }
}
