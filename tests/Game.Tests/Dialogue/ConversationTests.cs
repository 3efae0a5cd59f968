/*
 * Runs a conversation built in code through the cutscene dialogue window and checks each step the
 * player sees. It covers the NPC line and portrait name, the response timeout set by the line's
 * sequence, and the choices filtered by Lua conditions. It also checks the chosen answer's Lua
 * script, the closing line, and the conversation's Count field after it ends.
 */
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Dialogue.DialogueKit;

namespace Tests.Dialogue
{
    public class ConversationTests : EngineTest
    {
        /// <summary>
        /// Reads the label of each response button in use; null slots in instantiatedButtons are
        /// skipped.
        /// </summary>
        static string[] Buttons(CSUIDialogue ui)
        {
            return ui.dialogue.responseMenu.instantiatedButtons.Where(b => b != null)
                .Select(b => b.GetComponent<UnityUIResponseButton>().Text).ToArray();
        }

        [Fact]
        public void Conversation_in_the_cutscene_window_shows_lines_offers_choices_runs_lua_and_sequence()
        {
            var controller = Game(GameManager.States.InGameCutscene);
            var ui = Window<CSUICutsceneDialogue>();
            controller.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Cutscene);

            var db = Database("Test");
            var c = Conversation(db, 7, "Test/Talk");
            Entry(c, 1, 2, "Hello there.", 0).Sequence = "SetTimeout(5)";
            var yes = Entry(c, 2, 1, "Yes", 1);
            yes.conditionsString = "Variable[\"Mood\"] == \"good\"";
            yes.userScript = "Variable[\"Answer\"] = \"yes\"";
            Entry(c, 3, 1, "No", 1).userScript = "Variable[\"Answer\"] = \"no\"";
            // With Mood set to good, Maybe's condition fails, so only Yes and No are offered. Bye
            // is linked from both answers, so either one leads to it.
            Entry(c, 4, 1, "Maybe", 1).conditionsString = "Variable[\"Mood\"] == \"bad\"";
            Entry(c, 5, 2, "Bye.", 2, 3);
            DialogueManager.AddDatabase(db);
            DialogueLua.SetVariable("Mood", "good");

            DialogueManager.StartConversation("Test/Talk");
            Engine.Frames(3);

            Assert.True(DialogueManager.IsConversationActive);
            Assert.Equal("Hello there.", ui.dialogue.npcSubtitle.line.text);
            Assert.Equal("Kevin", ui.dialogue.npcSubtitle.portraitName.text);
            // The line's SetTimeout(5) sequence command is what sets the response timeout read
            // here.
            Assert.Equal(5f, DialogueManager.DisplaySettings.inputSettings.responseTimeout);

            PressContinue();
            Assert.Equal(new[] { "Yes", "No" }, Buttons(ui));

            // Index 1 is No, the second button in the order checked above, so its script sets
            // Answer to no.
            ui.dialogue.responseMenu.instantiatedButtons[1].GetComponent<Button>().onClick.Invoke();
            Assert.Equal("no", DialogueLua.GetVariable("Answer").asString);
            PressContinue();                                    // past the player's own line
            Engine.Frames(3);
            Assert.Equal("Bye.", ui.dialogue.npcSubtitle.line.text);

            PressContinue();
            Assert.False(DialogueManager.IsConversationActive);
            // Count starts at 0 in the builder, so one finished run makes it 1; it is read back
            // from Lua by conversation id 7.
            Assert.Equal(1, DialogueLua.GetConversationField(7, "Count").asInt);
            Assert.Equal(GameManager.States.InGameCutscene, GameManager.State);
        }
    }
}
