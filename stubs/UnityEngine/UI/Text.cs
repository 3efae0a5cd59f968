// Stand-in for the engine (UnityEngine.UI): Text (data holder; sizes measured by the plain TextGenerator).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private bool m_AlignByGeometry;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] protected string m_Text = string.Empty;

        [System.NonSerialized] private TextGenerator m_TextCache;
        [System.NonSerialized] private TextGenerator m_TextCacheForLayout;

        protected Text() { }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text)) return;
                    m_Text = string.Empty;
                    SetVerticesDirty();
                }
                else if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }

        public Font font
        {
            get { return m_Font; }
            set
            {
                if (m_Font == value) return;
                m_Font = value;
                SetAllDirty();
            }
        }

        /// <summary>
        /// Every setter here marks everything dirty even when the value is unchanged, while Unity's
        /// setters return early on an equal value and mark only vertices and layout dirty.
        /// </summary>
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetAllDirty(); } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; SetAllDirty(); } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; SetAllDirty(); } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; SetAllDirty(); } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; SetAllDirty(); } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetAllDirty(); } }
        public bool alignByGeometry { get { return m_AlignByGeometry; } set { m_AlignByGeometry = value; SetAllDirty(); } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; SetAllDirty(); } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; SetAllDirty(); } }
        public VerticalWrapMode verticalOverflow { get { return m_VerticalOverflow; } set { m_VerticalOverflow = value; SetAllDirty(); } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; SetAllDirty(); } }

        public TextGenerator cachedTextGenerator
        {
            get { return m_TextCache ?? (m_TextCache = new TextGenerator()); }
        }

        public TextGenerator cachedTextGeneratorForLayout
        {
            get { return m_TextCacheForLayout ?? (m_TextCacheForLayout = new TextGenerator()); }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            var settings = new TextGenerationSettings();
            settings.generationExtents = extents;
            settings.fontSize = m_FontSize;
            settings.resizeTextMinSize = m_MinSize;
            settings.resizeTextMaxSize = m_MaxSize;
            settings.textAnchor = m_Alignment;
            settings.alignByGeometry = m_AlignByGeometry;
            Canvas c = canvas;
            settings.scaleFactor = c != null ? c.scaleFactor : 1f;
            settings.color = color;
            settings.font = m_Font;
            settings.pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f);
            settings.richText = m_RichText;
            settings.lineSpacing = m_LineSpacing;
            settings.fontStyle = m_FontStyle;
            settings.resizeTextForBestFit = m_BestFit;
            settings.updateBounds = false;
            settings.horizontalOverflow = m_HorizontalOverflow;
            settings.verticalOverflow = m_VerticalOverflow;
            return settings;
        }

        /// <summary>
        /// The measured width is returned as the generator gives it, while Unity divides it by
        /// pixelsPerUnit; preferredHeight below does the same and takes the rect's width rather
        /// than Unity's pixel-adjusted rect.
        /// </summary>
        public virtual float preferredWidth
        {
            get { return cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)); }
        }

        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                return cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(width, 0f)));
            }
        }

        public override string ToString() { return text; }
    }
}
