/*
 * Builds small character scenes in the engine test host and checks how the character animation
 * components drive their animators. Character assembles a character hierarchy with a two-layer
 * animator, a trigger area and the chosen controller and animation types, and returns the
 * animation. Talk starts a two-line bubble conversation whose lines carry SetViewDirection
 * sequences. The tests then run frames or press continue and read animator parameters, layer
 * weights and isFacingLeft. The last test builds the same scene twice around a scene save, which
 * shows which look state the save carries across.
 */
using CrossingSouls;
using CrossingSouls.Entity;
using PixelCrushers.DialogueSystem;
using Tests.Dialogue;
using Tests.Save;
using UnityEngine;
using Xunit;
using static Tests.Dialogue.DialogueKit;

namespace Tests.Look
{
    /// <summary>Cutscene actors and NPCs: walking and facing on their animator, turning and talking in bubble dialogue, state saved.</summary>
    public class TalkingLookTests : EngineTest
    {
        // (The save keeps its list of scene objects in a static: each test gives its NPC an id of its own.)
        // A character prefab: world position ("Shadow" at its feet, "Sprite"), animator with a talk layer, and the
        // "InteractiveArea" that holds its conversation trigger. Controller and animation of the given kinds.
        static T Character<T>(string name, Vector2 at, System.Type controller, string id = null) where T : EntityAnimation
        {
            // The root stays inactive while every child and component is attached. The final
            // SetActive(true) then enables the components with the whole hierarchy, animator
            // controller and id already in place.
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = at;
            var shadow = new GameObject("Shadow");
            shadow.transform.SetParent(go.transform, false);
            // The shadow sits half a unit below the root. For example, a character placed at (3,
            // 0) has its feet at (3, -0.5).
            shadow.transform.localPosition = new Vector3(0f, -0.5f, 0f);
            new GameObject("Sprite", typeof(SpriteRenderer)).transform.SetParent(go.transform, false);
            var area = new GameObject("InteractiveArea");
            area.transform.SetParent(go.transform, false);
            // The area's collider is a trigger, so it detects overlaps without blocking movement.
            // The conversation trigger is added to that same area object.
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<ObjectWorldPosition>();
            area.AddComponent<CSConversationTrigger>();
            // Layer 0 holds only Idle. Layer 1 holds Empty and Talking, and the tests read that
            // layer through GetLayerWeight(1) and GetCurrentAnimatorStateInfo(1).
            var states = new RuntimeAnimatorController();
            states.AddState("Idle");
            states.AddState("Empty", layer: 1);
            states.AddState("Talking", layer: 1);
            go.AddComponent<Animator>().runtimeAnimatorController = states;
            // The controller type is added before the animation component T, so T is added to an
            // object that already has its controller.
            go.AddComponent(controller);
            var anim = go.AddComponent<T>();
            // The id is written into the private field by reflection before activation. With no
            // id, the component keeps whatever value it starts with.
            if (id != null) Inspector.Set(anim, "_uniqueID", id);
            go.SetActive(true);
            return anim;
        }

        // A bubble conversation (the booted game's window) between the two.
        static void Talk(Transform actor, Transform conversant)
        {
            // The bubble UI is chosen on the DialogueManager's own selector, so these lines appear
            // in the booted game's bubble window and not in a test window.
            DialogueManager.Instance.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Bubble);
            var db = Database("Street");
            db.actors.Add(new Actor(3, "Joe", false));
            var c = Conversation(db, 95, "Librarian/Bike");
            // Actor 3 is the "Joe" actor added just above, and it is set both on the conversation
            // and on its first entry.
            c.ActorID = c.dialogueEntries[0].ActorID = 3;
            var said = Entry(c, 1, 2, "Nice bike.", 0);
            said.ConversantID = 3;
            // Each line's sequence turns one character, named by its actor name. This first line
            // turns Joe down, which the first test reads as a VerticalAxis of -1.
            said.Sequence = "SetViewDirection(Down, Joe)";
            var answer = Entry(c, 2, 3, "Thanks.", 1);
            answer.ConversantID = 2;
            answer.Sequence = "SetViewDirection(UpRight, Librarian)";
            DialogueManager.AddDatabase(db);
            // The two interactive-area transforms are passed as actor and conversant, so each
            // speaker is found through its trigger child rather than its root.
            DialogueManager.StartConversation("Librarian/Bike", actor, conversant);
            // Three frames let the conversation start and show its first line before the caller
            // asserts anything.
            Engine.Frames(3);
        }

