// Stand-in for the engine (UnityEngine): Font, FontStyle, TextAnchor, wrap modes, TextGenerator and its settings.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2,
        MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8
    }

    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    // A font asset: a name and a size; no glyphs (the text generator measures plainly).
    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; }
        /// <summary>
        /// Every font reports itself dynamic in this stub, whatever its import settings, unlike
        /// Unity.
        /// </summary>
        public bool dynamic { get { return true; } }
        public int lineHeight { get { return fontSize > 0 ? fontSize : 16; } }
        public Material material { get; set; }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
        public float leading;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    // Lays text out plainly: every visible character advances half the font size, a line is
    // fontSize * lineSpacing high, words wrap at spaces when the horizontal mode is Wrap, '\n' breaks a
    // line, rich-text tags take no room, and with VerticalWrapMode.Truncate the lines that do not fit the
    // extents' height are dropped.
    public sealed class TextGenerator
    {
        private readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
        private readonly List<UICharInfo> m_Characters = new List<UICharInfo>();
        private string m_LastString;
        private TextGenerationSettings m_LastSettings;
        private bool m_HasGenerated;
        private Rect m_Extents;

        public TextGenerator() { }
        public TextGenerator(int initialCapacity) { }

        public IList<UILineInfo> lines { get { return m_Lines; } }
        public IList<UICharInfo> characters { get { return m_Characters; } }
        public int lineCount { get { return m_Lines.Count; } }
        public int characterCount { get { return m_Characters.Count; } }
        public int characterCountVisible { get; private set; }
        public int fontSizeUsedForBestFit { get; private set; }
        public Rect rectExtents { get { return m_Extents; } }

        public void Invalidate() { m_HasGenerated = false; }

        public UILineInfo[] GetLinesArray() { return m_Lines.ToArray(); }
        public UICharInfo[] GetCharactersArray() { return m_Characters.ToArray(); }

        /// <summary>
        /// Unlike Unity, the cache check in SameSettings compares only some settings (color, pivot,
        /// textAnchor, fontStyle and alignByGeometry are left out), so changing only those reuses
        /// the last layout, and the result is always true.
        /// </summary>
        public bool Populate(string str, TextGenerationSettings settings)
        {
            if (m_HasGenerated && str == m_LastString && SameSettings(settings, m_LastSettings)) return true;
            return PopulateWithErrors(str, settings, null);
        }

        public bool PopulateWithErrors(string str, TextGenerationSettings settings, GameObject context)
        {
            m_LastString = str;
            m_LastSettings = settings;
            m_HasGenerated = true;
            int size = settings.fontSize;
            if (settings.resizeTextForBestFit)
            {
                size = settings.resizeTextMaxSize;
                while (size > settings.resizeTextMinSize)
                {
                    int visible;
                    float w, h;
                    Layout(str, settings, size, true, null, null, out visible, out w, out h);
                    if (visible >= (str ?? string.Empty).Length && (settings.horizontalOverflow == HorizontalWrapMode.Overflow
                        || settings.generationExtents.x <= 0f || w <= settings.generationExtents.x)) break;
                    size--;
                }
            }
            fontSizeUsedForBestFit = size;
            int count;
            float width, height;
            Layout(str, settings, size, true, m_Lines, m_Characters, out count, out width, out height);
            characterCountVisible = count;
            m_Extents = new Rect(-settings.pivot.x * width, -settings.pivot.y * height, width, height);
            return true;
        }

        /// <summary>
        /// Unlike Unity, which measures by populating the generator, both preferred-size methods
        /// leave lines, characters and rectExtents from the last Populate as they were.
        /// </summary>
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            int visible;
            float w, h;
            Layout(str, settings, settings.fontSize, false, null, null, out visible, out w, out h);
            return w;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            int visible;
            float w, h;
            Layout(str, settings, settings.fontSize, false, null, null, out visible, out w, out h);
            return h;
        }

        private static bool SameSettings(TextGenerationSettings a, TextGenerationSettings b)
        {
            return a.font == b.font && a.fontSize == b.fontSize && a.lineSpacing == b.lineSpacing && a.richText == b.richText
                && a.resizeTextForBestFit == b.resizeTextForBestFit && a.resizeTextMinSize == b.resizeTextMinSize
                && a.resizeTextMaxSize == b.resizeTextMaxSize && a.verticalOverflow == b.verticalOverflow
                && a.horizontalOverflow == b.horizontalOverflow && a.generationExtents == b.generationExtents
                && a.scaleFactor == b.scaleFactor;
        }

        private static readonly string[] s_Tags = { "b", "i", "size", "color", "material", "quad" };

        // Length of a rich-text tag starting at index, or 0 when no tag starts there.
        private static int TagLength(string s, int index)
        {
            if (s[index] != '<') return 0;
            int close = s.IndexOf('>', index);
            if (close < 0) return 0;
            string inner = s.Substring(index + 1, close - index - 1);
            if (inner.StartsWith("/")) inner = inner.Substring(1);
            int eq = inner.IndexOfAny(new[] { '=', ' ' });
            string name = eq >= 0 ? inner.Substring(0, eq) : inner;
            foreach (string tag in s_Tags)
                if (name == tag) return close - index + 1;
            return 0;
        }

        /// <summary>
        /// Layout reads neither scaleFactor, font, fontStyle nor textAnchor, so sizes come out
        /// unscaled and alike for every font and each line starts at x 0, where Unity scales by
        /// scaleFactor and aligns lines by the anchor.
        /// </summary>
        private static void Layout(string str, TextGenerationSettings settings, int fontSize, bool truncate,
            List<UILineInfo> lines, List<UICharInfo> chars, out int visible, out float width, out float height)
        {
            str = str ?? string.Empty;
            if (lines != null) { lines.Clear(); chars.Clear(); }
            float advance = fontSize * 0.5f;
            float lineHeight = fontSize * (settings.lineSpacing != 0f ? settings.lineSpacing : 1f);
            float maxWidth = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f
                ? settings.generationExtents.x : float.MaxValue;
            float maxHeight = truncate && settings.verticalOverflow == VerticalWrapMode.Truncate && settings.generationExtents.y > 0f
                ? settings.generationExtents.y : float.MaxValue;

            // Widths of each character (0 for tags when rich text is on).
            var widths = new float[str.Length];
            for (int i = 0; i < str.Length; )
            {
                int tag = settings.richText ? TagLength(str, i) : 0;
                if (tag > 0) { i += tag; continue; }
                widths[i] = str[i] == '\n' ? 0f : advance;
                i++;
            }

            // Line starts: break at '\n', and wrap before the word that would pass maxWidth.
            var starts = new List<int> { 0 };
            var lineWidths = new List<float>();
            float x = 0f;
            int lastSpace = -1;
            float widthAtSpace = 0f;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (c == '\n')
                {
                    lineWidths.Add(x);
                    starts.Add(i + 1);
                    x = 0f; lastSpace = -1;
                    continue;
                }
                if (c == ' ') { lastSpace = i; widthAtSpace = x; x += widths[i]; continue; }
                if (x + widths[i] > maxWidth && widths[i] > 0f && i > starts[starts.Count - 1])
                {
                    if (lastSpace >= starts[starts.Count - 1])
                    {
                        lineWidths.Add(widthAtSpace);
                        starts.Add(lastSpace + 1);
                        x = 0f;
                        for (int j = lastSpace + 1; j < i; j++) x += widths[j];
                    }
                    else
                    {
                        lineWidths.Add(x);
                        starts.Add(i);
                        x = 0f;
                    }
                    lastSpace = -1;
                }
                x += widths[i];
            }
            lineWidths.Add(x);

            visible = str.Length;
            width = 0f;
            height = 0f;
            for (int l = 0; l < starts.Count; l++)
            {
                if (height + lineHeight > maxHeight + 0.001f)
                {
                    visible = starts[l];
                    break;
                }
                if (lines != null)
                    lines.Add(new UILineInfo { startCharIdx = starts[l], height = Mathf.RoundToInt(lineHeight), topY = -height, leading = 0f });
                height += lineHeight;
                if (lineWidths[l] > width) width = lineWidths[l];
            }

            if (chars != null)
            {
                int line = 0;
                float cx = 0f;
                for (int i = 0; i < visible; i++)
                {
                    while (line + 1 < starts.Count && starts[line + 1] <= i) { line++; cx = 0f; }
                    chars.Add(new UICharInfo { cursorPos = new Vector2(cx, -line * lineHeight), charWidth = widths[i] });
                    cx += widths[i];
                }
            }
        }
    }
}
