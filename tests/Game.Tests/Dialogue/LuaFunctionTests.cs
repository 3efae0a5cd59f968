using System.Collections.Generic;
using CrossingSouls.GUI;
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
        /// <summary>The party as far as the character-skill functions look: the living RealmPlayer with Chris available.</summary>
        static CharacterManager Party()
        {
            var pmGo = new GameObject("PlayerManager");
            var pm = pmGo.AddComponent<PlayerManager>();
            pm.enabled = false;
            var living = new GameObject("Living");
            living.transform.SetParent(pmGo.transform);
            var rp = living.AddComponent<RealmPlayer>();
            rp.enabled = false;
            var chris = new GameObject("Chris");
            chris.transform.SetParent(living.transform);
            var ch = chris.AddComponent<CharacterManager>();
            Set(ch, "name", CharacterNames.Chris);
            ch.canAttack = true;
            Set(rp, "_availableCharacters", new List<CharacterManager> { ch });
            Set(pm, "_livingCharacters", rp);
            return ch;
        }

        [Fact]
        public void Conversation_script_calls_the_registered_character_skill_function_until_unregistered()
        {
            var controller = Game(GameManager.States.InGameCutscene);
            new GameObject("GUI").AddComponent<GUIController>();
            var chris = Party();
            var functions = controller.GetComponent<LuaRegisterFunctionsManager>();
            functions.Registration();
            var ui = Window<CSUIDialogue>("Cutscene UI");
            DialogueManager.UseDialogueUI(ui.gameObject);
            var db = Database("Skills");
            var c = Conversation(db, 70, "Skills/Lose");
            Entry(c, 1, 2, "No more fighting.", 0).userScript = "SetCharacterSkills(\"Living\", \"Chris\", \"canAttack\", false)";
            Entry(c, 2, 2, "Nor dodging.", 1).userScript = "SetCharacterSkills(\"Living\", \"Chris\", \"canDance\", false); SetCharacterSkills(\"Duat\", \"Nobody\", \"canEvade\", false)";
            DialogueManager.AddDatabase(db);
            var logs = Logs();

            DialogueManager.StartConversation("Skills/Lose");
            Assert.False(chris.canAttack);
            PressContinue();
            PressContinue();
            Assert.Contains(logs, l => l.StartsWith("Error") && l.Contains("canDance"));
            Assert.Contains(logs, l => l.StartsWith("Error") && l.Contains("0x00003"));

            chris.canAttack = true;
            functions.Unregistration();
            DialogueManager.StartConversation("Skills/Lose");
            Assert.True(chris.canAttack);
        }
    }
}
