// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem): the static facade over the dialogue manager component.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueManager
    {
        private static DialogueSystemController instance;

        /// <summary>The dialogue manager: the DialogueSystemController that awakened first, else one found in the scene.</summary>
        public static DialogueSystemController Instance
        {
            get
            {
                if (instance == null) instance = Object.FindObjectOfType(typeof(DialogueSystemController)) as DialogueSystemController;
                return instance;
            }
        }

        /// <summary>An awakened controller becomes the instance unless one already exists in the active scene tree.</summary>
        internal static void SetInstance(DialogueSystemController controller)
        {
            if (instance == null || !instance.gameObject.activeInHierarchy) instance = controller;
        }

        public static bool HasInstance { get { return Instance != null; } }
        public static DatabaseManager DatabaseManager { get { return HasInstance ? instance.DatabaseManager : null; } }
        public static DialogueDatabase MasterDatabase { get { return HasInstance ? instance.MasterDatabase : null; } }
        public static DisplaySettings DisplaySettings { get { return HasInstance ? instance.displaySettings : null; } }

        public static IDialogueUI DialogueUI
        {
            get { return HasInstance ? instance.DialogueUI : null; }
            set { if (HasInstance) instance.DialogueUI = value; }
        }

        public static bool IsConversationActive { get { return HasInstance && instance.IsConversationActive; } }
        public static ConversationState CurrentConversationState { get { return HasInstance ? instance.CurrentConversationState : null; } }
        public static Transform CurrentActor { get { return HasInstance ? instance.CurrentActor : null; } }
        public static Transform CurrentConversant { get { return HasInstance ? instance.CurrentConversant : null; } }
        public static string LastConversationStarted { get { return HasInstance ? instance.LastConversationStarted : string.Empty; } }

        public static void StartConversation(string title) { StartConversation(title, null, null, -1); }
        public static void StartConversation(string title, Transform actor) { StartConversation(title, actor, null, -1); }
        public static void StartConversation(string title, Transform actor, Transform conversant) { StartConversation(title, actor, conversant, -1); }

        public static void StartConversation(string title, Transform actor, Transform conversant, int initialDialogueEntryID)
        {
            if (HasInstance) instance.StartConversation(title, actor, conversant, initialDialogueEntryID);
            else if (DialogueDebug.LogWarnings) Debug.LogWarning(string.Format("{0}: No dialogue manager to start conversation '{1}'.", DialogueDebug.Prefix, title));
        }

        public static void StopConversation() { if (HasInstance) instance.StopConversation(); }
        public static void UseDialogueUI(GameObject gameObject) { if (HasInstance) instance.UseDialogueUI(gameObject); }
        public static void AddDatabase(DialogueDatabase database) { if (HasInstance) instance.AddDatabase(database); }
        public static void RemoveDatabase(DialogueDatabase database) { if (HasInstance) instance.RemoveDatabase(database); }
        public static void ResetDatabase(DatabaseResetOptions databaseResetOptions) { if (HasInstance) instance.ResetDatabase(databaseResetOptions); }
        /// <summary>
        /// With no manager this falls back to Resources.Load, and with one it uses the controller's
        /// LoadAsset, which also only tries Resources; the add-on's manager also searches the asset
        /// bundles registered with it.
        /// </summary>
        public static Object LoadAsset(string name) { return HasInstance ? instance.LoadAsset(name) : Resources.Load(name); }
    }
}
