// Stand-in for the engine (UnityEngine.UI): Shadow, Outline and Mask (data holders: nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Graphic))]
    public class Shadow : UIBehaviour
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        protected Shadow() { }

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
        /// <summary>
        /// The setter stores any distance as given and nothing is redrawn. Unity's Shadow clamps
        /// each axis to plus or minus 600 and marks the graphic's vertices dirty when the value
        /// changes.
        /// </summary>
        public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; } }
        public bool useGraphicAlpha { get { return m_UseGraphicAlpha; } set { m_UseGraphicAlpha = value; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
    }

    public class Outline : Shadow
    {
        protected Outline() { }
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;

        protected Mask() { }

        public bool showMaskGraphic { get { return m_ShowMaskGraphic; } set { m_ShowMaskGraphic = value; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }
    }
}
