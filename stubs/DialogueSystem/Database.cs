// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem): dialogue databases, their assets and the database manager.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public enum FieldType { Text, Number, Boolean, Files, Localization, Actor, Item, Location }

    [Serializable]
    public class Field
    {
        public string title;
        public string value;
        public FieldType type;

        public Field() { }
        public Field(string title, string value, FieldType type) { this.title = title; this.value = value; this.type = type; }

        public static Field Lookup(List<Field> fields, string title)
        {
            return fields == null ? null : fields.Find(f => f != null && string.Equals(f.title, title));
        }

        public static bool FieldExists(List<Field> fields, string title) { return Lookup(fields, title) != null; }

        public static string LookupValue(List<Field> fields, string title)
        {
            var f = Lookup(fields, title);
            return f != null ? f.value : null;
        }

        public static int LookupInt(List<Field> fields, string title)
        {
            int i;
            return int.TryParse(LookupValue(fields, title), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        public static float LookupFloat(List<Field> fields, string title)
        {
            float f;
            return float.TryParse(LookupValue(fields, title), NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
        }

        public static bool LookupBool(List<Field> fields, string title)
        {
            bool b;
            return bool.TryParse(LookupValue(fields, title), out b) && b;
        }

        /// <summary>Sets the field's value, adding the field if it is missing.</summary>
        public static void SetValue(List<Field> fields, string title, string value, FieldType type)
        {
            var f = Lookup(fields, title);
            if (f == null) fields.Add(new Field(title, value, type));
            else { f.value = value; f.type = type; }
        }

        public static void SetValue(List<Field> fields, string title, string value)
        {
            var f = Lookup(fields, title);
            if (f == null) fields.Add(new Field(title, value, FieldType.Text));
            else f.value = value;
        }
    }

    /// <summary>Base of every database asset: an id and a list of fields (Name among them).</summary>
    [Serializable]
    public class Asset
    {
        public int id;
        public List<Field> fields = new List<Field>();

        public Asset() { }
        public Asset(int id, string name) { this.id = id; Name = name; }

        public string Name
        {
            get { return LookupValue("Name"); }
            set { Field.SetValue(fields, "Name", value); }
        }

        public string LookupValue(string title) { return Field.LookupValue(fields, title); }
        public int LookupInt(string title) { return Field.LookupInt(fields, title); }
        public float LookupFloat(string title) { return Field.LookupFloat(fields, title); }
        public bool LookupBool(string title) { return Field.LookupBool(fields, title); }
        public bool FieldExists(string title) { return Field.FieldExists(fields, title); }
    }

    [Serializable]
    public class Actor : Asset
    {
        public Texture2D portrait;
        public List<Texture2D> alternatePortraits = new List<Texture2D>();

        public Actor() { }
        public Actor(int id, string name, bool isPlayer) : base(id, name) { IsPlayer = isPlayer; }

        public bool IsPlayer
        {
            get { return LookupBool("IsPlayer"); }
            set { Field.SetValue(fields, "IsPlayer", value ? "True" : "False", FieldType.Boolean); }
        }

        /// <summary>Portrait number i: 1 is the main portrait, 2 and up the alternate portraits.</summary>
        public Texture2D GetPortraitTexture(int i)
        {
            int alternate = i - 2;
            return (alternate >= 0 && alternate < alternatePortraits.Count) ? alternatePortraits[alternate] : portrait;
        }
    }

    [Serializable]
    public class Variable : Asset
    {
        public Variable() { }
        public Variable(int id, string name, string initialValue, FieldType type) : base(id, name)
        {
            Field.SetValue(fields, "Initial Value", initialValue, type);
        }

        public string InitialValue
        {
            get { return LookupValue("Initial Value"); }
            set { Field.SetValue(fields, "Initial Value", value, Type); }
        }

        public FieldType Type
        {
            get { var f = Field.Lookup(fields, "Initial Value"); return f != null ? f.type : FieldType.Text; }
            set { Field.SetValue(fields, "Initial Value", InitialValue ?? string.Empty, value); }
        }
    }

    [Serializable]
    public class Link
    {
        public int originConversationID;
        public int originDialogueID;
        public int destinationConversationID;
        public int destinationDialogueID;

        public Link() { }
        public Link(int originConversationID, int originDialogueID, int destinationConversationID, int destinationDialogueID)
        {
            this.originConversationID = originConversationID;
            this.originDialogueID = originDialogueID;
            this.destinationConversationID = destinationConversationID;
            this.destinationDialogueID = destinationDialogueID;
        }
    }

    [Serializable]
    public class DialogueEntry
    {
        public int id;
        public int conversationID;
        public bool isRoot;
        public bool isGroup;
        public List<Field> fields = new List<Field>();
        public List<Link> outgoingLinks = new List<Link>();
        /// <summary>Lua condition; the entry is skipped unless it holds (blank holds).</summary>
        public string conditionsString = string.Empty;
        /// <summary>Lua code run when the entry plays.</summary>
        public string userScript = string.Empty;

        public string Title { get { return Field.LookupValue(fields, "Title"); } set { Field.SetValue(fields, "Title", value); } }
        public int ActorID { get { return Field.LookupInt(fields, "Actor"); } set { Field.SetValue(fields, "Actor", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); } }
        public int ConversantID { get { return Field.LookupInt(fields, "Conversant"); } set { Field.SetValue(fields, "Conversant", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); } }
        public string DialogueText { get { return Field.LookupValue(fields, "Dialogue Text"); } set { Field.SetValue(fields, "Dialogue Text", value); } }
        public string MenuText { get { return Field.LookupValue(fields, "Menu Text"); } set { Field.SetValue(fields, "Menu Text", value); } }
        public string Sequence { get { return Field.LookupValue(fields, "Sequence"); } set { Field.SetValue(fields, "Sequence", value); } }

        /// <summary>The dialogue text in the current language: the field named by the language code, else Dialogue Text.</summary>
        public string currentDialogueText { get { return Localized(Localization.Language, DialogueText); } }

        /// <summary>The menu text in the current language ("Menu Text &lt;code&gt;"), else Menu Text.</summary>
        public string currentMenuText
        {
            get { return string.IsNullOrEmpty(Localization.Language) ? MenuText : Localized("Menu Text " + Localization.Language, MenuText); }
        }

        private string Localized(string title, string fallback)
        {
            string s = string.IsNullOrEmpty(title) ? null : Field.LookupValue(fields, title);
            return string.IsNullOrEmpty(s) ? (fallback ?? string.Empty) : s;
        }
    }

    [Serializable]
    public class Conversation : Asset
    {
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

        public Conversation() { }

        public string Title { get { return LookupValue("Title"); } set { Field.SetValue(fields, "Title", value); } }
        public int ActorID { get { return LookupInt("Actor"); } set { Field.SetValue(fields, "Actor", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); } }
        public int ConversantID { get { return LookupInt("Conversant"); } set { Field.SetValue(fields, "Conversant", value.ToString(CultureInfo.InvariantCulture), FieldType.Actor); } }

        public DialogueEntry GetDialogueEntry(int dialogueEntryID)
        {
            return dialogueEntries.Find(e => e != null && e.id == dialogueEntryID);
        }

        /// <summary>The START entry: id 0, else the first root entry, else the first entry.</summary>
        public DialogueEntry GetFirstDialogueEntry()
        {
            return GetDialogueEntry(0) ?? dialogueEntries.Find(e => e != null && e.isRoot) ?? (dialogueEntries.Count > 0 ? dialogueEntries[0] : null);
        }
    }

    /// <summary>A dialogue database asset; the host or a test builds one with CreateInstance and fills its lists.</summary>
    public class DialogueDatabase : ScriptableObject
    {
        public string version;
        public string author;
        public string description;
        public List<Actor> actors = new List<Actor>();
        /// <summary>Items and quests (a quest's fields: Name, State, Group, ...).</summary>
        public List<Asset> items = new List<Asset>();
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();

        public Actor GetActor(int id) { return actors.Find(a => a != null && a.id == id); }
        public Actor GetActor(string actorName) { return actors.Find(a => a != null && a.Name == actorName); }
        public Asset GetItem(int id) { return items.Find(a => a != null && a.id == id); }
        public Asset GetItem(string itemName) { return items.Find(a => a != null && a.Name == itemName); }
        public Variable GetVariable(string variableName) { return variables.Find(a => a != null && a.Name == variableName); }
        public Conversation GetConversation(int conversationID) { return conversations.Find(c => c != null && c.id == conversationID); }
        public Conversation GetConversation(string conversationTitle) { return conversations.Find(c => c != null && c.Title == conversationTitle); }

        /// <summary>Merges another database's assets into this one (the master database); the first asset with an id wins.</summary>
        internal void Add(DialogueDatabase database)
        {
            if (database == null) return;
            foreach (var a in database.actors) if (a != null && GetActor(a.id) == null) actors.Add(a);
            foreach (var a in database.items) if (a != null && GetItem(a.id) == null) items.Add(a);
            foreach (var a in database.variables) if (a != null && variables.Find(v => v.id == a.id) == null) variables.Add(a);
            foreach (var a in database.conversations) if (a != null && GetConversation(a.id) == null) conversations.Add(a);
        }

        internal void Clear()
        {
            actors.Clear(); items.Clear(); variables.Clear(); conversations.Clear();
        }
    }

    /// <summary>A table of texts per language (language codes in languages, one value per language in each field).</summary>
    public class LocalizedTextTable : ScriptableObject
    {
        [Serializable]
        public class LocalizedTextField
        {
            public string name = string.Empty;
            public List<string> values = new List<string>();
        }

        public List<string> languages = new List<string>();
        public List<LocalizedTextField> fields = new List<LocalizedTextField>();

        public bool ContainsField(string fieldName) { return fields.Exists(f => f != null && f.name == fieldName); }

        /// <summary>The field's text in Localization.Language, else in the first (default) language.</summary>
        public string this[string fieldName]
        {
            get
            {
                var field = fields.Find(f => f != null && f.name == fieldName);
                if (field == null) return string.Empty;
                int index = languages.IndexOf(Localization.Language);
                if (index >= 0 && index < field.values.Count && !string.IsNullOrEmpty(field.values[index])) return field.values[index];
                return field.values.Count > 0 ? field.values[0] : string.Empty;
            }
        }
    }

    public enum DatabaseResetOptions { RevertToDefault, KeepAllLoaded }

    /// <summary>Keeps the loaded databases (a private list the game's save code reads by reflection) and their merge.</summary>
    public class DatabaseManager
    {
        private List<DialogueDatabase> loadedDatabases = new List<DialogueDatabase>();
        private DialogueDatabase masterDatabase;

        /// <summary>The database that RevertToDefault keeps (the controller's initial database).</summary>
        public DialogueDatabase DefaultDatabase { get; set; }

        public DialogueDatabase MasterDatabase
        {
            get
            {
                if (masterDatabase == null)
                {
                    masterDatabase = ScriptableObject.CreateInstance<DialogueDatabase>();
                    masterDatabase.name = "Master Database";
                    foreach (var db in loadedDatabases) masterDatabase.Add(db);
                }
                return masterDatabase;
            }
        }

        public void Add(DialogueDatabase database)
        {
            if (database == null || loadedDatabases.Contains(database)) return;
            loadedDatabases.Add(database);
            MasterDatabase.Add(database);
            DialogueLua.AddToTables(database);
        }

        public void Remove(DialogueDatabase database)
        {
            if (database == null || !loadedDatabases.Remove(database)) return;
            RebuildMaster();
            DialogueLua.RemoveFromTables(database, MasterDatabase);
        }

        /// <summary>KeepAllLoaded keeps the loaded databases, RevertToDefault only the default one; the Lua tables start again from them.</summary>
        public void Reset(DatabaseResetOptions databaseResetOptions)
        {
            if (databaseResetOptions == DatabaseResetOptions.RevertToDefault)
            {
                loadedDatabases.Clear();
                if (DefaultDatabase != null) loadedDatabases.Add(DefaultDatabase);
            }
            RebuildMaster();
            DialogueLua.ResetTables(loadedDatabases);
        }

        private void RebuildMaster()
        {
            MasterDatabase.Clear();
            foreach (var db in loadedDatabases) masterDatabase.Add(db);
        }
    }
}
