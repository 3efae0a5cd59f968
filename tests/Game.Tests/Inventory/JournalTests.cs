/*
 * Covers the inventory's diary, profile and description parts in the booted game. Quest adds quest
 * assets to the dialogue database found on the GameManager asset, and Booted from WindowTests
 * takes such setup as a callback. Lua calls through the Dialogue System change quest states and
 * add profiles. The assertions cover slot activity, the new-item alerts, toasts, achievement
 * counts, and the description panel's title, text, portrait and scroll arrows.
 */
using CrossingSouls.Core;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.HUD;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Tests.Inventory.WindowTests;
using static Tests.Start.StartTests;

namespace Tests.Inventory
{
    /// <summary>Diary entries, character profiles and the description panel, in the booted game.</summary>
    public class JournalTests : EngineTest
    {
        /// <summary>
        /// Adds a quest with the given id, title and group, unassigned and not an item, to the
        /// initial database of the DialogueSystemController under the GameManager asset, including
        /// inactive children.
        /// </summary>
        static void Quest(int id, string title, string group)
        {
            var db = ((GameObject)Engine.Assets["Managers/GameManager"]).GetComponentInChildren<DialogueSystemController>(true).initialDatabase;
            var quest = new Asset(id, title);
            Field.SetValue(quest.fields, "State", "unassigned");
            Field.SetValue(quest.fields, "Is Item", "false", FieldType.Boolean);
            Field.SetValue(quest.fields, "Group", group);
            db.items.Add(quest);
        }

        /// <summary>
        /// Text of the newest toast, which is the panel's last child, read at Panel/Text.
        /// </summary>
        static string LastToast()
        {
            var panel = HUDController.EventNotification.panel;
            return panel.GetChild(panel.childCount - 1).Find("Panel/Text").GetComponent<Text>().text;
        }

        [Fact]
        public void A_main_quest_turning_active_writes_its_diary_entry_once_with_a_toast()
        {
            // Quest 10 is a main quest and quest 11 a side quest.
            var inv = Booted(() => { Quest(10, "LT_01_TheGang", "MainQuest"); Quest(11, "SQ_Cat", "SideQuest"); });
            var toasts = HUDController.EventNotification.panel;
            var entry = (DiarySlot)inv.tabs[2].slots[0];

            // A side quest turning active and a main quest succeeding write nothing: there is no
            // toast and the diary entry stays hidden.
            Lua.Run("SetQuestState('SQ_Cat', 'active')");
            Lua.Run("SetQuestState('LT_01_TheGang', 'success')");
            Assert.Equal(0, toasts.childCount);
            Assert.False(entry.gameObject.activeSelf);

            // Only a main quest turning active fills the first diary slot, marks it as new and
            // adds one toast; setting it active again adds no second toast, and the second slot
            // stays unused.
            Lua.Run("SetQuestState('LT_01_TheGang', 'active')");
            Assert.True(entry.ActiveDiary);
            Assert.True(entry.AlertNewItem);
            Assert.Equal(1, toasts.childCount);
            Assert.Equal("_NewDiaryEntryAdded", LastToast());
            Lua.Run("SetQuestState('LT_01_TheGang', 'active')");
            Assert.Equal(1, toasts.childCount);
            Assert.False(((DiarySlot)inv.tabs[2].slots[1]).ActiveDiary);

            // Opening the inventory and changing tabs with Q reaches the diary tab, whose alert
            // icon stays lit while the new entry is unseen.
            Press(KeyCode.I);
            Press(KeyCode.Q);
            Press(KeyCode.Q);
            Assert.True(inv.tabs[2].AlertIconImage.enabled);
            Assert.Equal("_LT_01_TheGang", entry.TextName.text);
            Assert.Equal(new Color(1f, 0.34f, 0.82f), entry.TextName.color); // the quest is under way
            // Selecting the entry shows its title in the description panel and clears the tab's
            // alert icon.
            EventSystem.current.SetSelectedGameObject(entry.gameObject);
            Assert.Equal("_LT_01_TheGang", inv.inventoryDescription.title.text);
            Assert.False(inv.tabs[2].AlertIconImage.enabled);
            Press(KeyCode.I);
        }

