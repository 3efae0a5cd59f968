// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem.ChatMapper): the Chat Mapper XML project the game's XML tool loads and saves.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PixelCrushers.DialogueSystem.ChatMapper
{
    /// <summary>A Chat Mapper project as XmlSerializer reads and writes it: header and assets with their fields.</summary>
    [XmlRoot("ChatMapperProject")]
    public class ChatMapperProject
    {
        [XmlAttribute] public string Title;
        [XmlAttribute] public string Version;
        [XmlAttribute] public string Author;
        public string Description;
        public string UserScript;
        public ChatMapperAssets Assets = new ChatMapperAssets();
    }

    public class ChatMapperAssets
    {
        [XmlArrayItem("Actor")] public List<ChatMapperAsset> Actors = new List<ChatMapperAsset>();
        [XmlArrayItem("Item")] public List<ChatMapperAsset> Items = new List<ChatMapperAsset>();
        [XmlArrayItem("Location")] public List<ChatMapperAsset> Locations = new List<ChatMapperAsset>();
        [XmlArrayItem("Conversation")] public List<ChatMapperConversation> Conversations = new List<ChatMapperConversation>();
        [XmlArrayItem("UserVariable")] public List<ChatMapperAsset> UserVariables = new List<ChatMapperAsset>();
    }

    public class ChatMapperField
    {
        [XmlAttribute] public string Type;
        public string Title;
        public string Value;
    }

    public class ChatMapperAsset
    {
        [XmlAttribute] public int ID;
        [XmlArrayItem("Field")] public List<ChatMapperField> Fields = new List<ChatMapperField>();
    }

    public class ChatMapperConversation : ChatMapperAsset
    {
        [XmlArrayItem("DialogEntry")] public List<ChatMapperDialogEntry> DialogEntries = new List<ChatMapperDialogEntry>();
    }

    public class ChatMapperDialogEntry : ChatMapperAsset
    {
        [XmlAttribute] public bool IsRoot;
        [XmlAttribute] public bool IsGroup;
        public string ConditionsString;
        public string UserScript;
        [XmlArrayItem("Link")] public List<ChatMapperLink> OutgoingLinks = new List<ChatMapperLink>();
    }

    public class ChatMapperLink
    {
        [XmlAttribute] public int OriginConvoID;
        [XmlAttribute] public int DestinationConvoID;
        [XmlAttribute] public int OriginDialogID;
        [XmlAttribute] public int DestinationDialogID;
    }
}
