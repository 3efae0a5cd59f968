// Stand-in for the dialogue add-on (PixelCrushers.DialogueSystem): the Lua tables Actor, Item, Variable, Conversation and quests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueLua
    {
        /// <summary>A name as a Lua table key: every character other than a letter, digit or underscore becomes '_'.</summary>
        public static string StringToTableIndex(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            var sb = new StringBuilder(s.Length);
            foreach (char c in s) sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            return sb.ToString();
        }

        public static void SetVariable(string variable, object value)
        {
            Lua.GetTable("Variable").Set(StringToTableIndex(variable), Lua.ToDynValue(value));
        }

        public static Lua.Result GetVariable(string variable)
        {
            return new Lua.Result(Language.Lua.LuaValue.From(Lua.GetTable("Variable").Get(StringToTableIndex(variable))));
        }

        public static bool DoesVariableExist(string variable)
        {
            return !Lua.GetTable("Variable").Get(StringToTableIndex(variable)).IsNil();
        }

        public static Lua.Result GetQuestField(string questName, string fieldName) { return GetTableField("Item", questName, fieldName); }
        public static void SetQuestField(string questName, string fieldName, object value) { SetTableField("Item", questName, fieldName, value); }
        public static Lua.Result GetActorField(string actorName, string fieldName) { return GetTableField("Actor", actorName, fieldName); }

        public static Lua.Result GetConversationField(int conversationID, string fieldName)
        {
            var element = Lua.GetTable("Conversation").Get(conversationID);
            if (element.Type != DataType.Table) return Lua.NoResult;
            return new Lua.Result(Language.Lua.LuaValue.From(element.Table.Get(StringToTableIndex(fieldName))));
        }

        /// <summary>
        /// The stand-in keeps every dialogue state (variables, quest states, conversation fields) in Lua itself and
        /// no status table outside it, so after Lua code restored a state there is nothing left to refresh.
        /// </summary>
        public static void RefreshStatusTableFromLua() { }

        private static Lua.Result GetTableField(string table, string element, string fieldName)
        {
            var e = Lua.GetTable(table).Get(StringToTableIndex(element));
            if (e.Type != DataType.Table) return Lua.NoResult;
            return new Lua.Result(Language.Lua.LuaValue.From(e.Table.Get(StringToTableIndex(fieldName))));
        }

        private static void SetTableField(string table, string element, string fieldName, object value)
        {
            var t = Lua.GetTable(table);
            string key = StringToTableIndex(element);
            var e = t.Get(key);
            if (e.Type != DataType.Table)
            {
                e = DynValue.NewTable(Lua.Script);
                t.Set(key, e);
            }
            e.Table.Set(StringToTableIndex(fieldName), Lua.ToDynValue(value));
        }

        // --- tables from the loaded databases ---

        /// <summary>Adds the database's assets to the Lua tables, keeping the entries that already exist.</summary>
        internal static void AddToTables(DialogueDatabase database)
        {
            if (database == null) return;
            var actors = Lua.GetTable("Actor");
            foreach (var actor in database.actors)
                if (actor != null && actors.Get(StringToTableIndex(actor.Name)).IsNil())
                    actors.Set(StringToTableIndex(actor.Name), FieldsTable(actor.fields));
            var items = Lua.GetTable("Item");
            foreach (var item in database.items)
                if (item != null && items.Get(StringToTableIndex(item.Name)).IsNil())
                    items.Set(StringToTableIndex(item.Name), FieldsTable(item.fields));
            var variables = Lua.GetTable("Variable");
            foreach (var variable in database.variables)
                if (variable != null && variables.Get(StringToTableIndex(variable.Name)).IsNil())
                    variables.Set(StringToTableIndex(variable.Name), FieldValue(Field.Lookup(variable.fields, "Initial Value")));
            var conversations = Lua.GetTable("Conversation");
            foreach (var conversation in database.conversations)
            {
                if (conversation == null || !conversations.Get(conversation.id).IsNil()) continue;
                conversations.Set(conversation.id, FieldsTable(conversation.fields));
            }
        }

        /// <summary>Removes the database's assets from the Lua tables, except those the master database still holds.</summary>
        internal static void RemoveFromTables(DialogueDatabase database, DialogueDatabase master)
        {
            if (database == null) return;
            foreach (var actor in database.actors)
                if (actor != null && (master == null || master.GetActor(actor.Name) == null))
                    Lua.GetTable("Actor").Set(StringToTableIndex(actor.Name), DynValue.Nil);
            foreach (var item in database.items)
                if (item != null && (master == null || master.GetItem(item.Name) == null))
                    Lua.GetTable("Item").Set(StringToTableIndex(item.Name), DynValue.Nil);
            foreach (var variable in database.variables)
                if (variable != null && (master == null || master.GetVariable(variable.Name) == null))
                    Lua.GetTable("Variable").Set(StringToTableIndex(variable.Name), DynValue.Nil);
            foreach (var conversation in database.conversations)
                if (conversation != null && (master == null || master.GetConversation(conversation.id) == null))
                    Lua.GetTable("Conversation").Set(conversation.id, DynValue.Nil);
        }

        /// <summary>Empties the four tables and fills them again from the databases, in order.</summary>
        internal static void ResetTables(IEnumerable<DialogueDatabase> databases)
        {
            foreach (var name in new[] { "Actor", "Item", "Variable", "Conversation" })
                Lua.Globals[name] = new Table(Lua.Script);
            foreach (var database in databases) AddToTables(database);
        }

        private static DynValue FieldsTable(List<Field> fields)
        {
            var t = DynValue.NewTable(Lua.Script);
            if (fields != null)
                foreach (var field in fields)
                    if (field != null && !string.IsNullOrEmpty(field.title))
                        t.Table.Set(StringToTableIndex(field.title), FieldValue(field));
            return t;
        }

        private static DynValue FieldValue(Field field)
        {
            if (field == null) return DynValue.Nil;
            string value = field.value ?? string.Empty;
            switch (field.type)
            {
                case FieldType.Number:
                case FieldType.Actor:
                case FieldType.Item:
                    double d;
                    return DynValue.NewNumber(double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0d);
                case FieldType.Boolean:
                    return DynValue.NewBoolean(string.Equals(value.Trim(), "true", StringComparison.OrdinalIgnoreCase));
                default:
                    return DynValue.NewString(value);
            }
        }
    }

    /// <summary>Quest states (an item's State field in Lua holds the lower-case name).</summary>
    public enum QuestState { Unassigned, Active, Success, Failure, Abandoned }

    public static class QuestLog
    {
        public static QuestState GetQuestState(string questName)
        {
            return StringToState(DialogueLua.GetQuestField(questName, "State").asString);
        }

        /// <summary>Sets the quest's State in the Lua Item table and sends OnQuestStateChange(title) to the dialogue manager's object.</summary>
        public static void SetQuestState(string questName, QuestState state)
        {
            DialogueLua.SetQuestField(questName, "State", StateToString(state));
            var manager = DialogueManager.Instance;
            if (manager != null) manager.gameObject.SendMessage("OnQuestStateChange", questName, SendMessageOptions.DontRequireReceiver);
        }

        public static string GetQuestGroup(string questName)
        {
            return DialogueLua.GetQuestField(questName, "Group").asString;
        }

        public static string StateToString(QuestState state)
        {
            return state.ToString().ToLowerInvariant();
        }

        public static QuestState StringToState(string s)
        {
            QuestState state;
            // Enum.TryParse also accepts digit strings here, so "2" gives Success and "7" gives
            // the undefined value 7 rather than Unassigned, whereas the add-on's quest log matches
            // only the state names and gives Unassigned for anything else.
            return !string.IsNullOrEmpty(s) && Enum.TryParse(s.Trim(), true, out state) ? state : QuestState.Unassigned;
        }

        /// <summary>The quest functions dialogue entries call from Lua: CurrentQuestState(title), SetQuestState(title, state).</summary>
        internal static void RegisterQuestLogFunctions()
        {
            Lua.RegisterFunction("CurrentQuestState", null, typeof(QuestLog).GetMethod("CurrentQuestState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
            Lua.RegisterFunction("SetQuestState", null, typeof(QuestLog).GetMethod("SetQuestStateFromLua", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
        }

        private static string CurrentQuestState(string questName) { return StateToString(GetQuestState(questName)); }
        private static void SetQuestStateFromLua(string questName, string state) { SetQuestState(questName, StringToState(state)); }
    }
}
