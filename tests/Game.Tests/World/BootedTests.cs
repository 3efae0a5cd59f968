using System;
using CrossingSouls;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.Player;
using UnityEngine;
using Xunit;
using static Tests.World.WorldKit;

namespace Tests.World
{
    /// <summary>World jobs that reach the inventory or the save system: run in the host's first level, booted as the host does.</summary>
    public class BootedTests : EngineTest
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

        static CharacterManager PlayFirstLevel()
        {
            Boot.Prepare();
            Boot.Start();
            Assert.True(RunUntil(() => GameManager.IsAwake && GameManager.State == GameManager.States.MainMenu));
            var menu = UnityEngine.Object.FindObjectOfType<MainMenuController>();
            Assert.True(RunUntil(() => menu.allowInteraction, 5f));
            Press(KeyCode.Return);
            Assert.True(RunUntil(() => PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive, 10f));
            Engine.Frames(120);
            Press(KeyCode.Space);
            Assert.True(RunUntil(() => GameManager.State == GameManager.States.Playing));
            // The character prefab's "InteractiveArea" is tagged Player on layer InteractiveArea; the host's leaves it untagged.
            var area = PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea;
            area.tag = "Player";
            area.gameObject.layer = LayerMask.NameToLayer("InteractiveArea");
            // The HUD prefab's event notification has its panel and its notification prefab; the host's has neither.
            var events = CrossingSouls.HUD.HUDController.EventNotification;
            events.panel = events.transform;
            var note = new GameObject("Notification");
            note.SetActive(false);
            events.notificationPrefab = note.AddComponent<RectTransform>();
            var notePanel = new GameObject("Panel");
            notePanel.transform.SetParent(note.transform, false);
            new GameObject("Image").AddComponent<UnityEngine.UI.Image>().transform.SetParent(notePanel.transform, false);
            new GameObject("Text").AddComponent<UnityEngine.UI.Text>().transform.SetParent(notePanel.transform, false);
            return PlayerManager.Instance.ActiveCharacter;
        }

        [Fact]
        public void Pickup_adds_its_item_to_the_inventory_and_goes_away()
        {
            CharacterManager hero = PlayFirstLevel();
            var potion = ScriptableObject.CreateInstance<HealthItem>();
            potion.name = potion.nameCode = "Potion";
            potion.itemPosition = new ItemPosition(ItemPosition.TabsEnum.Inventary, 0);
            potion.stackeable = true;

            var go = new GameObject("Potion pickup");
            go.SetActive(false);
            go.transform.position = hero.Parent.InteractiveArea.transform.position;
            new GameObject("Sprite").transform.SetParent(go.transform, false);
            new GameObject("Shadow").transform.SetParent(go.transform, false);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            var pickup = go.AddComponent<CollectibleItem>();
            Set(pickup, "item", potion);
            Set(pickup, "amount", 2);
            go.SetActive(true);
            Engine.Frames(3);

            Assert.True(go == null);
            Assert.Equal(2, GUIController.InventaryController.GetSlot<ItemSlot>(0, 0).Quantity);
        }
    }
}
