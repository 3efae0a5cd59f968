// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem): subtitles, responses, participants, conversation state, display settings.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public enum CharacterType { PC, NPC }

    /// <summary>A participant of a line; also the registry of scene transforms standing for database actors.</summary>
    public class CharacterInfo
    {
        public int id;
        public string nameInDatabase;
        public CharacterType characterType;
        public Transform transform;
        public Texture2D portrait;

        /// <summary>The name shown for the participant (the UI may replace it).</summary>
        public string Name { get; set; }

        public bool IsPlayer { get { return characterType == CharacterType.PC; } }
        public bool IsNPC { get { return characterType == CharacterType.NPC; } }

        public CharacterInfo(int id, string nameInDatabase, Transform transform, CharacterType characterType, Texture2D portrait)
        {
            this.id = id;
            this.nameInDatabase = nameInDatabase;
            this.transform = transform;
            this.characterType = characterType;
            this.portrait = portrait;
            Name = nameInDatabase;
        }

        private static readonly Dictionary<string, List<Transform>> registeredTransforms = new Dictionary<string, List<Transform>>();

        static CharacterInfo()
        {
            Engine.Resetting += () => registeredTransforms.Clear();
        }

        public static void RegisterActorTransform(string actorName, Transform actorTransform)
        {
            if (string.IsNullOrEmpty(actorName) || actorTransform == null) return;
            List<Transform> list;
            if (!registeredTransforms.TryGetValue(actorName, out list)) registeredTransforms[actorName] = list = new List<Transform>();
            if (!list.Contains(actorTransform)) list.Add(actorTransform);
        }

        public static void UnregisterActorTransform(string actorName, Transform actorTransform)
        {
            List<Transform> list;
            if (string.IsNullOrEmpty(actorName) || !registeredTransforms.TryGetValue(actorName, out list)) return;
            list.Remove(actorTransform);
            if (list.Count == 0) registeredTransforms.Remove(actorName);
        }

        /// <summary>The last registered transform of the actor that still exists, or null.</summary>
        public static Transform GetRegisteredActorTransform(string actorName)
        {
            List<Transform> list;
            if (string.IsNullOrEmpty(actorName) || !registeredTransforms.TryGetValue(actorName, out list)) return null;
            for (int i = list.Count - 1; i >= 0; i--) if (list[i] != null) return list[i];
            return null;
        }
    }

    public class FormattedText
    {
        public string text;
        public FormattedText(string text) { this.text = text ?? string.Empty; }
    }

    /// <summary>One line of a conversation as the UI shows it.</summary>
    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public CharacterInfo listenerInfo;
        public FormattedText formattedText;
        public string sequence;
        public DialogueEntry dialogueEntry;

        public Subtitle(CharacterInfo speakerInfo, CharacterInfo listenerInfo, FormattedText formattedText, string sequence, DialogueEntry dialogueEntry)
        {
            this.speakerInfo = speakerInfo;
            this.listenerInfo = listenerInfo;
            this.formattedText = formattedText;
            this.sequence = sequence;
            this.dialogueEntry = dialogueEntry;
        }
    }

    /// <summary>A response the player may choose (a player entry linked from the current line).</summary>
    public class Response
    {
        public FormattedText formattedText;
        public DialogueEntry destinationEntry;
        public bool enabled;

        public Response(FormattedText formattedText, DialogueEntry destinationEntry, bool enabled = true)
        {
            this.formattedText = formattedText;
            this.destinationEntry = destinationEntry;
            this.enabled = enabled;
        }
    }

    /// <summary>The line being played and what may follow it (entries whose Lua conditions hold).</summary>
    public class ConversationState
    {
        public Subtitle subtitle;
        public Response[] npcResponses;
        public Response[] pcResponses;

        public ConversationState(Subtitle subtitle, Response[] npcResponses, Response[] pcResponses)
        {
            this.subtitle = subtitle;
            this.npcResponses = npcResponses ?? new Response[0];
            this.pcResponses = pcResponses ?? new Response[0];
        }

        public bool HasNPCResponse { get { return npcResponses.Length > 0; } }
        public Response FirstNPCResponse { get { return HasNPCResponse ? npcResponses[0] : null; } }
        public bool HasPCResponses { get { return pcResponses.Length > 0; } }
        public bool HasAnyResponses { get { return HasNPCResponse || HasPCResponses; } }
    }

    [Serializable]
    public class DisplaySettings
    {
        [Serializable]
        public class InputSettings
        {
            /// <summary>Show the response menu even for a single player response.</summary>
            public bool alwaysForceResponseMenu = true;
            /// <summary>Seconds before the response menu picks the first response (0: wait).</summary>
            public float responseTimeout = 0f;
        }

        /// <summary>The dialogue UI's object (a child of the dialogue manager or any object in the scene).</summary>
        public GameObject dialogueUI;
        public InputSettings inputSettings = new InputSettings();
    }
}
