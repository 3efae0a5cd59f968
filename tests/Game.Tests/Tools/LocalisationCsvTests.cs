/*
 * Checks the localisation CSV export and import for a text table and a dialogue database. Table
 * builds one key with an English and a Spanish value over ten languages. Database builds entry 7
 * of conversation 3, with empty text and menu fields for every language but English, and a Spanish
 * text. Export writes the chosen language on the first line, then a header, then one row per key
 * or entry. Import fills every language of known keys and entries, adds keys the table lacks, and
 * skips rows whose ids do not resolve.
 */
using System.Collections.Generic;
using System.IO;
using AssemblyCSharp;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

namespace Tests.Tools
{
    public class LocalisationCsvTests : EngineTest
    {
        /// <summary>
        /// The order sets each language's index in a table field's values: en is 0, es 1, fr 2,
        /// through zh-TW at 9.
        /// </summary>
        static readonly string[] Languages = { "en", "es", "fr", "de", "ru", "pt-BR", "ja", "ko", "zh-CN", "zh-TW" };

        static LocalizedTextTable Table()
        {
            var table = ScriptableObject.CreateInstance<LocalizedTextTable>();
            table.languages.AddRange(Languages);
            var field = new LocalizedTextTable.LocalizedTextField { name = "_Open" };
            // Only English and Spanish get values, so the French export below writes an empty
            // column.
            field.values.AddRange(new[] { "Open, now", "Abrir" });
            table.fields.Add(field);
            return table;
        }

        static DialogueDatabase Database()
        {
            var db = ScriptableObject.CreateInstance<DialogueDatabase>();
            var conversation = new Conversation { id = 3 };
            var entry = new DialogueEntry { id = 7, conversationID = 3 };
            entry.DialogueText = "Say \"hi\"";
            entry.MenuText = "Hi";
            foreach (string loc in Languages)
            {
                if (loc == "en") continue;
                // Translations are stored under the language code, and menu translations under
                // "Menu Text " plus the code.
                entry.fields.Add(new Field(loc, "", FieldType.Localization));
                entry.fields.Add(new Field("Menu Text " + loc, "", FieldType.Localization));
            }
            entry.fields.Find(f => f.title == "es").value = "Di hola";
            conversation.dialogueEntries.Add(entry);
            db.conversations.Add(conversation);
            return db;
        }

        [Fact]
        public void ExportWritesTheOriginalAndTheTranslatedTextsOfATableAndADatabase()
        {
            string tablePath = Path.Combine(DataPath, "table.csv");
            string dbPath = Path.Combine(DataPath, "db.csv");

            new Export().ExportToCSV(tablePath, Table(), "es");
            new Export().ExportToCSV(dbPath, Database(), "es");

            // A value holding a comma is quoted; the table row is the key, the English value, then
            // the chosen language's value.
            Assert.Equal(new[] { "es", "ID,en,es,Notes", "_Open,\"Open, now\",Abrir" }, File.ReadAllLines(tablePath));
            // The entry's id is conversation and entry joined by an underscore; embedded quotes
            // are doubled; the empty Spanish menu and Notes columns leave two trailing commas.
            Assert.Equal(new[] { "es", "ID,Original Text [en],Translated Text [es],Original Menu [en],Translate Menu [es],Notes",
                "3_7,\"Say \"\"hi\"\"\",Di hola,Hi," }, File.ReadAllLines(dbPath));

            new Export().ExportToCSV(tablePath, Table(), "fr");        // no value for "fr": written empty
            Assert.Equal(new[] { "fr", "ID,en,fr,Notes", "_Open,\"Open, now\"," }, File.ReadAllLines(tablePath));
        }

        [Fact]
        public void ImportFillsEveryLanguageOfKnownKeysAndEntriesAndAddsNewKeys()
        {
            string tablePath = Path.Combine(DataPath, "table.csv");
            File.WriteAllLines(tablePath, new[] {
                "ID,en,es,fr,de,ru,pt-BR,ja,ko,zh-CN,zh-TW",
                "_Open,Open,Abrir,Ouvrir,Öffnen,Открыть,Abrir,開く,열기,打开,打開",
                "_Close,\"Close, now\",Cerrar,Fermer,Schließen,Закрыть,Fechar,閉じる,닫기,关闭,關閉" });
            string dbPath = Path.Combine(DataPath, "db.csv");
            // The row gives the id, then the ten texts in language order, then the ten menu texts
            // in the same order.
            var row = new List<string> { "3_7", "Say hi", "Di hola", "Dis salut", "Sag hallo", "Привет", "Diga oi", "やあ", "안녕", "你好", "妳好",
                "Hi", "Hola", "Salut", "Hallo", "Прив", "Oi", "や", "안", "你", "妳" };
            // The database file starts with a language line and a header; "9_1" names no entry and
            // "x_1" has an unreadable conversation id.
            File.WriteAllLines(dbPath, new[] { "es", "ID,...", string.Join(",", row), "9_1,missing", "x_1" + string.Join(",", row).Substring(3) });
            var table = Table();
            var db = Database();
            // Entry 0 of conversation 0 is where a row with an unreadable id could end up; its
            // text must stay "Start".
            var start = new DialogueEntry { id = 0 };
            start.DialogueText = "Start";
            db.conversations.Add(new Conversation { id = 0, dialogueEntries = { start } });

            new Import().ImportFromCSV(tablePath, table);
            new Import().ImportFromCSV(dbPath, db);

            // After import the field holds a value for all ten languages.
            Assert.Equal(10, table.fields[0].values.Count);
            Assert.Equal("Ouvrir", table.fields[0].values[2]);
            Assert.Equal("_Close", table.fields[1].name);
            Assert.Equal("Close, now", table.fields[1].values[0]);
            Assert.Equal("關閉", table.fields[1].values[9]);
            DialogueEntry entry = db.GetConversation(3).GetDialogueEntry(7);
            // The English text is replaced by the row's second column, dropping the quotes the
            // entry was built with.
            Assert.Equal("Say hi", entry.DialogueText);
            Assert.Equal("Sag hallo", entry.fields.Find(f => f.title == "de").value);
            Assert.Equal("妳", entry.fields.Find(f => f.title == "Menu Text zh-TW").value);
            Assert.Equal("Start", db.GetConversation(0).GetDialogueEntry(0).DialogueText);   // bad id "x_1": skipped
        }
    }
}