        [Fact]
        public void A_dialogue_script_adds_a_character_profile_once_and_an_unknown_one_not_at_all()
        {
            var inv = Booted();
            var toasts = HUDController.EventNotification.panel;
            var profile = (ProfileSlot)inv.tabs[3].slots[0];
            Assert.False(profile.ActiveProfile);
            // The profile achievement count before, so the rise can be checked as exactly one.
            int profiles = Achivement.achivements[AchivementEnum.ACHI_INV_PROFILES].currentAmount;

            // Profile 101 fills the first profile slot, marks it as new, sets its icon's _Opaque
            // to 0 and adds one toast.
            Lua.Run("AddProfile(101)");
            Assert.True(profile.ActiveProfile);
            Assert.True(profile.AlertNewItem);
            Assert.Equal(0f, profile.IconImage.material.GetFloat("_Opaque"));
            Assert.Equal(1, toasts.childCount);
            Assert.Equal("_NewProfileAdded", LastToast());

            // A repeat of 101 and the unknown 999 change nothing: still one toast, the achievement
            // up by one only, and the second slot inactive with _Opaque 1.
            Lua.Run("AddProfile(101)");
            Lua.Run("AddProfile(999)");
            Assert.Equal(1, toasts.childCount);
            Assert.Equal(profiles + 1, Achivement.achivements[AchivementEnum.ACHI_INV_PROFILES].currentAmount);
            Assert.False(((ProfileSlot)inv.tabs[3].slots[1]).ActiveProfile);
            Assert.Equal(1f, ((ProfileSlot)inv.tabs[3].slots[1]).IconImage.material.GetFloat("_Opaque"));

            Press(KeyCode.I);
            Press(KeyCode.Q); // the profiles tab: its first slot shows the profile
            Assert.Equal("_Profile101", inv.inventoryDescription.title.text);
            EventSystem.current.SetSelectedGameObject(inv.tabs[3].slots[1].gameObject); // not met yet: the default text
            Assert.Equal("_defaultTitle", inv.inventoryDescription.title.text);
            Press(KeyCode.I);
        }

        [Fact]
        public void The_description_panel_shows_the_selected_item_with_its_portrait_or_its_doubled_icon_or_the_defaults()
        {
            // The bat has no portrait and the letter has one, so the two take different portrait
            // paths.
            var inv = Booted();
            var bat = NewItem<Item>("Bat", ItemPosition.TabsEnum.Inventary, 0);
            var letter = NewItem<Item>("Letter", ItemPosition.TabsEnum.Inventary, 1);
            letter.portraitIcon = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), Vector2.zero);
            inv.AddItem(bat);
            inv.AddItem(letter);
            var d = inv.inventoryDescription;
            d.scrollRect.content.sizeDelta = new Vector2(100, 200); // the layout of a long text

            Press(KeyCode.I); // the first slot is selected
            Assert.Equal("_Bat", d.title.text);
            Assert.StartsWith("_BatDesc", d.description.text);
            Assert.False(d.normalPortrait.gameObject.activeSelf);
            // With no portrait, the item's normal icon is shown in the x2 portrait at scale 2.
            var x2 = d.x2Portrait.Find("Portrait").GetComponent<Image>();
            Assert.Same(bat.normalIcon, x2.sprite);
            Assert.Equal(Vector3.one * 2, x2.transform.localScale);
            Assert.Equal(Color.gray, d.arrowNav.up.color); // at the top of a text longer than the view
            Assert.Equal(Color.white, d.arrowNav.down.color);

            // Selecting the letter switches to the normal portrait and shows its own sprite there.
            EventSystem.current.SetSelectedGameObject(inv.tabs[0].slots[1].gameObject);
            Assert.Equal("_Letter", d.title.text);
            Assert.True(d.normalPortrait.gameObject.activeSelf);
            Assert.Same(letter.portraitIcon, d.normalPortrait.Find("Portrait").GetComponent<Image>().sprite);

            // A content height of 10 makes the text short; the third slot is empty, so after one
            // frame the panel shows the default title, description and portrait, and the down
            // arrow turns gray.
            d.scrollRect.content.sizeDelta = new Vector2(100, 10);
            EventSystem.current.SetSelectedGameObject(inv.tabs[0].slots[2].gameObject);
            Engine.Frame();
            Assert.Equal("_defaultTitle", d.title.text);
            Assert.StartsWith("_defaultDescription", d.description.text);
            Assert.Same(d._defaultPortrait, d.normalPortrait.Find("Portrait").GetComponent<Image>().sprite);
            Assert.Equal(Color.gray, d.arrowNav.down.color); // a short text: no scrolling
            Press(KeyCode.I);
        }
    }
}
