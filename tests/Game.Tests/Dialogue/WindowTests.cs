using System;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Dialogue.DialogueKit;

namespace Tests.Dialogue
{
    /// <summary>The other dialogue windows, the per-scene database and the actors' scene transforms.</summary>
    public class WindowTests : EngineTest
    {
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
            var ui = Window<CSUICharlieDialogue>("Charlie UI");
            ui.continueImage = new GameObject("Continue").AddComponent<Image>();
            var selector = controller.GetComponent<DialogueSelector>();
            selector.charlie = ui.gameObject;
            selector.Select(DialogueSelector.DialogueUIType.Charlie);
            DialogueManager.AddDatabase(TwoLines(40, "Charlie/Intro"));
            DialogueManager.AddDatabase(TwoLines(41, "Charlie/Later"));

            int clicks = 0;
            ui.OnClickAction = () => clicks++;
            DialogueManager.StartConversation("Charlie/Intro");
            Engine.Frames(3);
            Assert.Equal("One.", ui.dialogue.npcSubtitle.line.text);
            PressContinue();
            Engine.Frames(3);
            Assert.True(ui.continueImage.gameObject.activeSelf);   // shown once the line is typed
            PressContinue();

            Assert.False(DialogueManager.IsConversationActive);
            Assert.True(DialogueLua.GetVariable("Charlie/Intro").asBool);
            Assert.Equal(1, clicks);

            // a later conversation in the same window does not call the earlier starter's action again
            DialogueManager.StartConversation("Charlie/Later");
            PressContinue();
            PressContinue();
            Assert.False(DialogueManager.IsConversationActive);
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void Scene_database_adds_its_conversations_and_removes_the_other_one()
        {
            var controller = Game(GameManager.States.InGameCutscene);
            var old = TwoLines(50, "Old/Talk");
            DialogueManager.AddDatabase(old);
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
            usable.overrideName = "_kevin";
            npc.SetActive(true);
            var ui = Window<CSUIDialogue>("Cutscene UI");
            DialogueManager.UseDialogueUI(ui.gameObject);
            DialogueManager.AddDatabase(TwoLines(60, "Kevin/Talk"));
            var table = ScriptableObject.CreateInstance<LocalizedTextTable>();
            table.languages.Add("en");
            table.fields.Add(new LocalizedTextTable.LocalizedTextField { name = "_kevin", values = { "Little Kevin" } });
            Engine.Assets["Localization/NPC"] = table;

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
    }
}
