/*
 * Covers talking to NPCs: the bubble window placed over its speaker and followed by the camera,
 * and a talk zone that will not start its conversation for an airborne hero or while the game is
 * not in play. Npc builds the hierarchy a scene gives an NPC. State forces a StateBehaviour into a
 * given state through reflection, so the tests can set the hero's and the game manager's states
 * without playing up to them.
 */
using System.Reflection;
using CrossingSouls;
using CrossingSouls.Player;
using MonsterLove.StateMachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static Tests.Dialogue.DialogueKit;
using static Parts;

namespace Tests.Dialogue
{
    /// <summary>Talking to NPCs: the bubble window over the speaker, and the talk zone's conditions (the host's hero).</summary>
    public class TalkTests : EngineTest
    {
        /// <summary>
        /// When the behaviour is not yet initialised, this runs its non-public generic Initialize
        /// with the enum's type. The state is then written straight into the StateEngine's _current
        /// field.
        /// </summary>
        static void State(StateBehaviour behaviour, System.Enum state)
        {
            if (!behaviour.IsInitialize)
                typeof(StateBehaviour).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic)
                    .MakeGenericMethod(state.GetType()).Invoke(behaviour, null);
            Set(behaviour.GetComponent<StateEngine>(), "_current", state);
        }

        /// <summary>An NPC as a scene holds it: world position, a talk zone with its conversation trigger and usable.</summary>
        static CSConversationTrigger Npc(string name, Vector2 at, string conversation)
        {
            // Built inactive, so the position, children and trigger settings are all in place
            // before its components enable.
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            Child(go, "Shadow");
            Child(go, "Sprite");
            go.AddComponent<ObjectWorldPosition>();
            var zone = Child(go, "Talk");
            // A 2 by 2 trigger box. The tests put the hero at x 2 to enter the zone of an NPC at x
            // 3, and at x -5 to stand outside it.
            var box = zone.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(2f, 2f);
            var trigger = zone.AddComponent<CSConversationTrigger>();
            trigger.conversation = conversation;
            trigger.dialogueType = DialogueSelector.DialogueUIType.Cutscene;
            var usable = zone.AddComponent<CSUsable>();
            // The usable's database name is the NPC's name, so it matches the actor of that name.
            usable.databaseName = name;
            go.SetActive(true);
            return trigger;
        }

        [Fact]
        public void Bubble_window_sits_over_the_speaker_with_its_name_and_is_a_camera_target_until_it_closes()
        {
            var controller = Game(GameManager.States.InGameCutscene);
            // A tagged main camera carrying ProCamera2D lets the test watch the bubble panel being
            // added to and removed from the camera targets.
            var cameraGo = new GameObject("Main Camera");
            cameraGo.tag = "MainCamera";
            cameraGo.AddComponent<Camera>();
            var proCamera = cameraGo.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
            var ui = Window<CSUIBubbleDialogue>();
            controller.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Bubble);
            var db = Database("Street");
            var c = Conversation(db, 91, "Kevin/Bubble");
            Entry(c, 1, 2, "Nice bike.", 0);
            DialogueManager.AddDatabase(db);

            Tests.Hero.HeroWorld.Map();
            var chris = Tests.Hero.HeroWorld.Hero(new Vector2(-5f, 0f));
            var kevin = Npc("Kevin", new Vector2(3f, 0f), "Kevin/Bubble");
            kevin.GetComponent<CSUsable>().overrideName = "Kevin Jr.";
            var notification = Child(kevin.gameObject, "Notification");
            // The bubble's position follows this Notification child. Its world x is 3 + 0.013 =
            // 3.013.
            notification.transform.localPosition = new Vector3(0.013f, 1.251f, 0f);
            Engine.Frames(2);

            DialogueManager.StartConversation("Kevin/Bubble", chris.Parent.InteractiveArea.transform, kevin.transform);
            Engine.Frames(3);
            Assert.Equal("Kevin Jr.", ui.dialogue.npcSubtitle.portraitName.text);
            // Snapping to 0.04: 3.013 / 0.04 = 75.3 gives 75 × 0.04 = 3.00, and 1.251 / 0.04 =
            // 31.275 gives 31 × 0.04 = 1.24.
            Vector3 at = ui.dialogue.panel.rectTransform.position;
            Assert.Equal(3.0f, at.x, 3);                                   // 3.013 snapped to 0.04
            Assert.Equal(1.24f, at.y, 3);                                  // 1.251 snapped to 0.04
            Assert.Contains(proCamera.CameraTargets, t => t.TargetTransform == ui.dialogue.panel.transform);

            PressContinue();
            Assert.False(DialogueManager.IsConversationActive);
            Assert.Contains(proCamera.CameraTargets, t => t.TargetTransform == ui.dialogue.panel.transform);   // leaves over 0.35 s
            Engine.Frames(30);
            Assert.DoesNotContain(proCamera.CameraTargets, t => t.TargetTransform == ui.dialogue.panel.transform);
        }
        [Fact]
        public void Zone_ignores_an_airborne_player_and_a_game_not_in_play()
        {
            Game(GameManager.States.Playing);
            var db = Database("Town");
            Entry(Conversation(db, 92, "Kevin/Talk"), 1, 2, "Hi there!", 0);
            DialogueManager.AddDatabase(db);
            Tests.Hero.HeroWorld.Map();
            var chris = Tests.Hero.HeroWorld.Hero(new Vector2(-5f, 0f));
            // The trigger fires on entering the zone, so moving the hero into the box should be
            // enough to start the conversation.
            Npc("Kevin", new Vector2(3f, 0f), "Kevin/Talk").trigger = CSConversationTrigger.DialogueTriggerEventEnum.OnTriggerEnter;
            Engine.Frames(2);

            // The hero is forced into the air, then moved into the zone at x 2, and no
            // conversation starts.
            State(chris.CharacterController, CSCharacterController.States.InAir);
            chris.Parent.transform.position = new Vector3(2f, 0f, 0f);
            Engine.Frames(2);
            Assert.False(DialogueManager.IsConversationActive);

            // The hero is first moved out of the zone, so the next move back in counts as a fresh
            // entry. With the hero grounded but the game in a cutscene, the zone must still not
            // start the conversation.
            chris.Parent.transform.position = new Vector3(-5f, 0f, 0f);
            Engine.Frames(2);
            State(chris.CharacterController, CSCharacterController.States.Grounded);
            State(GameManager.Instance, GameManager.States.InGameCutscene);
            chris.Parent.transform.position = new Vector3(2f, 0f, 0f);
            Engine.Frames(2);
            Assert.False(DialogueManager.IsConversationActive);
        }
    }
}
