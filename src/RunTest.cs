/*
 * Five seconds after start, builds a Lua script that records Dialogue System state:
 * Conversation[id].Count, Item["id"].State and every Variable entry. It writes the script to
 * "__.txt" under the persistent data path and then runs it again through Lua.RunRaw.
 */
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using Language.Lua;

public class RunTest : MonoBehaviour
{
    IEnumerator Start()
    {
        yield return new WaitForSeconds(5f);

        // Starts with 10240 characters and is capped at 1 MiB. Appending past the cap throws
        // ArgumentOutOfRangeException.
        var sb = new StringBuilder(10240, 1024 * 1024);
        AppendData(sb, "Conversation", "Count", "Conversation[{0}].Count = {1}; ");
        AppendData(sb, "Item", "State", "Item[\"{0}\"].State = \"{1}\"; ");
        AppendVariableData(sb);

        File.WriteAllText(Path.Combine(Application.persistentDataPath, "__.txt"), sb.ToString());

        Lua.RunRaw(sb.ToString());
    }

    /// <summary>
    /// Array entries are numbered from 1, as in Lua, and keyed entries use the key's string form.
    /// Example: with id 3 and Count 2, the format gives "Conversation[3].Count = 2; ".
    /// </summary>
    public void AppendData(StringBuilder sb, string table, string valueName, string format)
    {
        LuaTable conversion = Lua.Environment.GetValue(table) as LuaTable;

        if (conversion.ListValues != null)
        {
            int i = 0;
            foreach (var item in conversion.ListValues)
            {
                i++;
                LuaTable valueTable = item.Value as LuaTable;
                Process(sb, i.ToString(), valueTable, valueName, format);
            }
        }

        if (conversion.KeyValuePairs != null)
        {
            foreach (var pair in conversion.KeyValuePairs)
            {
                LuaValue key = pair.Key;
                LuaTable valueTable = pair.Value as LuaTable;
                Process(sb, key.ToString(), valueTable, valueName, format);
            }
        }
    }

    /// <summary>
    /// Appends only the first field whose key text equals valueName. If the entry has no such
    /// field, nothing is appended for it. Each key is read as a LuaString.
    /// </summary>
    private void Process(StringBuilder sb, string id, LuaTable fieldTable, string valueName, string format)
    {
        var enumerator = fieldTable.KeyValuePairs.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var labelField = enumerator.Current.Key as LuaString;
            if (string.Equals(labelField.Text, valueName))
            {
                sb.AppendFormat(format, id, enumerator.Current.Value.ToString());
                break;
            }
        }
    }

    private void AppendVariableData(StringBuilder sb)
    {
        LuaTable variables = Lua.Environment.GetValue("Variable") as LuaTable;

        if (variables.KeyValuePairs != null)
        {
            var enumerator = variables.KeyValuePairs.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Keys are written quoted as they are, and values are converted by GetString from
                // their underlying .NET object.
                sb.AppendFormat("Variable[\"{0}\"] = {1}; ", enumerator.Current.Key, GetString(enumerator.Current.Value.Value));
            }
        }
    }

    /// <summary>
    /// null becomes nil. Strings are quoted with backslashes and quotes escaped. Booleans are
    /// lowercased, so True becomes true. Everything else uses the invariant culture, so 1.5 stays
    /// "1.5" and never "1,5".
    /// </summary>
    private string GetString(object o)
    {
        if (o == null) return "nil";

        var type = o.GetType();
        if (type == typeof(string))
        {
            return "\"" + o.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
        else if (type == typeof(bool))
        {
            return o.ToString().ToLower();
        }

        return System.Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture);
    }
}
