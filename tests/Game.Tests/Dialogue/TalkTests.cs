using System.Collections.Generic;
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
    /// <summary>Talking to NPCs: the player's proximity selector, the NPC's conversation trigger and usable.</summary>
    public class TalkTests : EngineTest
    {
        static void State(StateBehaviour behaviour, System.Enum state)
        {
            if (!behaviour.IsInitialize)
                typeof(StateBehaviour).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic)
                    .MakeGenericMethod(state.GetType()).Invoke(behaviour, null);
            Set(behaviour.GetComponent<StateEngine>(), "_current", state);
        }

        /// <summary>
        /// The hero as PlayerManager.Init leaves it, only the parts talking reaches: the living RealmPlayer (world
        /// position, interactive area with the proximity selector, body) and Chris, grounded, idle and alive.
        /// </summary>
        static CharacterManager Hero(Vector2 at)
        {
            LayerMask.SetLayerName(9, "InteractiveArea");
            var pmGo = new GameObject("PlayerManager");
            var pm = pmGo.AddComponent<PlayerManager>();
            pm.enabled = false;
            var living = Child(pmGo, "LivingCharacter");
            living.SetActive(false);
            living.transform.position = at;
            Child(living, "Shadow");
            Child(living, "Sprite");
            var area = Child(living, "InteractiveArea");
            area.tag = "Player";
            area.layer = 9;
            var box = area.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.5f, 0.5f);
            area.AddComponent<Rigidbody2D>().gravityScale = 0f;
            area.AddComponent<CSProximitySelector>();
            var body = Child(living, "Body");
            body.SetActive(false);
            var pwp = living.AddComponent<PlayerWorldPosition>();
            var rp = living.AddComponent<RealmPlayer>();
            rp.enabled = false;
            rp.Realm = Realms.Living;
            Set(rp, "PlayerWorldPosition", pwp);
            Set(rp, "InteractiveArea", box);
            Set(rp, "CSRigidbody", body.AddComponent<CSRigidbody>());
            Set(rp, "Collider", body.AddComponent<CircleCollider2D>());

            var chGo = Child(living, "Chris");
            var ch = chGo.AddComponent<CharacterManager>();
            Set(ch, "name", CharacterNames.Chris);
            Child(chGo, "Sprite");
            var animator = chGo.AddComponent<Animator>();
            var states = new RuntimeAnimatorController();
            states.AddState("Idle");
            states.AddState("Empty", layer: 1);
            states.AddState("Talking", layer: 1);
            animator.runtimeAnimatorController = states;
            var anim = chGo.AddComponent<ChrisAnimation>();
            anim.enabled = false;
            var move = Child(chGo, "Controller").AddComponent<ChrisController>();
            move.enabled = false;
            var combat = Child(chGo, "Combat").AddComponent<CharacterCombat>();
            var health = Child(chGo, "Health").AddComponent<CharacterHealth>();
            var damage = Child(health.gameObject, "DamageArea").AddComponent<CharacterDamage>();
            health.enabled = damage.enabled = false;
            foreach (object part in new object[] { anim, move, combat, damage })
            {
                Set(part, "_characterManager", ch);
                if (!(part is CharacterCombat)) Set(part, "_realmPlayer", rp);
            }
            Set(move, "_playerWorldPosition", pwp);
            Set(ch, "Parent", rp);
            Set(ch, "CharacterController", move);
            Set(ch, "CharacterCombat", combat);
            Set(ch, "CharacterHealth", health);
            Set(ch, "CharacterDamage", damage);
            Set(ch, "CharacterAnimation", anim);
            Set(rp, "_availableCharacters", new List<CharacterManager> { ch });
            Set(pm, "_livingCharacters", rp);
            Set(pm, "_activeCharacter", ch);
            State(move, CSCharacterController.States.Grounded);
            living.SetActive(true);
            return ch;
        }

        /// <summary>An NPC as a scene holds it: world position, a talk zone with its conversation trigger and usable.</summary>
        static CSConversationTrigger Npc(string name, Vector2 at, string conversation)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            Child(go, "Shadow");
            Child(go, "Sprite");
            go.AddComponent<ObjectWorldPosition>();
            var zone = Child(go, "Talk");
            var box = zone.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(2f, 2f);
            var trigger = zone.AddComponent<CSConversationTrigger>();
            trigger.conversation = conversation;
            trigger.dialogueType = DialogueSelector.DialogueUIType.Cutscene;
            var usable = zone.AddComponent<CSUsable>();
            usable.databaseName = name;
            go.SetActive(true);
            return trigger;
        }

        [Fact]
        public void Walking_into_an_npc_zone_starts_its_conversation_the_player_turns_and_talks()
        {
            var controller = Game(GameManager.States.Playing);
            var ui = Window<CSUICutsceneDialogue>();
            controller.GetComponent<DialogueSelector>().cutscene = ui.gameObject;
            var db = Database("Town");
            var c = Conversation(db, 90, "Kevin/Talk");
            Entry(c, 1, 2, "Hi there!", 0);
            Entry(c, 2, 1, "Hi Kevin.", 1);
            DialogueManager.AddDatabase(db);

            var chris = Hero(new Vector2(-5f, 0f));
            var kevin = Npc("Kevin", new Vector2(3f, 0f), "Kevin/Talk");
            kevin.trigger = CSConversationTrigger.DialogueTriggerEventEnum.OnTriggerEnter;
            var started = new List<Transform>();
            kevin.OnConversationStartEvent += t => started.Add(t);
            Engine.Frames(2);
            Assert.False(DialogueManager.IsConversationActive);

            chris.Parent.transform.position = new Vector3(2f, 0f, 0f);
            Engine.Frames(2);
            Assert.True(DialogueManager.IsConversationActive);
            Assert.Same(kevin.transform, DialogueManager.CurrentConversant);
            Assert.Equal("Chris", DialogueLua.GetVariable("Character").asString);
            Assert.Equal(GameManager.States.Dialogue, GameManager.State);
            Assert.Equal(new[] { chris.Parent.InteractiveArea.transform }, started);
            Assert.True(chris.Parent.LastViewDirection.x > 0.9f);          // turned toward Kevin

            var animator = chris.CharacterAnimation.Animator;
            Assert.Equal(0f, animator.GetLayerWeight(1));                  // Kevin speaks: the talking layer is off
            PressContinue();
            ui.dialogue.responseMenu.instantiatedButtons[0].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();   // the player's own line
            Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("Talking"));
            Assert.Equal(1f, animator.GetLayerWeight(1));
            // (the end of the conversation goes back to Playing, whose Enter needs the HUD and GUI: not built here)
        }
        [Fact]
        public void Bubble_window_sits_over_the_speaker_with_its_name_and_is_a_camera_target_until_it_closes()
        {
            var controller = Game(GameManager.States.InGameCutscene);
            var cameraGo = new GameObject("Main Camera");
            cameraGo.tag = "MainCamera";
            cameraGo.AddComponent<Camera>();
            var proCamera = cameraGo.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
            var ui = Window<CSUIBubbleDialogue>();
            var selector = controller.GetComponent<DialogueSelector>();
            selector.bubble = ui.gameObject;
            selector.Select(DialogueSelector.DialogueUIType.Bubble);
            var db = Database("Street");
            var c = Conversation(db, 91, "Kevin/Bubble");
            Entry(c, 1, 2, "Nice bike.", 0);
            DialogueManager.AddDatabase(db);

            var chris = Hero(new Vector2(-5f, 0f));
            var kevin = Npc("Kevin", new Vector2(3f, 0f), "Kevin/Bubble");
            kevin.GetComponent<CSUsable>().overrideName = "Kevin Jr.";
            var notification = Child(kevin.gameObject, "Notification");
            notification.transform.localPosition = new Vector3(0.013f, 1.251f, 0f);
            Engine.Frames(2);

            DialogueManager.StartConversation("Kevin/Bubble", chris.Parent.InteractiveArea.transform, kevin.transform);
            Engine.Frames(3);
            Assert.Equal("Kevin Jr.", ui.dialogue.npcSubtitle.portraitName.text);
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
            var controller = Game(GameManager.States.Playing);
            var ui = Window<CSUICutsceneDialogue>();
            controller.GetComponent<DialogueSelector>().cutscene = ui.gameObject;
            var db = Database("Town");
            Entry(Conversation(db, 92, "Kevin/Talk"), 1, 2, "Hi there!", 0);
            DialogueManager.AddDatabase(db);
            var chris = Hero(new Vector2(-5f, 0f));
            Npc("Kevin", new Vector2(3f, 0f), "Kevin/Talk").trigger = CSConversationTrigger.DialogueTriggerEventEnum.OnTriggerEnter;
            Engine.Frames(2);

            State(chris.CharacterController, CSCharacterController.States.InAir);
            chris.Parent.transform.position = new Vector3(2f, 0f, 0f);
            Engine.Frames(2);
            Assert.False(DialogueManager.IsConversationActive);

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
