// Stand-in for the engine (UnityEngine.UI): Image and RawImage (data holders; SetNativeSize sizes the rect).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }
        public enum FillMethod { Horizontal = 0, Vertical = 1, Radial90 = 2, Radial180 = 3, Radial360 = 4 }
        public enum OriginHorizontal { Left = 0, Right = 1 }
        public enum OriginVertical { Bottom = 0, Top = 1 }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        [System.NonSerialized] private Sprite m_OverrideSprite;

        protected Image() { }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        // The sprite shown: the override when there is one, else sprite.
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
            set
            {
                if (m_OverrideSprite == value) return;
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; SetVerticesDirty(); } }
        public bool fillCenter { get { return m_FillCenter; } set { m_FillCenter = value; SetVerticesDirty(); } }
        /// <summary>
        /// Resets fillOrigin to 0 on every set, even when the same method is assigned again; the
        /// engine resets it only when the value actually changes.
        /// </summary>
        public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; m_FillOrigin = 0; SetVerticesDirty(); } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public bool fillClockwise { get { return m_FillClockwise; } set { m_FillClockwise = value; SetVerticesDirty(); } }
        public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; SetVerticesDirty(); } }

        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = overrideSprite != null ? overrideSprite.pixelsPerUnit : 100f;
                Canvas c = canvas;
                float referencePixelsPerUnit = c != null ? c.referencePixelsPerUnit : 100f;
                return spritePixelsPerUnit / referencePixelsPerUnit;
            }
        }

        /// <summary>
        /// Always the full sprite rect divided by pixelsPerUnit; the engine's Image gives the
        /// sprite's border-based minimum size instead when type is Sliced or Tiled.
        /// </summary>
        public virtual float preferredWidth { get { return overrideSprite != null ? overrideSprite.rect.width / pixelsPerUnit : 0f; } }
        public virtual float preferredHeight { get { return overrideSprite != null ? overrideSprite.rect.height / pixelsPerUnit : 0f; } }

        public override void SetNativeSize()
        {
            Sprite active = overrideSprite;
            if (active == null) return;
            float w = active.rect.width / pixelsPerUnit;
            float h = active.rect.height / pixelsPerUnit;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(w, h);
            SetAllDirty();
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage() { }

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; SetVerticesDirty(); } }

        public override void SetNativeSize()
        {
            Texture tex = texture;
            if (tex == null) return;
            int w = Mathf.RoundToInt(tex.width * uvRect.width);
            int h = Mathf.RoundToInt(tex.height * uvRect.height);
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(w, h);
        }
    }
}
