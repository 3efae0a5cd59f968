// Stand-in for the engine (UnityEngine): RectTransform, the Transform of UI objects.
namespace UnityEngine
{
    // The rectangle is kept as the engine keeps it (anchors, pivot, sizeDelta); anchoredPosition is the
    // pivot's local position relative to the anchor reference point in the parent's rect (the parent is
    // a zero rect at the origin when it is not a RectTransform).
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        private Rect ParentRect
        {
            get
            {
                var p = parent as RectTransform;
                return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 anchor = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
                return new Vector2(pr.x + pr.width * anchor.x, pr.y + pr.height * anchor.y);
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x), pr.height * (m_AnchorMax.y - m_AnchorMin.y)) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>
        /// The stored value is Transform's localPosition, so resizing the parent keeps a child's
        /// localPosition and changes its anchoredPosition, whereas the engine keeps
        /// anchoredPosition and moves the child. For example, with anchors at (1, 0.5) and
        /// localPosition x 60, a parent widened from 100 to 200 (pivot 0.5) moves the reference x
        /// from 50 to 100, so anchoredPosition x here goes from 10 to -40; in the engine it would
        /// stay 10 and localPosition x would become 110.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference; }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set
            {
                Vector2 reference = AnchorReference;
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, value.z);
            }
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { Vector2 a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { Vector2 a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { Vector2 a = anchoredPosition; m_Pivot = value; anchoredPosition = a; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 offset = value - (anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot));
                Vector2 a = anchoredPosition;
                m_SizeDelta -= offset;
                anchoredPosition = a + Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 offset = value - (anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot));
                Vector2 a = anchoredPosition;
                m_SizeDelta += offset;
                anchoredPosition = a + Vector2.Scale(offset, m_Pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect;
            Vector2 sd = m_SizeDelta;
            if (axis == Axis.Horizontal) sd.x = size - pr.width * (m_AnchorMax.x - m_AnchorMin.x);
            else sd.y = size - pr.height * (m_AnchorMax.y - m_AnchorMin.y);
            m_SizeDelta = sd;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
