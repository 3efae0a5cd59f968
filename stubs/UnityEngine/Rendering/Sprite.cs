// Stand-in for the engine (UnityEngine): Sprite, a rectangle of a texture with a pivot and a pixels-per-unit scale.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;          // in pixels from the rect's bottom-left corner, as the engine reports it
        private float m_PixelsPerUnit;

        private Sprite() { }

        // pivot is normalised (0..1 of the rect), like the engine's.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Sprite s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.m_PixelsPerUnit = pixelsPerUnit;
            return s;
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        public Rect textureRect { get { return m_Rect; } }
        public Vector2 pivot { get { return m_Pivot; } }
        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

        // Local bounds in world units, the pivot at the origin.
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
                Vector3 center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit,
                                             (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
