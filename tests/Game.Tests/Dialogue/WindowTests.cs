/*
 * Tests the Charlie, cutscene and tutorial windows, the selector in a booted game, the
 * SceneDatabase component, and CSUsable as the conversant. TwoLines builds a database holding a
 * single two-line conversation, which most tests start and then advance with PressContinue. After
 * each conversation the tests check the subtitle text, Lua variables and conversation fields, and
 * the window's continue controls.
 */
using System;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static Tests.Dialogue.DialogueKit;

namespace Tests.Dialogue
{
    /// <summary>The other dialogue windows, the per-scene database and the actors' scene transforms.</summary>
    public class WindowTests : EngineTest
    {
        /// <summary>
        /// With two lines, two continue presses end the conversation.
        /// </summary>
        static DialogueDatabase TwoLines(int id, string title)
        {
            var db = Database("Db " + title);
            var c = Conversation(db, id, title);
            Entry(c, 1, 2, "One.", 0);
            Entry(c, 2, 2, "Two.", 1);
            return db;
        }

        [Fact]
        public void Charlie_window_marks_the_conversation_seen_in_lua_and_calls_its_click_action_once()
        {
            var controller = Game(GameManager.States.InGameCutscene);
            var ui = Window<CSUICharlieDialogue>();
            controller.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Charlie);
            DialogueManager.AddDatabase(TwoLines(40, "Charlie/Intro"));
            DialogueManager.AddDatabase(TwoLines(41, "Charlie/Later"));

            int clicks = 0;
            // The click action is set before the conversation starts. It must run exactly once,
            // and the variable named after the conversation's title must read true once the
            // conversation ends.
            ui.OnClickAction = () => clicks++;
            DialogueManager.StartConversation("Charlie/Intro");
            Engine.Frames(3);
            Assert.Equal("One.", ui.dialogue.npcSubtitle.line.text);
            // The first press moves to the second line. After three frames of typing, the continue
            // image is shown; the second press then ends the conversation.
            PressContinue();
            Engine.Frames(3);
            Assert.True(ui.continueImage.gameObject.activeSelf);   // shown once the line is typed
            PressContinue();

            Assert.False(DialogueManager.IsConversationActive);
            Assert.True(DialogueLua.GetVariable("Charlie/Intro").asBool);
            Assert.Equal(1, clicks);

            // a later conversation in the same window does not call the earlier starter's action again
            DialogueManager.StartConversation("Charlie/Later");
            // The second conversation starts after the first has ended, and its two presses end it
            // without raising the click count.
            PressContinue();
            PressContinue();
            Assert.False(DialogueManager.IsConversationActive);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void Booted_game_starts_a_conversation_in_each_window_the_selector_picks_and_counts_it_once()
        {
            Start.StartTests.NewGame(); // Charlie's loading-screen line, read in his window
            // The boot's conversation 1 has a Count of 1.
            Assert.Equal(1, DialogueLua.GetConversationField(1, "Count").asInt);
            var area = CrossingSouls.Player.PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea.transform; // a bubble sits by its speaker
            // The ids run 101, 102 and 103, one new conversation for each window type, started
            // with the hero's interactive area as both actor and conversant.
            int id = 100;
            foreach (var type in new[] { DialogueSelector.DialogueUIType.Bubble, DialogueSelector.DialogueUIType.Cutscene, DialogueSelector.DialogueUIType.Tutorial })
            {
                var db = Database(type.ToString());
                Entry(Conversation(db, ++id, type.ToString()), 1, 2, "Hello.", 0);
                DialogueManager.AddDatabase(db);
                DialogueManager.Instance.GetComponent<DialogueSelector>().Select(type);
                DialogueManager.StartConversation(type.ToString(), area, area);
                // Thirty frames let the selected window show its line. After the press, Count must
                // be exactly 1, and another 30 frames let that window close before the next type.
                Engine.Frames(30);
                Assert.Equal("Hello.", ((CSUIDialogue)DialogueManager.DialogueUI).dialogue.npcSubtitle.line.text);
                PressContinue();
                Assert.False(DialogueManager.IsConversationActive);
                Assert.Equal(1, DialogueLua.GetConversationField(id, "Count").asInt);
                Engine.Frames(30);
            }
        }

