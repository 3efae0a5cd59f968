/*
 * Boots the game to play and checks the inventory window through simulated keys. It opens and
 * closes with I, and with cancel, only while playing, and Q and E turn its tabs with wrap-round.
 * Each tab remembers its selected slot, and the collections scroll follows the selection. Secret
 * items and tutorial triggers open the fullscreen image viewer over the inventory. The GUI
 * controller's window stack then holds the viewer on top, the inventory underneath takes no input,
 * and closing the viewer gives the inventory back its selection. Booted, NewItem and Selected are
 * internal helpers.
 */
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Inventory
{
    /// <summary>The inventory window and the windows opened over it, in the booted game.</summary>
    public class WindowTests : EngineTest
    {
        /// <summary>The host's game booted to play in its first level.</summary>
        internal static InventoryController Booted(System.Action assets = null)
        {
            // The optional assets callback is passed on to the boot step unchanged.
            BootToMainMenu(assets);
            NewGameToPlaying();
            return GUIController.InventaryController;
        }

        /// <summary>
        /// Makes a bare item of type T placed at the given tab and slot, with a 4-pixel icon. The
        /// name gives the text codes: "Bat" yields "_Bat" and "_BatDesc".
        /// </summary>
        internal static T NewItem<T>(string name, ItemPosition.TabsEnum tab, int slot) where T : Item
        {
            var item = ScriptableObject.CreateInstance<T>();
            item.name = name;
            item.nameCode = "_" + name;
            item.descriptionCode = "_" + name + "Desc";
            item.normalIcon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
            item.itemPosition = new ItemPosition(tab, slot);
            return item;
        }

        static Sprite Picture() { return Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero); }

        /// <summary>
        /// The object that the UI event system has selected, which is the highlighted slot while a
        /// window is open.
        /// </summary>
        internal static GameObject Selected { get { return EventSystem.current.currentSelectedGameObject; } }

        [Fact]
        public void The_inventory_key_opens_the_window_its_tabs_turn_and_remember_their_selection_and_it_closes_as_it_was()
        {
            var inv = Booted();
            // The item goes into slot 1 of the first tab; the cursor still starts on slot 0 when
            // the window opens.
            Assert.True(inv.AddItem(NewItem<Item>("Bat", ItemPosition.TabsEnum.Inventary, 1)));

            Press(KeyCode.I);
            Assert.True(inv.IsActive);
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);
            Assert.Same(inv, GUIController.windows.Peek());
            Assert.True(inv.tabs[0].IsActive);
            Assert.Same(inv.tabs[0].slots[0].gameObject, Selected);
            Assert.True(inv.tabs[0].AlertIconImage.enabled); // a new item not seen yet
            // Selecting the new item's slot turns the tab's alert icon off.
            EventSystem.current.SetSelectedGameObject(inv.tabs[0].slots[1].gameObject);
            Assert.False(inv.tabs[0].AlertIconImage.enabled);

            Press(KeyCode.E);
            Assert.False(inv.tabs[0].IsActive);
            Assert.True(inv.tabs[1].IsActive);
            Assert.Same(inv.tabs[1].slots[0].gameObject, Selected);
            // From tab 1, two presses of Q pass tab 0 and wrap to tab 3. E from tab 3 returning to
            // tab 0 shows that tab 3 is the last.
            Press(KeyCode.Q);
            Press(KeyCode.Q); // wraps round to the last tab
            Assert.True(inv.tabs[3].IsActive);
            Press(KeyCode.E);
            // Tab 0 comes back with slot 1 selected, the slot picked before it was left.
            Assert.Same(inv.tabs[0].slots[1].gameObject, Selected);

            Press(KeyCode.I);
            Assert.False(inv.IsActive);
            Assert.Equal(GameManager.States.Playing, GameManager.State);
            // Closing leaves the window stack empty.
            Assert.Equal(0, GUIController.windows.Count);
            Press(KeyCode.I);
            Assert.True(inv.tabs[0].IsActive);
            // After a close and reopen, the first tab and its remembered slot are shown again.
            Assert.Same(inv.tabs[0].slots[1].gameObject, Selected);
            Press(KeyCode.I);
        }

        [Fact]
        public void A_secret_file_opens_in_the_viewer_over_the_inventory_which_waits_underneath_until_the_viewer_closes()
        {
            var inv = Booted();
            // A secret file in the collections tab, which is window tab 1, at slot 0.
            var file = NewItem<SecretItem>("SecretFile1", ItemPosition.TabsEnum.Collections, 0);
            file.fullScreenSprite = Picture();
            Assert.True(inv.AddItem(file));
            var viewer = GUIController.FullscreenImage;
            var slot = inv.tabs[1].slots[0].gameObject;
            Press(KeyCode.I);
            Press(KeyCode.E);
            Assert.Same(slot, Selected);

            // Return submits the selected slot, which opens the file's fullscreen picture in the
            // viewer.
            Press(KeyCode.Return);
            Assert.True(viewer.isActive);
            Assert.Same(file.fullScreenSprite, viewer.image.sprite);
            Assert.Same(viewer, GUIController.windows.Peek());
            Assert.Equal(2, GUIController.windows.Count);
            // The inventory's canvas group stops being interactable while the viewer is on top of
            // the stack.
            Assert.False(inv.panel.GetComponent<CanvasGroup>().interactable);
            Press(KeyCode.I); // the inventory under the viewer takes no input
            Assert.True(inv.IsActive);
            Assert.True(viewer.isActive);

            Press(KeyCode.Escape);
            Assert.False(viewer.isActive);
            // Closing the viewer also clears its sprite and returns the selection to the file's
            // slot.
            Assert.Null(viewer.image.sprite);
            Assert.True(inv.IsActive);
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);
            Assert.Same(slot, Selected);
            Assert.Same(inv, GUIController.windows.Peek());
            Assert.True(inv.panel.GetComponent<CanvasGroup>().interactable);
            Press(KeyCode.I);
            Assert.Equal(GameManager.States.Playing, GameManager.State);
        }

        [Fact]
        public void A_tutorial_sign_walked_into_shows_its_picture_until_cancel_and_goes_away_once_left()
        {
            Booted();
            var viewer = GUIController.FullscreenImage;
            // The sign is placed on the hero's interactive area, so that its trigger overlaps the
            // area as soon as it is activated.
            var area = PlayerManager.Instance.ActiveCharacter.Parent.transform.Find("InteractiveArea");
            var sign = new GameObject("Tutorial");
            // Inactive until the tutorial's picture is set, so the tutorial never starts without
            // it.
            sign.SetActive(false);
            sign.transform.position = area.position;
            sign.AddComponent<BoxCollider2D>().isTrigger = true;
            var tutorial = sign.AddComponent<ImageTutorial>();
            var picture = Picture();
            Inspector.Set(tutorial, "tutorial", picture);
            sign.SetActive(true);

            // A few frames let the physics report the overlap and open the viewer.
            Engine.Frames(3);
            Assert.True(viewer.isActive);
            Assert.Same(picture, viewer.image.sprite);
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);
            Press(KeyCode.Escape);
            Assert.False(viewer.isActive);
            Assert.Equal(GameManager.States.Playing, GameManager.State);
            Assert.Equal(0, GUIController.windows.Count);

            // Moved five units away, so the hero leaves the trigger.
            sign.transform.position += new Vector3(5, 0, 0);
            Engine.Frames(3);
            // Unity's == on a destroyed object gives true against null, so this shows that the
            // sign was destroyed after being left.
            Assert.True(sign == null);
            Assert.False(viewer.isActive);
        }

        [Fact]
        public void The_collectibles_scroll_follows_the_selected_slot_into_view()
        {
            var inv = Booted();
            // The collections panel's vertical scroll runs from 1 at the top to 0 at the bottom.
            var scroll = inv.tabs[1].panel.GetComponent<UnityEngine.UI.ScrollRect>();
            Press(KeyCode.I);
            Press(KeyCode.E);
            Assert.Equal(1f, scroll.verticalNormalizedPosition, 3); // 3 of 7 rows shown, from the top
            EventSystem.current.SetSelectedGameObject(inv.tabs[1].slots[13].gameObject); // 4th row: brought up to the bottom
            Assert.Equal(0.75f, scroll.verticalNormalizedPosition, 3);
            EventSystem.current.SetSelectedGameObject(inv.tabs[1].slots[9].gameObject);  // 3rd row: in view already
            Assert.Equal(0.75f, scroll.verticalNormalizedPosition, 3);
            // Slot 27 is the last of 7 rows of 4 and scrolls to 0. With 4 rows beyond the 3 shown,
            // each row is a quarter of the range, which is how slot 13 in row 4 gave 0.75.
            EventSystem.current.SetSelectedGameObject(inv.tabs[1].slots[27].gameObject);
            Assert.Equal(0f, scroll.verticalNormalizedPosition, 3);
            // Row 1 scrolls back to the top.
            EventSystem.current.SetSelectedGameObject(inv.tabs[1].slots[1].gameObject);
            Assert.Equal(1f, scroll.verticalNormalizedPosition, 3);
            Press(KeyCode.I);
        }

        [Fact]
        public void The_inventory_opens_only_in_play_and_cancel_closes_it_too()
        {
            var inv = Booted();
            // Outside the playing state, such as during a cutscene, the inventory key is ignored.
            GameManager.ChangeState(GameManager.States.InGameCutscene);
            Press(KeyCode.I);
            Assert.False(inv.IsActive);
            GameManager.ChangeState(GameManager.States.Playing);
            Press(KeyCode.I);
            Assert.True(inv.IsActive);
            // Cancel closes the open inventory without opening the pause menu, and play resumes.
            Press(KeyCode.Escape);
            Assert.False(inv.IsActive);
            Assert.False(GUIController.PauseMenu.IsActive);
            Assert.Equal(GameManager.States.Playing, GameManager.State);
        }
    }
}