        [Fact]
        public void InBubbleDialogueEachTurnsToTheOtherTalksOnItsLineAndTurnsAsTheSequenceSays()
        {
            Start.StartTests.NewGame(); // the bubble window places itself by the hero
            var joe = Character<ActorAnimation>("Joe", new Vector2(0f, 0f), typeof(ActorController));
            var librarian = Character<NPCAnimation>("Librarian", new Vector2(3f, 0f), typeof(NPCController), "look-librarian-1");
            // One frame lets both new characters run their first update before the conversation
            // starts.
            Engine.Frame();

            Talk(joe.InteractiveAreaTransform, librarian.InteractiveAreaTransform);
            // The librarian speaks, facing Joe; Joe listens; the line's sequence turns Joe down.
            Assert.True(librarian.Animator.GetBool("Talking"));
            // The librarian stands at x = 3 and Joe at x = 0, so facing Joe means facing left.
            Assert.True(librarian.isFacingLeft);
            // While Joe only listens, his talk layer's weight stays at 0 and his base layer stays
            // on Idle.
            Assert.Equal(0f, joe.Animator.GetLayerWeight(1));
            Assert.True(joe.Animator.GetBool("Idle"));
            Assert.Equal(-1f, joe.Animator.GetFloat("VerticalAxis"));

            PressContinue(); // Joe speaks, facing the librarian, on the talk layer; the librarian is turned up-right
            Engine.Frame();
            Assert.Equal(1f, joe.Animator.GetLayerWeight(1));
            Assert.True(joe.Animator.GetCurrentAnimatorStateInfo(1).IsName("Talking"));
            // Joe is left of the librarian, so facing her gives a positive HorizontalAxis, checked
            // here as above 0.9.
            Assert.True(joe.Animator.GetFloat("HorizontalAxis") > 0.9f);
            Assert.False(librarian.Animator.GetBool("Talking"));
            // On the NPC the parameter names contain a space ("Vertical Axis"), unlike the actor's
            // "VerticalAxis". Each assertion uses the name for that kind of character.
            Assert.Equal(1f, librarian.Animator.GetFloat("Vertical Axis"));
            Assert.False(librarian.isFacingLeft);

            PressContinue();
            Assert.False(DialogueManager.IsConversationActive);
            // Once the conversation ends, Joe's talk layer drops back to a weight of 0.
            Assert.Equal(0f, joe.Animator.GetLayerWeight(1));
        }

        [Fact]
        public void AnNpcWalksOnItsAnimatorAndIgnoresDialogueShownInAnotherWindow()
        {
            // The game is put in the in-game cutscene state, the state in which the cutscene would
            // move the NPC.
            Game(GameManager.States.InGameCutscene);
            var joe = Character<ActorAnimation>("Joe", new Vector2(0f, 0f), typeof(ActorController));
            var librarian = Character<NPCAnimation>("Librarian", new Vector2(3f, 0f), typeof(NPCController), "look-librarian-2");
            int clipEvents = 0;
            // The event is created here and counted by a listener, so calling AnimationEvent can
            // be checked to invoke it exactly once.
            librarian.animationEvent = new UnityEngine.Events.UnityEvent();
            librarian.animationEvent.AddListener(() => clipEvents++);
            var npc = (NPCController)librarian.EntityController;
            // A velocity of (-2, 0) is read by its sign: Horizontal Axis becomes -1 (not -2) and
            // the NPC faces left.
            npc.Velocity = new Vector2(-2f, 0f); // the cutscene's MoveTo
            Engine.Frame();
            Assert.True(librarian.Animator.GetBool("Walking"));
            Assert.Equal(-1f, librarian.Animator.GetFloat("Horizontal Axis"));
            Assert.True(librarian.isFacingLeft);
            // With zero velocity, the next frame clears Walking.
            npc.Velocity = Vector2.zero;
            Engine.Frame();
            Assert.False(librarian.Animator.GetBool("Walking"));
            librarian.AnimationEvent(); // its clip's event
            Assert.Equal(1, clipEvents);

            var ui = Window<CSUICutsceneDialogue>();
            // The cutscene dialogue window is made the active UI in place of the bubble one. The
            // conversation still runs, but neither character switches to talking.
            DialogueManager.UseDialogueUI(ui.gameObject);
            var db = Database("Street");
            Entry(Conversation(db, 96, "Librarian/Plain"), 1, 2, "Hello.", 0);
            DialogueManager.AddDatabase(db);
            DialogueManager.StartConversation("Librarian/Plain", joe.InteractiveAreaTransform, librarian.InteractiveAreaTransform);
            Engine.Frames(3);
            Assert.True(DialogueManager.IsConversationActive);
            Assert.False(librarian.Animator.GetBool("Talking"));
            Assert.Equal(0f, joe.Animator.GetLayerWeight(1));
        }

        [Fact]
        public void AnNpcsFacingAndSpecialBehaviourComeBackWhenItsSceneIsVisitedAgain()
        {
            SaveKit.Managers();
            NPCAnimation npc = null;
            // The lambda rebuilds the scene's objects and the NPC with the same id on each load,
            // and reassigns npc. After the second load, npc therefore refers to the restored
            // instance, not the first one.
            System.Action street = () => { SaveKit.SceneObjects(1); npc = Character<NPCAnimation>("Librarian", Vector2.zero, typeof(NPCController), "look-librarian-3"); };
            SaveKit.Scene("Street", street);
            npc.SetCharacterViewDirection(ViewingDirections3_4.DownLeft); // a cutscene's SetViewDirection
            npc.SetSpecialBehaviour(2);                                   // a scene event's call
            // The scene is saved explicitly after the changes, so the reload below has facing and
            // special behaviour to restore.
            GameManager.SerializedManager.SaveScene_internal("Street", Object.FindObjectOfType<SceneInfo>());

            SaveKit.Scene("Street", street);                              // the scene loader restores it
            // DownLeft is a left-facing direction, so a correct restore shows as isFacingLeft on
            // the new instance.
            Assert.True(npc.isFacingLeft);
            Assert.Equal(2, npc.Animator.GetInteger("SpecialBehaviour"));
        }
    }
}
