// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem): Usable, ConversationStarter, Tools, DialogueDebug, Localization, inspector attributes.
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>An object the player can use (talk to); it has a name to show.</summary>
    public class Usable : MonoBehaviour
    {
        public string overrideName;

        /// <summary>The override name, else the object's name.</summary>
        public virtual string GetName()
        {
            return string.IsNullOrEmpty(overrideName) ? name : overrideName;
        }
    }

    /// <summary>Base of the components that start a conversation with this object as the conversant.</summary>
    public class ConversationStarter : MonoBehaviour
    {
        [ConversationPopup]
        public string conversation;
        /// <summary>The conversation's actor; when unset, the one who triggers it.</summary>
        public Transform conversationActor;
        /// <summary>The conversation's conversant; when unset, this object.</summary>
        public Transform conversationConversant;

        public void TryStartConversation(Transform actor)
        {
            TryStartConversation(actor, actor);
        }

        /// <summary>Starts the conversation unless it is blank or another conversation is active.</summary>
        public void TryStartConversation(Transform actor, Transform interactor)
        {
            if (string.IsNullOrEmpty(conversation) || DialogueManager.IsConversationActive) return;
            DialogueManager.StartConversation(conversation, Tools.Select(conversationActor, actor), Tools.Select(conversationConversant, transform));
        }
    }

    public static class Tools
    {
        /// <summary>The first transform that exists, or null.</summary>
        public static Transform Select(params Transform[] args)
        {
            if (args == null) return null;
            foreach (var t in args) if (t != null) return t;
            return null;
        }

        /// <summary>An object by name, inactive ones included.</summary>
        public static GameObject GameObjectHardFind(string goName)
        {
            if (string.IsNullOrEmpty(goName)) return null;
            var go = GameObject.Find(goName);
            if (go != null) return go;
            foreach (var o in Resources.FindObjectsOfTypeAll(typeof(GameObject)))
            {
                var candidate = o as GameObject;
                if (candidate != null && candidate.name == goName) return candidate;
            }
            return null;
        }

        internal static void SetGameObjectActive(Component component, bool value)
        {
            if (component != null) component.gameObject.SetActive(value);
        }
    }

    public static class DialogueDebug
    {
        public enum DebugLevel { None, Error, Warning, Info }

        public static DebugLevel Level = DebugLevel.Warning;
        public const string Prefix = "Dialogue System";

        public static bool LogInfo { get { return Level >= DebugLevel.Info; } }
        public static bool LogWarnings { get { return Level >= DebugLevel.Warning; } }
        public static bool LogErrors { get { return Level >= DebugLevel.Error; } }
    }

    public static class Localization
    {
        /// <summary>The current language code (blank: the database's default texts).</summary>
        public static string Language { get; set; }

        static Localization()
        {
            Language = string.Empty;
            Engine.Resetting += () => Language = string.Empty;
        }
    }

    /// <summary>Inspector popup of the quests of a database.</summary>
    public class QuestPopupAttribute : PropertyAttribute
    {
        public bool showReferenceDatabase;
        public QuestPopupAttribute(bool showReferenceDatabase = false) { this.showReferenceDatabase = showReferenceDatabase; }
    }

    /// <summary>Inspector popup of the conversations of a database.</summary>
    public class ConversationPopupAttribute : PropertyAttribute
    {
        public bool showReferenceDatabase;
        public ConversationPopupAttribute(bool showReferenceDatabase = false) { this.showReferenceDatabase = showReferenceDatabase; }
    }
}
