/*
 * Saves slots 0 and 1 in the booted game, returns to the main menu and opens the Load Game panel.
 * It checks the filled and empty slot rows, then deletes through the modal window: first
 * cancelled, then accepted twice. After each delete it checks the storage and where the selection
 * moves.
 */
using CrossingSouls;
using CrossingSouls.SaveSystem;
using CrossingSouls.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Tests.Start.StartTests;
using static Tests.Inventory.WindowTests;

namespace Tests.Save
{
    /// <summary>
    /// Slot 2 is never saved, so it serves as the empty-row case; fresh SerializedManager(3)
    /// instances read the stored slots rather than the menu's own state.
    /// </summary>
    public class LoadGameMenuTests : EngineTest
    {
        // Delete asks through the modal window, whose Cancel is selected; Left then Return accepts.
        internal static void DeleteSelected()
        {
            Press(KeyCode.Delete);
            Press(KeyCode.LeftArrow);
            Press(KeyCode.Return);
        }

        [Fact]
        public void The_load_game_panel_shows_each_slot_deletes_one_after_asking_and_selects_the_next_or_goes_back()
        {
            var menu = SaveKit.SavedAtMainMenu(0, 1);
            menu.panels.transform.Find("Menu/Load Game").GetComponent<Button>().onClick.Invoke();
            var slots = menu.panels.GetComponentsInChildren<SlotMenu>();
            var modal = Object.FindObjectOfType<ModalWindowMenu>();

            var saved = slots[0];
            // Opening the panel selects the first saved slot, which shows its chapter key, a date
            // and a 240-wide screenshot.
            Assert.Same(saved.gameObject, Selected);
            Assert.Equal("_Chapter1", saved.chapterTitle.text);
            Assert.False(string.IsNullOrEmpty(saved.date.text));
            Assert.Equal(240, saved.screenshot.sprite.texture.width);
            Assert.True(saved.screenshot.enabled);
            Assert.False(slots[2].IsInteractable());
            Assert.Equal(SlotMenu.EmptySlotText, slots[2].chapterTitle.text);
            Assert.False(slots[2].screenshot.enabled);

            // Cancel is selected when the modal opens, so a plain Return closes it and slot 0
            // stays stored and selected.
            Press(KeyCode.Delete);
            Assert.True(modal.panel.activeSelf);
            Assert.Same(modal.cancel.gameObject, Selected);
            Press(KeyCode.Return);
            Assert.False(modal.panel.activeSelf);
            Assert.True(new SerializedManager(3).ExistSlot(0, out _));
            Assert.Same(saved.gameObject, Selected);

            // Deleting slot 0 empties its row and moves the selection to the next saved entry,
            // slot 1.
            DeleteSelected();
            Assert.False(new SerializedManager(3).ExistSlot(0, out _));
            Assert.False(saved.IsInteractable());
            Assert.Equal(SlotMenu.EmptySlotText, saved.chapterTitle.text);
            Assert.Same(slots[1].gameObject, Selected); // the next entry

            // Deleting slot 1 leaves no saved slots, so the panel closes and the main menu's first
            // panel comes back with New Game selected.
            DeleteSelected(); // none left: back to the menu
            Assert.True(menu.firstPanel.activeSelf);
            Assert.Equal("New Game", Selected.name);
        }
    }
}
