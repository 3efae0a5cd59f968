/*
 * Writes a translation CSV, with a UTF-8 byte order mark, for one language code from either a
 * Dialogue System database or a localized text table. The public generic entry overwrites the
 * file, writes the code as the first line, then hands the open writer to the helper that matches
 * the object's runtime type. Any other type yields a file holding only that first line. Each
 * helper writes a header row and then one row per entry, passing every text cell through WrapValue
 * so commas, quotes and line breaks survive as single CSV fields.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace AssemblyCSharp
{
    public class Export
    {
        public void ExportToCSV<T>(string fileName, T database, string loc)
            where T : ScriptableObject
        {
            using (StreamWriter file = new StreamWriter(fileName, false, new UTF8Encoding(true)))
            {
                file.WriteLine(loc);
                if (database is DialogueDatabase)
                {
                    ExportToCSV_DialogueDatabase(file, database as DialogueDatabase, loc);
                }
                else if (database is LocalizedTextTable)
                {
                    ExportToCSV_LocalizedTextTable(file, database as LocalizedTextTable, loc);
                }
            }
        }

        private void ExportToCSV_DialogueDatabase(StreamWriter file, DialogueDatabase database, string loc)
        {
            // Titles looked up on every entry, in column order; the second is the bare language
            // code, which holds the translated dialogue text.
            string[] fieldsToExport = new string[]
            {
                "Dialogue Text",
                loc,
                "Menu Text",
                "Menu Text " + loc
            };

            // The header names six columns, but rows carry only the ID and four values, so Notes
            // is left empty.
            file.WriteLine("{0},{1},{2},{3},{4},{5}", "ID", "Original Text [en]", "Translated Text [" + loc + "]", "Original Menu [en]", "Translate Menu [" + loc + "]", "Notes");
            foreach (Conversation convers in database.conversations)
            {
                foreach (DialogueEntry dialogueEntry in convers.dialogueEntries)
                {
                    List<string> fieldEntries = new List<string>();

                    foreach (string field in fieldsToExport)
                    {
                        // Takes the first field with this exact title; null when the entry has
                        // none.
                        Field selectedField = dialogueEntry.fields.Find(x => x.title == field);
                        if (selectedField != null)
                        {
                            fieldEntries.Add(selectedField.value);
                        }
                        else
                        {
                            Debug.LogError("Export Error: no se encontro " + field + ", es posible que el nodo no tenga ese idioma");
                            // A missing field stops the whole export, not just this entry, so the
                            // file keeps only the rows written before it.
                            return;
                        }
                    }

                    var builder = new StringBuilder();
                    // The ID joins conversation and entry IDs, e.g. conversation 3, entry 12 gives
                    // 3_12, and is written unquoted.
                    builder.AppendFormat("{0}", convers.id + "_" + dialogueEntry.id);
                    foreach (string s in fieldEntries)
                    {
                        builder.AppendFormat(",{0}", WrapValue(s));
                    }
                    file.WriteLine(builder.ToString());
                }
            }

            file.Close();
        }

        private void ExportToCSV_LocalizedTextTable(StreamWriter file, LocalizedTextTable database, string loc)
        {
            file.WriteLine("{0},{1},{2},{3}", "ID", "en", loc, "Notes");

            // IndexOf gives -1 when the code is not one of the table's languages, which makes
            // every translated cell empty.
            int langIndex = database.languages.IndexOf(loc);

            foreach (LocalizedTextTable.LocalizedTextField f in database.fields)
            {
                var builder = new StringBuilder();
                // Value 0 is taken as the English original, matching the header's en column.
                string original = f.values.Count > 0 ? f.values[0] : string.Empty;
                string translated = (langIndex >= 0 && langIndex < f.values.Count) ? f.values[langIndex] : string.Empty;
                builder.AppendFormat("{0},{1},{2}", WrapValue(f.name), WrapValue(original), WrapValue(translated));
                file.WriteLine(builder);
            }

            file.Close();
        }

        private string WrapValue(string s)
        {
            // Null and empty both become an empty cell.
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            string rValue = s;

            // Only values holding a comma, quote, or CR/LF get wrapped: He said "hi", ok becomes
            // "He said ""hi"", ok" with inner quotes doubled.
            if (rValue.Contains(",") || rValue.Contains("\"") || rValue.Contains("\n") || rValue.Contains("\r"))
            {
                rValue = "\"" + rValue.Replace("\"", "\"\"") + "\"";
            }

            return rValue;
        }
    }
}
