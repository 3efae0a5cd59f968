using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using Tests.Save;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Inventory
{
    /// <summary>The inventory window and the windows opened over it, in the booted game.</summary>
    public class WindowTests : EngineTest
    {
        /// <summary>The host's game booted to play in its first level (the hero's interactive area tagged Player).</summary>
        internal static InventoryController Booted()
        {
            Boot.Prepare();
            var area = ((GameObject)Engine.Assets["Characters/Player/Characters"]).transform.Find("InteractiveArea").gameObject;
            area.tag = "Player";
            area.GetComponent<CircleCollider2D>().isTrigger = true;
            Boot.Start();
            SaveKit.MainMenu();
            SaveKit.NewGame();
            return GUIController.InventaryController;
        }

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

        static GameObject Selected { get { return EventSystem.current.currentSelectedGameObject; } }

        [Fact]
        public void The_inventory_key_opens_the_window_its_tabs_turn_and_remember_their_selection_and_it_closes_as_it_was()
        {
            var inv = Booted();
            Assert.True(inv.AddItem(NewItem<Item>("Bat", ItemPosition.TabsEnum.Inventary, 1)));

            SaveKit.Press(KeyCode.I);
            Assert.True(inv.IsActive);
            Assert.Equal(GameManager.States.IngameMenu, GameManager.State);
            Assert.Same(inv, GUIController.windows.Peek());
            Assert.True(inv.tabs[0].IsActive);
            Assert.Same(inv.tabs[0].slots[0].gameObject, Selected);
            Assert.True(inv.tabs[0].AlertIconImage.enabled); // a new item not seen yet
            EventSystem.current.SetSelectedGameObject(inv.tabs[0].slots[1].gameObject);
            Assert.False(inv.tabs[0].AlertIconImage.enabled);

            SaveKit.Press(KeyCode.E);
            Assert.False(inv.tabs[0].IsActive);
            Assert.True(inv.tabs[1].IsActive);
            Assert.Same(inv.tabs[1].slots[0].gameObject, Selected);
            SaveKit.Press(KeyCode.Q);
            SaveKit.Press(KeyCode.Q); // wraps round to the last tab
            Assert.True(inv.tabs[3].IsActive);
            SaveKit.Press(KeyCode.E);
            Assert.Same(inv.tabs[0].slots[1].gameObject, Selected);

            SaveKit.Press(KeyCode.I);
            Assert.False(inv.IsActive);
            Assert.Equal(GameManager.States.Playing, GameManager.State);
            Assert.Equal(0, GUIController.windows.Count);
            SaveKit.Press(KeyCode.I);
            Assert.True(inv.tabs[0].IsActive);
            Assert.Same(inv.tabs[0].slots[1].gameObject, Selected);
        }
    }
}