        [Fact]
        public void Scene_database_adds_its_conversations_and_removes_the_other_one()
        {
            var controller = Game(GameManager.States.InGameCutscene);
            var old = TwoLines(50, "Old/Talk");
            DialogueManager.AddDatabase(old);
            // The fields are set before the first frame, so the component sees both databases when
            // it first runs. The added conversation gets a Count of 0, and the removed one loses
            // its Lua field entirely, so hasReturnValue is false.
            var scene = new GameObject("Scene Database").AddComponent<SceneDatabase>();
            scene.databaseToAdd = TwoLines(51, "New/Talk");
            scene.databaseToRemove = old;
            Engine.Frame();

            Assert.NotNull(DialogueManager.MasterDatabase.GetConversation("New/Talk"));
            Assert.Null(DialogueManager.MasterDatabase.GetConversation("Old/Talk"));
            Assert.Equal(0, DialogueLua.GetConversationField(51, "Count").asInt);
            Assert.False(DialogueLua.GetConversationField(50, "Count").hasReturnValue);
        }

        [Fact]
        public void Usable_stands_for_its_database_actor_while_enabled_and_localizes_underscore_names()
        {
            Game(GameManager.States.InGameCutscene);
            var npc = new GameObject("NPC_Kevin_01");
            npc.SetActive(false);
            var usable = npc.AddComponent<CSUsable>();
            usable.databaseName = "Kevin";
            // An override starting with an underscore is looked up in the Localization/NPC table,
            // which turns it into Little Kevin. A plain override such as Guard is returned as it
            // is.
            usable.overrideName = "_kevin";
            npc.SetActive(true);
            var ui = Window<CSUICutsceneDialogue>();
            DialogueManager.UseDialogueUI(ui.gameObject);
            DialogueManager.AddDatabase(TwoLines(60, "Kevin/Talk"));
            var table = ScriptableObject.CreateInstance<LocalizedTextTable>();
            table.languages.Add("en");
            table.fields.Add(new LocalizedTextTable.LocalizedTextField { name = "_kevin", values = { "Little Kevin" } });
            Engine.Assets["Localization/NPC"] = table;

            // While enabled, the usable stands for the database actor Kevin, so its transform
            // becomes the current conversant. Once disabled, no conversant is found.
            DialogueManager.StartConversation("Kevin/Talk");
            Assert.Same(npc.transform, DialogueManager.CurrentConversant);
            Assert.Equal("Little Kevin", usable.GetName());
            usable.overrideName = "Guard";
            Assert.Equal("Guard", usable.GetName());
            DialogueManager.StopConversation();

            usable.enabled = false;
            DialogueManager.StartConversation("Kevin/Talk");
            Assert.Null(DialogueManager.CurrentConversant);
        }
        [Fact]
        public void Cutscene_window_pages_long_lines_and_shows_the_entry_portrait_and_localized_names()
        {
            var controller = Game(GameManager.States.InGameCutscene);
            var ui = Window<CSUICutsceneDialogue>();
            var portrait = ui.dialogue.npcSubtitle.portraitImage;
            controller.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Cutscene);

