using System;
using MonsterLove.StateMachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Tests.Dialogue
{
    /// <summary>
    /// Builders for the dialogue tests: the host's managers' prefab with its dialogue windows, and a dialogue database
    /// as its asset holds it.
    /// </summary>
    static class DialogueKit
    {
        public static void Set(object target, string name, object value) { Inspector.Set(target, name, value); }

        /// <summary>
        /// The host's managers' prefab (SaveKit's) without its own database, initialised (Init with Initializing), then
        /// put in the given state the way the game enters it, or, for a state whose Enter needs a running game,
        /// as it stands once entered.
        /// </summary>
        public static DialogueSystemController Game(GameManager.States state)
        {
            Save.SaveKit.Managers();
            var controller = DialogueManager.Instance;
            DialogueManager.RemoveDatabase(controller.initialDatabase);   // the tests' databases stand alone
            if (state == GameManager.States.InGameCutscene || state == GameManager.States.MainMenu)
                GameManager.ChangeState(state);
            else
                Set(GameManager.Instance.GetComponent<StateEngine>(), "_current", state);
            return controller;
        }

        /// <summary>The dialogue window of type T that the host's managers' prefab holds under the Dialogue Manager.</summary>
        public static T Window<T>() where T : CSUIDialogue
        {
            return DialogueManager.Instance.GetComponentInChildren<T>(true);
        }

        // --- the dialogue database asset ---

        public static DialogueDatabase Database(string name)
        {
            var db = ScriptableObject.CreateInstance<DialogueDatabase>();
            db.name = name;
            db.actors.Add(new Actor(1, "Player", true));
            db.actors.Add(new Actor(2, "Kevin", false));
            return db;
        }

        /// <summary>A conversation with a START entry (id 0); its Count field is one the game's database gives each conversation.</summary>
        public static Conversation Conversation(DialogueDatabase db, int id, string title)
        {
            var c = new Conversation { id = id };
            c.Name = title;
            c.Title = title;
            c.ActorID = 1;
            c.ConversantID = 2;
            Field.SetValue(c.fields, "Count", "0", FieldType.Number);
            c.dialogueEntries.Add(new DialogueEntry { id = 0, conversationID = id, isRoot = true, fields = { new Field("Actor", "1", FieldType.Actor), new Field("Conversant", "2", FieldType.Actor) } });
            db.conversations.Add(c);
            return c;
        }

        /// <summary>An entry spoken by actor (1 player, 2 NPC), linked from the given entries.</summary>
        public static DialogueEntry Entry(Conversation c, int id, int actor, string text, params int[] from)
        {
            var e = new DialogueEntry { id = id, conversationID = c.id };
            e.ActorID = actor;
            e.ConversantID = actor == 1 ? 2 : 1;
            e.DialogueText = text;
            c.dialogueEntries.Add(e);
            foreach (int f in from) c.GetDialogueEntry(f).outgoingLinks.Add(new Link(c.id, f, c.id, id));
            return e;
        }

        /// <summary>A quest as the database's items hold it.</summary>
        public static void Quest(DialogueDatabase db, int id, string name, string state)
        {
            var q = new Asset(id, name);
            Field.SetValue(q.fields, "State", state);
            Field.SetValue(q.fields, "Is Item", "False", FieldType.Boolean);
            db.items.Add(q);
        }

        /// <summary>What the engine logs from now on (errors and exceptions included).</summary>
        public static System.Collections.Generic.List<string> Logs()
        {
            var logs = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (condition, stack, type) => logs.Add(type + ": " + condition);
            return logs;
        }

        /// <summary>A one-line conversation whose line runs the given sequence; started at once.</summary>
        public static CSUIDialogue Say(string sequence, string title = "Test/Sequence")
        {
            var ui = Window<CSUICutsceneDialogue>();
            DialogueManager.UseDialogueUI(ui.gameObject);
            var db = Database("Sequences");
            var c = Conversation(db, 20, title);
            Entry(c, 1, 2, "Watch this.", 0).Sequence = sequence;
            DialogueManager.AddDatabase(db);
            DialogueManager.StartConversation(title);
            return ui;
        }

        /// <summary>Once the line shown is typed out (the windows type it), presses and releases Continue (Space) over two frames.</summary>
        public static void PressContinue()
        {
            Start.StartTests.RunUntil(() => !Array.Exists(UnityEngine.Object.FindObjectsOfType<UnityUITypewriterEffect>(), t => t.IsPlaying), 5f);
            Start.StartTests.Press(KeyCode.Space);
        }
    }
}
