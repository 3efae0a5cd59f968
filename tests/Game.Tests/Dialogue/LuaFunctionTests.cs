/*
 * Checks the game methods that LuaRegisterFunctionsManager exposes to Lua, by running
 * conversations whose entries call them in scripts or conditions. Each test builds its own
 * database and starts the conversation in the cutscene window. It steps the conversation with
 * PressContinue and reads the effect on the player party, on the inventory, or in the engine log.
 * Calls with bad names are expected to log errors.
 */
using System.Collections.Generic;
using CrossingSouls.Core;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.HUD;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static Tests.Dialogue.DialogueKit;

namespace Tests.Dialogue
{
    /// <summary>The game's methods that LuaRegisterFunctionsManager makes Lua functions, called from a conversation's Lua.</summary>
    public class LuaFunctionTests : EngineTest
    {
        [Fact]
        public void Conversation_script_calls_the_registered_character_skill_function_until_unregistered()
        {
            var controller = Game(GameManager.States.InGameCutscene);
            // The Hero helper builds the party, so the Living Chris exists for the skill calls.
            var chris = Save.SaveKit.Hero(Vector2.one).ActiveCharacter;       // the host's party
            var functions = controller.GetComponent<LuaRegisterFunctionsManager>();
            // Registration comes before the conversation starts. After Unregistration, the same
            // script no longer changes canAttack.
            functions.Registration();
            var ui = Window<CSUICutsceneDialogue>();
            DialogueManager.UseDialogueUI(ui.gameObject);
            var db = Database("Skills");
            var c = Conversation(db, 70, "Skills/Lose");
            Entry(c, 1, 2, "No more fighting.", 0).userScript = "SetCharacterSkills(\"Living\", \"Chris\", \"canAttack\", false)";
            Entry(c, 2, 2, "Nor dodging.", 1).userScript = "SetCharacterSkills(\"Living\", \"Chris\", \"canDance\", false); SetCharacterSkills(\"Duat\", \"Nobody\", \"canEvade\", false)";
            DialogueManager.AddDatabase(db);
            var logs = Logs();

            DialogueManager.StartConversation("Skills/Lose");
            // The first line's script has already run here, with no frame stepped after
            // StartConversation.
            Assert.False(chris.canAttack);
            PressContinue();
            PressContinue();
            Assert.Contains(logs, l => l.StartsWith("Error") && l.Contains("canDance"));
            // The second line's two bad calls each log an error: one names the unknown skill
            // canDance, and the other carries 0x00003.
            Assert.Contains(logs, l => l.StartsWith("Error") && l.Contains("0x00003"));

            // canAttack is set back by hand, so the second run can show that the function no
            // longer acts.
            chris.canAttack = true;
            functions.Unregistration();
            DialogueManager.StartConversation("Skills/Lose");
            Assert.True(chris.canAttack);
        }

        /// <summary>Starts a conversation of the given NPC lines (each linked from START, first valid one spoken), in its own database.</summary>
        static CSUIDialogue Talk(int id, params (string text, string condition, string script)[] lines)
        {
            var ui = Window<CSUICutsceneDialogue>();
            DialogueManager.UseDialogueUI(ui.gameObject);
            var db = Database("Lua " + id);
            var c = Conversation(db, id, "Lua/" + id);
            // Entries take ids 1, 2, … in order, all linked from START. For example, with lines
            // (A, B), entry 1 is A and entry 2 is B, and the first whose condition passes is
            // spoken.
            for (int i = 0; i < lines.Length; i++)
            {
                var e = Entry(c, i + 1, 2, lines[i].text, 0);
                e.conditionsString = lines[i].condition;
                e.userScript = lines[i].script;
            }
            DialogueManager.AddDatabase(db);
            DialogueManager.StartConversation("Lua/" + id);
            // Thirty frames let the chosen line show before the window is returned.
            Engine.Frames(30);
            return ui;
        }

        [Fact]
        public void HasItem_in_a_line_condition_tells_whether_the_inventory_holds_the_item()
        {
            Tests.Start.StartTests.NewGame();
            var bat = ScriptableObject.CreateInstance<Item>();
            bat.name = "Bat";
            bat.nameCode = "_Bat";
            bat.itemPosition = new ItemPosition(ItemPosition.TabsEnum.Inventary, 1);
            // The item is registered under the same path that HasItem is given, so the Lua
            // function can find it by that path.
            Engine.Assets["Inventory Items/Bat"] = bat;
            var lines = new[] { ("Nice bat.", "HasItem(\"Inventory Items/Bat\")", ""), ("Get a bat.", "", "") };

            // With the bat absent, the first line's condition fails and the unconditioned second
            // line is spoken.
            Assert.Equal("Get a bat.", Talk(80, lines).dialogue.npcSubtitle.line.text);
            PressContinue();
            // A fresh Talk with a new id and database starts the conversation again, so the
            // condition is tested once more after the bat is added.
            GUIController.InventaryController.AddItem(bat, 1);
            Assert.Equal("Nice bat.", Talk(81, lines).dialogue.npcSubtitle.line.text);
        }

        [Fact]
        public void Available_character_functions_add_and_remove_a_hero_of_the_party_and_log_unknown_names()
        {
            Tests.Start.StartTests.NewGame();
            var living = PlayerManager.Instance.LivingCharacters.AvailableCharacters;
            var logs = Logs();

            // Nobody is not a hero name, so that call is expected to log an error while Matt is
            // added.
            Talk(83, ("Matt joins.", "", "AddAvailableCharacter(\"Living\", \"Matt\"); AddAvailableCharacter(\"Living\", \"Nobody\")"));
            Assert.Contains(living, c => c.CharacterName == CharacterNames.Matt);
            PressContinue();
            Talk(84, ("Matt leaves.", "", "RemoveAvailableCharacter(\"Living\", \"Matt\"); RemoveAvailableCharacter(\"Nowhere\", \"Matt\")"));
            Assert.DoesNotContain(living, c => c.CharacterName == CharacterNames.Matt);
            // The log list has gathered every message since Logs was called, so both failed calls
            // from the two conversations are checked here at the end.
            Assert.Contains(logs, l => l.StartsWith("Error") && l.Contains("0x00002") && l.Contains("Nobody"));
            Assert.Contains(logs, l => l.StartsWith("Error") && l.Contains("0x00003") && l.Contains("Nowhere"));
        }
    }
}