            var db = Database("Cutscene");
            var kevin = db.GetActor(2);
            var sad = new Texture2D(4, 4);
            kevin.portrait = new Texture2D(2, 2);
            kevin.alternatePortraits.Add(sad);
            // The actor's LocalizedName goes through the same table, so the portrait name shows
            // Little Kevin.
            Field.SetValue(kevin.fields, "LocalizedName", "_kevinName");
            var c = Conversation(db, 95, "Cutscene/Talk");
            // Ten words repeated six times make one 60-word line, longer than one page of at most
            // four lines.
            string text = string.Join(" ", System.Linq.Enumerable.Repeat("one two three four five six seven eight nine ten", 6));
            var sadLine = Entry(c, 1, 2, text, 0);
            // Setting Pic to 2 on this entry picks the first alternate portrait, sad, over the
            // actor's default portrait.
            Field.SetValue(sadLine.fields, "Pic", "2", FieldType.Number);
            Entry(c, 2, 2, "Bye.", 1);
            Entry(c, 3, 2, "<color=#f00>" + text + "</color>", 2);
            DialogueManager.AddDatabase(db);
            var table = ScriptableObject.CreateInstance<LocalizedTextTable>();
            table.languages.Add("en");
            table.fields.Add(new LocalizedTextTable.LocalizedTextField { name = "_kevinName", values = { "Little Kevin" } });
            Engine.Assets["Localization/NPC"] = table;

            DialogueManager.StartConversation("Cutscene/Talk");
            Engine.Frames(300); // typed out
            Assert.Equal("Little Kevin", ui.dialogue.npcSubtitle.portraitName.text);
            Assert.Same(sad, portrait.sprite.texture);
            string page1 = ui.dialogue.npcSubtitle.line.text;            // four lines of the text at most
            Assert.StartsWith("one two three", page1);
            Assert.True(page1.Length < text.Length);
            Assert.True(ui.continueButton.gameObject.activeSelf);

            PressContinue();
            Engine.Frames(90);
            // The second page is exactly the text left after the first page's length, so nothing
            // is skipped between the pages.
            Assert.Equal(text.Substring(page1.Length), ui.dialogue.npcSubtitle.line.text);
            PressContinue();
            Engine.Frames(30);
            Assert.Equal("Bye.", ui.dialogue.npcSubtitle.line.text);
            PressContinue();   // a line coloured from its start pages the same
            Engine.Frames(300);
            // The third line wraps the same text in a colour tag. Its first page is the opening
            // tag followed by the same page1.
            Assert.Equal("<color=#f00>" + page1, ui.dialogue.npcSubtitle.line.text);
        }
        [Fact]
        public void Tutorial_window_dims_its_continue_button_for_choices_and_takes_the_new_language_font()
        {
            var controller = Game(GameManager.States.InGameCutscene);
            var ui = Window<CSUITutorialDialogue>();
            controller.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Tutorial);
            var db = Database("Tutorial");
            var c = Conversation(db, 96, "Tutorial/Sign");
            Entry(c, 1, 2, "Press E to read signs.", 0);
            Entry(c, 2, 1, "Got it", 1);
            Entry(c, 3, 1, "Again", 1);
            DialogueManager.AddDatabase(db);

            DialogueManager.StartConversation("Tutorial/Sign");
            Engine.Frame();
            // One frame in, the continue button is still faded. After 40 frames it is fully
            // opaque.
            Assert.True(ui.continueButton.canvasRenderer.GetAlpha() < 1f);      // hidden while the line types
            Engine.Frames(40);
            Assert.Equal(1f, ui.continueButton.canvasRenderer.GetAlpha());
            PressContinue();
            Engine.Frames(40);
            // Once the two choices are shown, the continue button is tinted gray.
            Assert.Equal(Color.gray, ui.continueButton.canvasRenderer.GetColor());

            var pixel = new Font("Pixel");
            Engine.Assets["Fonts/Pixel"] = pixel;
            // After the language changes to es, the font registered at Fonts/Pixel is applied to
            // both the subtitle line and the response button template.
            GameManager.SettingsController.Language = "es";
            Assert.Same(pixel, ui.dialogue.npcSubtitle.line.font);
            Assert.Same(pixel, ui.dialogue.responseMenu.buttonTemplate.label.font);
        }
    }
}
