// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem): the dialogue manager component and its conversation runner.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// The dialogue manager. It loads its initial database, keeps the loaded ones, and runs one conversation at a
    /// time over the master database through the current dialogue UI.
    /// </summary>
    public class DialogueSystemController : MonoBehaviour
    {
        public DialogueDatabase initialDatabase;
        public DisplaySettings displaySettings = new DisplaySettings();

        [NonSerialized] private DatabaseManager databaseManager;
        [NonSerialized] private IDialogueUI dialogueUI;

        // The active conversation.
        [NonSerialized] private bool conversationActive;
        [NonSerialized] private Conversation conversation;
        [NonSerialized] private IDialogueUI conversationUI;
        [NonSerialized] private Sequencer sequencer;
        [NonSerialized] private ConversationState currentState;
        [NonSerialized] private bool lineShown;
        [NonSerialized] private bool waitingForSequence;
        [NonSerialized] private bool waitingForResponse;
        [NonSerialized] private float responseStartTime;
        [NonSerialized] private float responseTimeout;

        public DatabaseManager DatabaseManager
        {
            get { if (databaseManager == null) databaseManager = new DatabaseManager(); return databaseManager; }
        }

        public DialogueDatabase MasterDatabase { get { return DatabaseManager.MasterDatabase; } }

        /// <summary>The dialogue UI used by the next conversation.</summary>
        public IDialogueUI DialogueUI
        {
            get
            {
                if (IsDestroyed(dialogueUI)) dialogueUI = null;
                if (dialogueUI == null && displaySettings != null && displaySettings.dialogueUI != null)
                    dialogueUI = FindDialogueUI(displaySettings.dialogueUI);
                return dialogueUI;
            }
            set { dialogueUI = value; }
        }

        public bool IsConversationActive { get { return conversationActive; } }
        public ConversationState CurrentConversationState { get { return conversationActive ? currentState : null; } }
        public Transform CurrentActor { get; private set; }
        public Transform CurrentConversant { get; private set; }
        public string LastConversationStarted { get; private set; }
        public int LastConversationID { get; private set; }

        private void Awake()
        {
            // A second controller that awakens while the first is active in the hierarchy is left
            // running alongside it here; the add-on, when its only-one-instance setting is on,
            // destroys the newer manager's GameObject instead.
            DialogueManager.SetInstance(this);
            LoadInitialDatabase();
        }

        private void Start()
        {
            LoadInitialDatabase();
        }

        private void LoadInitialDatabase()
        {
            if (initialDatabase == null) return;
            DatabaseManager.DefaultDatabase = initialDatabase;
            DatabaseManager.Add(initialDatabase);
        }

        public void AddDatabase(DialogueDatabase database) { DatabaseManager.Add(database); }
        public void RemoveDatabase(DialogueDatabase database) { DatabaseManager.Remove(database); }
        public void ResetDatabase(DatabaseResetOptions databaseResetOptions) { DatabaseManager.Reset(databaseResetOptions); }

        /// <summary>Uses the dialogue UI on the object (or its children) for the next conversations.</summary>
        public void UseDialogueUI(GameObject gameObject)
        {
            displaySettings.dialogueUI = gameObject;
            dialogueUI = gameObject != null ? FindDialogueUI(gameObject) : null;
        }

        public UnityEngine.Object LoadAsset(string name)
        {
            return string.IsNullOrEmpty(name) ? null : Resources.Load(name);
        }

        private static IDialogueUI FindDialogueUI(GameObject go)
        {
            var ui = go.GetComponent(typeof(AbstractDialogueUI)) as AbstractDialogueUI;
            if (ui == null) ui = go.GetComponentInChildren(typeof(AbstractDialogueUI), true) as AbstractDialogueUI;
            return ui;
        }

        private static bool IsDestroyed(object o)
        {
            var obj = o as UnityEngine.Object;
            return !ReferenceEquals(obj, null) && obj == null;
        }

        // --- conversations ---

        public void StartConversation(string title) { StartConversation(title, null, null, -1); }
        public void StartConversation(string title, Transform actor) { StartConversation(title, actor, null, -1); }
        public void StartConversation(string title, Transform actor, Transform conversant) { StartConversation(title, actor, conversant, -1); }

        /// <summary>
        /// Starts the conversation at its START entry (or at the given entry): opens the UI, sends
        /// OnConversationStart to the participants and to this object's hierarchy, then plays the first line.
        /// </summary>
        public void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID)
        {
            // A second conversation is always refused while one runs here; the add-on can run
            // several at once when its allow-simultaneous-conversations setting is enabled.
            if (conversationActive)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Conversation '{1}' not started: another conversation is active.", DialogueDebug.Prefix, title));
                return;
            }
            var found = MasterDatabase.GetConversation(title);
            if (found == null)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Conversation '{1}' not found in the loaded databases.", DialogueDebug.Prefix, title));
                return;
            }
            var entry = initialDialogueEntryID >= 0 ? found.GetDialogueEntry(initialDialogueEntryID) : found.GetFirstDialogueEntry();
            if (entry == null)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Conversation '{1}' has no entry {2}.", DialogueDebug.Prefix, title, initialDialogueEntryID));
                return;
            }
            var ui = DialogueUI;
            if (ui == null)
            {
                if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: Conversation '{1}' not started: no dialogue UI.", DialogueDebug.Prefix, title));
                return;
            }

            conversation = found;
            conversationUI = ui;
            LastConversationStarted = title;
            LastConversationID = found.id;
            CurrentActor = actor != null ? actor : FindActorTransform(found.ActorID);
            CurrentConversant = conversant != null ? conversant : FindActorTransform(found.ConversantID);
            conversationActive = true;
            waitingForSequence = waitingForResponse = lineShown = false;
            sequencer = gameObject.AddComponent(typeof(Sequencer)) as Sequencer;

            var state = GetState(entry);
            currentState = state;
            ui.Open();
            if (!conversationActive || currentState != state) return;
            NotifyParticipants("OnConversationStart");
            if (conversationActive && currentState == state) PlayLine(state);
        }

        public void StopConversation()
        {
            if (conversationActive) EndConversation();
        }

        private void Update()
        {
            if (!conversationActive) return;
            if (waitingForSequence && (sequencer == null || !sequencer.IsPlaying))
            {
                FinishLine(currentState);
            }
            else if (waitingForResponse && responseTimeout > 0f && Time.unscaledTime - responseStartTime >= responseTimeout)
            {
                // On timeout this stub always picks the first enabled player response, and does
                // nothing if none is enabled; the add-on instead follows the input settings'
                // response timeout action, which can also choose another response or end the
                // conversation.
                var first = Array.Find(currentState.pcResponses, r => r.enabled);
                if (first != null) SelectResponse(first);
            }
        }

        /// <summary>Sent by the dialogue UI's OnContinue: ends the current line and moves on.</summary>
        private void OnConversationContinue()
        {
            if (!conversationActive || waitingForResponse) return;
            FinishLine(currentState);
        }

        /// <summary>The dialogue UI reports the response the player chose.</summary>
        internal void SelectResponse(Response response)
        {
            if (!conversationActive || !waitingForResponse || response == null) return;
            waitingForResponse = false;
            var ui = conversationUI;
            ui.HideResponses();
            if (!conversationActive) return;
            PlayLine(GetState(response.destinationEntry));
        }

        /// <summary>Runs the entry's script and gathers the linked entries whose conditions hold.</summary>
        private ConversationState GetState(DialogueEntry entry)
        {
            if (!string.IsNullOrEmpty(entry.userScript)) Lua.Run(entry.userScript);
            var speaker = GetCharacterInfo(entry.ActorID);
            var listener = GetCharacterInfo(entry.ConversantID);
            var subtitle = new Subtitle(speaker, listener, new FormattedText(entry.currentDialogueText), entry.Sequence ?? string.Empty, entry);
            var npc = new List<Response>();
            var pc = new List<Response>();
            foreach (var link in entry.outgoingLinks)
            {
                if (link == null) continue;
                var destConversation = MasterDatabase.GetConversation(link.destinationConversationID);
                var dest = destConversation != null ? destConversation.GetDialogueEntry(link.destinationDialogueID) : null;
                // A destination whose condition fails is dropped outright here; the add-on honours
                // each entry's false-condition action, where Passthrough follows that entry's own
                // links instead of blocking.
                if (dest == null || !Lua.IsTrue(dest.conditionsString)) continue;
                string text = dest.currentMenuText;
                if (string.IsNullOrEmpty(text)) text = dest.currentDialogueText;
                var actor = MasterDatabase.GetActor(dest.ActorID);
                ((actor != null && actor.IsPlayer) ? pc : npc).Add(new Response(new FormattedText(text), dest));
            }
            return new ConversationState(subtitle, npc.ToArray(), pc.ToArray());
        }

        private CharacterInfo GetCharacterInfo(int actorID)
        {
            var actor = MasterDatabase.GetActor(actorID);
            string actorName = actor != null ? actor.Name : null;
            Transform t = null;
            if (conversation != null && actorID == conversation.ActorID) t = CurrentActor;
            else if (conversation != null && actorID == conversation.ConversantID) t = CurrentConversant;
            if (t == null) t = FindActorTransform(actorID);
            var info = new CharacterInfo(actorID, actorName, t, (actor != null && actor.IsPlayer) ? CharacterType.PC : CharacterType.NPC,
                actor != null ? actor.portrait : null);
            string displayName = actor != null ? actor.LookupValue("Display Name") : null;
            if (!string.IsNullOrEmpty(displayName)) info.Name = displayName;
            else if (string.IsNullOrEmpty(actorName) && t != null) info.Name = t.name;
            return info;
        }

        /// <summary>A transform registered for the actor's name, else an active object of that name.</summary>
        private Transform FindActorTransform(int actorID)
        {
            var actor = MasterDatabase.GetActor(actorID);
            if (actor == null || string.IsNullOrEmpty(actor.Name)) return null;
            var t = CharacterInfo.GetRegisteredActorTransform(actor.Name);
            if (t != null) return t;
            var go = GameObject.Find(actor.Name);
            return go != null ? go.transform : null;
        }

        /// <summary>
        /// Sends OnConversationLine, plays the sequence and shows the subtitle; a line with no text is not shown
        /// and ends when its sequence ends, a shown line ends on the UI's continue.
        /// </summary>
        private void PlayLine(ConversationState state)
        {
            currentState = state;
            lineShown = waitingForSequence = waitingForResponse = false;
            var subtitle = state.subtitle;
            if (sequencer != null)
            {
                sequencer.Speaker = subtitle.speakerInfo.transform;
                sequencer.Listener = subtitle.listenerInfo.transform;
            }
            Send(subtitle.speakerInfo.transform, "OnConversationLine", subtitle);
            if (subtitle.listenerInfo.transform != subtitle.speakerInfo.transform) Send(subtitle.listenerInfo.transform, "OnConversationLine", subtitle);
            gameObject.BroadcastMessage("OnConversationLine", subtitle, SendMessageOptions.DontRequireReceiver);
            if (!conversationActive || currentState != state) return;

            if (sequencer != null) sequencer.PlaySequence(subtitle.sequence);
            if (!string.IsNullOrEmpty(subtitle.formattedText.text))
            {
                lineShown = true;
                conversationUI.ShowSubtitle(subtitle);
            }
            else
            {
                waitingForSequence = true;
                if (sequencer == null || !sequencer.IsPlaying) FinishLine(state);
            }
        }

        /// <summary>Ends the line: goes to the first NPC entry that follows, else offers the player's responses, else ends.</summary>
        private void FinishLine(ConversationState state)
        {
            if (!conversationActive || state == null || currentState != state) return;
            waitingForSequence = false;
            if (sequencer != null) sequencer.Stop();
            // Ending a line sends no message in this stub, whereas the add-on sends
            // OnConversationLineEnd to the participants at this point.
            if (lineShown) conversationUI.HideSubtitle(state.subtitle);
            lineShown = false;
            if (!conversationActive || currentState != state) return;

            if (state.HasNPCResponse)
            {
                PlayLine(GetState(state.FirstNPCResponse.destinationEntry));
            }
            else if (state.HasPCResponses)
            {
                if (state.pcResponses.Length == 1 && !displaySettings.inputSettings.alwaysForceResponseMenu)
                {
                    PlayLine(GetState(state.pcResponses[0].destinationEntry));
                }
                else
                {
                    waitingForResponse = true;
                    responseStartTime = Time.unscaledTime;
                    responseTimeout = displaySettings.inputSettings.responseTimeout;
                    // The response menu opens without any notification here; the add-on also sends
                    // OnConversationResponseMenu with the responses before showing them.
                    conversationUI.ShowResponses(state.subtitle, state.pcResponses, responseTimeout);
                }
            }
            else
            {
                EndConversation();
            }
        }

        private void EndConversation()
        {
            conversationActive = false;
            waitingForSequence = waitingForResponse = lineShown = false;
            currentState = null;
            if (sequencer != null)
            {
                sequencer.Stop();
                Destroy(sequencer);
                sequencer = null;
            }
            var ui = conversationUI;
            conversationUI = null;
            if (ui != null && !IsDestroyed(ui)) ui.Close();
            NotifyParticipants("OnConversationEnd");
        }

        /// <summary>OnConversationStart/End: to the actor (about the conversant), the conversant (about the actor) and this object's hierarchy.</summary>
        private void NotifyParticipants(string message)
        {
            Transform actor = CurrentActor, conversant = CurrentConversant;
            Send(actor, message, conversant);
            if (conversant != actor) Send(conversant, message, actor);
            gameObject.BroadcastMessage(message, actor, SendMessageOptions.DontRequireReceiver);
        }

        private static void Send(Transform target, string message, object parameter)
        {
            if (target != null) target.gameObject.BroadcastMessage(message, parameter, SendMessageOptions.DontRequireReceiver);
        }
    }
}
