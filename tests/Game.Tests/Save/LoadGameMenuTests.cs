using CrossingSouls;
using CrossingSouls.SaveSystem;
using CrossingSouls.UI;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Parts;

namespace Tests.Save
{
    public class LoadGameMenuTests : EngineTest
    {
        // The main menu scene: the first panel ("Menu": Continue, Load Game), the Load Game panel with an entry per
        // slot, and the modal window; every button with its EventTrigger, as the scene holds them.
        class Menu
        {
            public MainMenuController controller;
            public GameObject loadPanel;
            public SlotMenu[] slots = new SlotMenu[3];
            public ModalWindowMenu modal;
        }

        static Menu MainMenu()
        {
            var m = new Menu();
            var root = new GameObject("MainMenu");
            root.SetActive(false);
            root.AddComponent<AudioSource>();
            m.controller = root.AddComponent<MainMenuController>();
            var panels = Child(root, "Panels");
            var first = Child(panels, "Menu");
            Trigger(Child(first, "Continue").AddComponent<Button>());
            Trigger(Child(first, "Load Game").AddComponent<Button>());
            m.loadPanel = Child(panels, "Load Game Panel");
            m.loadPanel.SetActive(false);
            for (int i = 0; i < 3; i++)
            {
                var go = Child(m.loadPanel, "Slot " + i);
                go.SetActive(false);
                var entry = go.AddComponent<SlotMenu>();
                entry.slotIndex = i;
                entry.chapterTitle = Child(go, "Title").AddComponent<Text>();
                entry.date = Child(go, "Date").AddComponent<Text>();
                entry.screenshot = Child(go, "Screenshot").AddComponent<Image>();
                go.AddComponent<EventTrigger>();
                m.slots[i] = entry;
            }
            var modalGo = Child(root, "Modal");
            modalGo.SetActive(false);
            m.modal = modalGo.AddComponent<ModalWindowMenu>();
            m.modal.panel = Child(modalGo, "Panel");
            m.modal.panel.SetActive(false);
            m.modal.text = Child(m.modal.panel, "Text").AddComponent<Text>();
            m.modal.accept = Trigger(Child(m.modal.panel, "Accept").AddComponent<Button>());
            m.modal.cancel = Trigger(Child(m.modal.panel, "Cancel").AddComponent<Button>());
            foreach (var entry in m.slots) { entry.modalWindow = m.modal; entry.gameObject.SetActive(true); }
            m.controller.panels = panels;
            m.controller.firstPanel = first;
            m.controller.backgroundPanel = Child(root, "Background");
            m.controller.legend = Child(root, "Legend");
            m.controller.version = Child(root, "Version").AddComponent<Text>();
            root.SetActive(true);
            modalGo.SetActive(true);
            Engine.Frame();
            return m;
        }

        static Button Trigger(Button b) { b.gameObject.AddComponent<EventTrigger>(); return b; }

        [Fact]
        public void The_load_game_panel_shows_each_slot_and_deletes_one_after_asking()
        {
            SaveKit.Game(new Vector2(3, 4));
            Lua.Run("SaveSlotLua(1)");
            GameManager.ChangeState(GameManager.States.MainMenu);
            var m = MainMenu();
            m.controller.OpenPanel(m.loadPanel);

            var saved = m.slots[1];
            Assert.True(saved.IsInteractable());
            Assert.Equal("_Chapter1", saved.chapterTitle.text);
            Assert.False(string.IsNullOrEmpty(saved.date.text));
            Assert.Equal(240, saved.screenshot.sprite.texture.width);
            Assert.True(saved.screenshot.enabled);
            Assert.False(m.slots[0].IsInteractable());
            Assert.Equal(SlotMenu.EmptySlotText, m.slots[0].chapterTitle.text);
            Assert.False(m.slots[0].screenshot.enabled);

            EventSystem.current.SetSelectedGameObject(saved.gameObject);
            Engine.SetKey(KeyCode.Delete, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.Delete, false);
            Engine.Frame();
            Assert.True(m.modal.panel.activeSelf);
            Assert.Equal(m.modal.cancel.gameObject, EventSystem.current.currentSelectedGameObject);

            m.modal.cancel.onClick.Invoke();
            Assert.False(m.modal.panel.activeSelf);
            Assert.True(new SerializedManager(3).ExistSlot(1, out _));

            Engine.SetKey(KeyCode.Delete, true);
            Engine.Frame();
            Engine.SetKey(KeyCode.Delete, false);
            m.modal.accept.onClick.Invoke();
            Assert.False(new SerializedManager(3).ExistSlot(1, out _));
            Assert.False(saved.IsInteractable());
            Assert.Equal(SlotMenu.EmptySlotText, saved.chapterTitle.text);
        }
    }
}
