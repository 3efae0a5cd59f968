/*
 * Boots a new game and hurts both the active hero and a second hero added from the Duat set. It
 * then starts a one-line conversation whose script calls RestoreAllCharactersHealth. Both heroes
 * must be back at their total health, and the active hero's energy must be back at 100.
 */
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static Tests.Dialogue.DialogueKit;
using static Tests.Start.StartTests;

namespace Tests.Dialogue
{
    /// <summary>The Lua function RestoreAllCharactersHealth, run by a conversation's script in the booted game.</summary>
    public class RestoreHealthTests : EngineTest
    {
        [Fact]
        public void A_conversation_script_restores_the_health_of_every_hero_living_and_ghost()
        {
            NewGame();
            Engine.Frames(60);
            var pm = PlayerManager.Instance;
            pm.AddAvailableCharacter("Duat", "Kevin");
            var chris = pm.ActiveCharacter.CharacterHealth;
            var kevin = pm.DuatCharacters.GetCharacter(CharacterNames.Kevin).CharacterHealth;
            // The health values of 2 and 0.5 and the energy drop of 60 make the restore visible.
            // The last assert confirms that 2 was below full health.
            chris.SetCurrentHealth(2f);
            chris.UpdateEnergy(-60f);
            kevin.SetCurrentHealth(0.5f);

            DialogueManager.UseDialogueUI(Window<CSUICutsceneDialogue>().gameObject);
            var db = Database("Nurse");
            var c = Conversation(db, 80, "Nurse/Heal");
            Entry(c, 1, 2, "There you go, good as new.", 0).userScript = "RestoreAllCharactersHealth()";
            DialogueManager.AddDatabase(db);
            DialogueManager.StartConversation("Nurse/Heal");

            // The entry's script runs when the line starts, so the checks need no extra frames
            // while the conversation is still active.
            Assert.True(DialogueManager.IsConversationActive);
            Assert.Equal(chris.TotalHealth, chris.CurrentHealth);
            Assert.Equal(100f, chris.CurrentEnergy);
            Assert.Equal(kevin.TotalHealth, kevin.CurrentHealth);
            Assert.True(chris.TotalHealth > 2f);
        }
    }
}
