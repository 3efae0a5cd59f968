using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

namespace CrossingSouls
{
    /// <summary>
    /// The game's texts in the current language (Localization.Language), from the localized text table of each
    /// database ("Localization/&lt;database&gt;" in Resources), and its fonts ("Fonts/&lt;font&gt;").
    /// </summary>
    public static class i18n
    {
        public enum LocalizedDatabaseEnum { Menu, Actions, Inventory, NPC, Player }
        public enum LanguageFontEnum { Pixel, Menus, Arcades }

        /// <summary>
        /// The text of key in the database, or the key itself when the database has no such text.
        /// </summary>
        public static string GetLocalizedText(LocalizedDatabaseEnum database, string key)
        {
            LocalizedTextTable table = Resources.Load<LocalizedTextTable>("Localization/" + database);
            if (table == null || !table.ContainsField(key))
                return key;
            string text = table[key];
            return string.IsNullOrEmpty(text) ? key : text;
        }

        public static Font GetFont(LanguageFontEnum font)
        {
            return Resources.Load<Font>("Fonts/" + font);
        }

        /// <summary>
        /// A localized text as the Text shows it: the tables write line breaks as "\n".
        /// </summary>
        public static string FormatTextLoc(Text text, string localizedText)
        {
            return localizedText.Replace("\\n", "\n");
        }
    }
}
