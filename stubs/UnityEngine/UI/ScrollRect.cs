// Stand-in for the engine (UnityEngine.UI): ScrollRect (content position from normalized positions, velocity), CanvasScaler.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Positions are measured as the engine measures them: the content's corners in the viewport's local
    // space against the viewport's rect. The velocity moves the content each LateUpdate (unscaled time)
    // and decays with decelerationRate when inertia is on.
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        /// <summary>
        /// Elastic is stored, but LateUpdate never pulls overshooting content back, unlike Unity's
        /// ScrollRect, which springs it back using elasticity.
        /// </summary>
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        /// <summary>
        /// No drag or scroll-wheel handling exists here, so this value has no effect, unlike
        /// Unity's ScrollRect, which scales wheel scrolling by it.
        /// </summary>
        [SerializeField] private float m_ScrollSensitivity = 1.0f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        [System.NonSerialized] private Vector2 m_Velocity;

        protected ScrollRect() { }

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

        public virtual void StopMovement() { m_Velocity = Vector2.zero; }

        // Bounds of the view and of the content (at least as large as the view) in the view's space.
        private void GetBounds(out Vector2 viewMin, out Vector2 viewSize, out Vector2 contentMin, out Vector2 contentSize)
        {
            Rect vr = viewRect.rect;
            viewMin = vr.min;
            viewSize = vr.size;
            if (m_Content == null)
            {
                contentMin = viewMin;
                contentSize = viewSize;
                return;
            }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = viewRect.InverseTransformPoint(corners[i]);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            contentSize = max - min;
            Vector2 center = (min + max) * 0.5f;
            Vector2 excess = viewSize - contentSize;
            if (excess.x > 0) { center.x -= excess.x * (m_Content.pivot.x - 0.5f); contentSize.x = viewSize.x; }
            if (excess.y > 0) { center.y -= excess.y * (m_Content.pivot.y - 0.5f); contentSize.y = viewSize.y; }
            contentMin = center - contentSize * 0.5f;
        }

        private float GetNormalized(int axis)
        {
            Vector2 viewMin, viewSize, contentMin, contentSize;
            GetBounds(out viewMin, out viewSize, out contentMin, out contentSize);
            if (contentSize[axis] <= viewSize[axis]) return viewMin[axis] > contentMin[axis] ? 1 : 0;
            return (viewMin[axis] - contentMin[axis]) / (contentSize[axis] - viewSize[axis]);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            Vector2 viewMin, viewSize, contentMin, contentSize;
            GetBounds(out viewMin, out viewSize, out contentMin, out contentSize);
            float hiddenLength = contentSize[axis] - viewSize[axis];
            float contentBoundsMinPosition = viewMin[axis] - value * hiddenLength;
            Vector3 localPosition = m_Content.localPosition;
            float newLocalPosition = localPosition[axis] + contentBoundsMinPosition - contentMin[axis];
            if (Mathf.Abs(localPosition[axis] - newLocalPosition) > 0.01f)
            {
                localPosition[axis] = newLocalPosition;
                m_Content.localPosition = localPosition;
                m_Velocity[axis] = 0;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalizedPosition(value, 1); } }

        protected virtual void LateUpdate()
        {
            if (m_Content == null || m_Velocity == Vector2.zero) return;
            float deltaTime = Time.unscaledDeltaTime;
            Vector2 v = m_Velocity;
            if (!m_Horizontal) v.x = 0;
            if (!m_Vertical) v.y = 0;
            // With inertia off, the content still moves one frame's worth of velocity before the
            // velocity is zeroed, whereas Unity's ScrollRect zeroes it without moving.
            m_Content.anchoredPosition += v * deltaTime;
            if (m_MovementType == MovementType.Clamped)
            {
                if (m_Horizontal) ClampAxis(0);
                if (m_Vertical) ClampAxis(1);
            }
            if (m_Inertia)
            {
                m_Velocity *= Mathf.Pow(m_DecelerationRate, deltaTime);
                if (Mathf.Abs(m_Velocity.x) < 1) m_Velocity.x = 0;
                if (Mathf.Abs(m_Velocity.y) < 1) m_Velocity.y = 0;
            }
            else
            {
                m_Velocity = Vector2.zero;
            }
            // Fires only while a velocity is pending, unlike Unity's ScrollRect, which fires
            // whenever the bounds or the content position changed since the last frame.
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        private void ClampAxis(int axis)
        {
            float n = GetNormalized(axis);
            if (n < 0f || n > 1f) SetNormalizedPosition(Mathf.Clamp01(n), axis);
        }
    }

    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [Range(0, 1)] [SerializeField] protected float m_MatchWidthOrHeight = 0;

        protected CanvasScaler() { }

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        /// <summary>
        /// No OnDisable exists, so the canvas keeps its last factor, whereas Unity's scaler resets
        /// it to 1 and the reference pixels per unit to 100.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        // Each frame the canvas gets the scale factor of the mode, as the engine's scaler gives it.
        protected virtual void Update() { Handle(); }

        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas) return;
            float factor = m_ScaleFactor;
            // ConstantPhysicalSize falls back to the fixed scaleFactor here, unlike Unity's
            // scaler, which derives the factor from the screen DPI.
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                Vector2 screenSize = new Vector2(Screen.width, Screen.height);
                switch (m_ScreenMatchMode)
                {
                    case ScreenMatchMode.MatchWidthOrHeight:
                        float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, 2);
                        float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, 2);
                        factor = Mathf.Pow(2, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
                        break;
                    case ScreenMatchMode.Expand:
                        factor = Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                        break;
                    case ScreenMatchMode.Shrink:
                        factor = Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                        break;
                }
            }
            canvas.scaleFactor = factor;
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }
    }
}
