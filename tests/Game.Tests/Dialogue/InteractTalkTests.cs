/*
 * Boots the game into play and checks two ways a conversation with a built Kevin NPC starts: the
 * player's Interact press through the proximity selector, and an OnTriggerEnter talk zone. It also
 * checks how the player behaves while the conversation runs. The player must turn toward the
 * speaker, switch the talking animator layer on for his own lines, and drop it when the
 * conversation stops.
 */
using CrossingSouls;
using CrossingSouls.Entity;
using CrossingSouls.Player;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static Tests.Dialogue.DialogueKit;
using static Tests.Start.StartTests;
using static Parts;

namespace Tests.Dialogue
{
    /// <summary>Talking by the Interact press (CSProximitySelector) and the player's turn and talk (CSPlayerEvents), booted.</summary>
    public class InteractTalkTests : EngineTest
    {
        /// <summary>The booted game, in play (the hero's interactive area holds the dialogue parts), and Kevin's conversation.</summary>
        static CharacterManager Play()
        {
            Save.SaveKit.Boot();
            NewGameToPlaying();
            // Sixty frames let the new game settle in play before Kevin's database is added beside
            // the game's own.
            Engine.Frames(60);
            var db = Database("Town");
            var c = Conversation(db, 90, "Kevin/Talk");
            Entry(c, 1, 2, "Hi there!", 0);
            Entry(c, 2, 1, "Hi Kevin.", 1);
            DialogueManager.AddDatabase(db);
            return PlayerManager.Instance.ActiveCharacter;
        }

        /// <summary>Kevin as a scene holds him: world position, controller, body collider, and his talk part (usable, trigger).</summary>
        static CSConversationTrigger Kevin(Vector2 at, bool talkZone)
        {
            var go = new GameObject("Kevin");
            // The object stays inactive while its parts are added, so the components start up
            // together only when it is activated at the end.
            go.SetActive(false);
            go.transform.position = at;
            Child(go, "Shadow");
            Child(go, "Sprite");
            go.AddComponent<ObjectWorldPosition>();
            go.AddComponent<NPCController>();
            // The body collider is solid, while the optional talk zone is a 2x2 trigger. Without
            // the zone, only the Interact selector can find Kevin.
            Child(go, "Body").AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
            var talk = Child(go, "Talk");
            if (talkZone)
            {
                var zone = talk.AddComponent<BoxCollider2D>();
                zone.isTrigger = true;
                zone.size = new Vector2(2f, 2f);
            }
            var trigger = talk.AddComponent<CSConversationTrigger>();
            trigger.conversation = "Kevin/Talk";
            trigger.dialogueType = DialogueSelector.DialogueUIType.Cutscene;
            talk.AddComponent<CSUsable>().databaseName = "Kevin";
            go.SetActive(true);
            return trigger;
        }

        [Fact]
        public void Pressing_interact_next_to_an_npc_talks_to_him_through_his_controller()
        {
            var chris = Play();
            var area = chris.Parent.InteractiveArea.transform;
            // Six units to the right puts him out of the interactive area's reach for the first
            // press.
            var kevin = Kevin((Vector2)area.position + new Vector2(6f, 0f), false);  // no talk zone: only the selector reaches him
            Engine.Frames(2);
            Interact();
            Assert.False(DialogueManager.IsConversationActive);                      // nobody in reach

            // The trigger sits on the Talk child, so its parent is moved; 0.7 units is within
            // reach.
            kevin.transform.parent.position = area.position + new Vector3(0.7f, 0f, 0f);
            Engine.Frames(2);
            Interact();
            Assert.True(DialogueManager.IsConversationActive);
            Assert.Same(kevin.transform, DialogueManager.CurrentConversant);
            // The conversation actor is the interactive area rather than the character, and the
            // Character Lua variable holds the active hero's name.
            Assert.Same(area, DialogueManager.CurrentActor);
            Assert.Equal("Chris", DialogueLua.GetVariable("Character").asString);
            Assert.Equal(GameManager.States.Dialogue, GameManager.State);
        }

        static void Interact() { Press(KeyCode.E); }   // the Interact key, pressed and released

        [Fact]
        public void The_player_turns_to_the_speaker_and_talks_on_his_own_lines()
        {
            var chris = Play();
            var area = chris.Parent.InteractiveArea.transform;
            // Facing right first, so facing left after the trigger fires shows that the player
            // turned.
            chris.Parent.SetLastViewDirection(Vector2.right);
            var kevin = Kevin((Vector2)area.position + new Vector2(-6f, 0f), true);
            kevin.trigger = CSConversationTrigger.DialogueTriggerEventEnum.OnTriggerEnter;
            Engine.Frames(2);

            // Moving Kevin 1.5 units to the left brings the 2x2 zone over the area and fires
            // OnTriggerEnter.
            kevin.transform.parent.position = area.position + new Vector3(-1.5f, 0f, 0f);
            Engine.Frames(2);
            Assert.True(DialogueManager.IsConversationActive);
            Assert.True(chris.Parent.LastViewDirection.x < -0.9f);                   // turned to Kevin
            var animator = chris.CharacterAnimation.Animator;
            // Animator layer 1 is weighted 0 while the NPC speaks and 1 while the player's own
            // line shows.
            Assert.Equal(0f, animator.GetLayerWeight(1));                            // Kevin speaks

            PressContinue();
            GameManager.DialogueSystem.GetComponent<DialogueSelector>().cutscene.GetComponent<CSUIDialogue>().dialogue.responseMenu.instantiatedButtons[0]
                .GetComponent<UnityEngine.UI.Button>().onClick.Invoke();             // Chris's own line
            Assert.Equal(1f, animator.GetLayerWeight(1));
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Talking"));

            // Stopping the conversation directly must drop the talk layer and return the player to
            // Idle.
            DialogueManager.StopConversation();
            Assert.Equal(0f, animator.GetLayerWeight(1));
            Assert.True(animator.GetBool("Idle"));
        }
    }
}
