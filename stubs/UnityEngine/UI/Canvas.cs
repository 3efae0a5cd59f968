// Stand-in for the engine (UnityEngine): Canvas, CanvasGroup, CanvasRenderer, RenderMode (data holders).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1f;

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; }
        public float planeDistance { get; set; }
        public bool pixelPerfect { get; set; }
        public float referencePixelsPerUnit { get; set; }

        public Canvas()
        {
            sortingLayerName = "Default";
            planeDistance = 100f;
            referencePixelsPerUnit = 100f;
        }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value > 0f ? value : m_ScaleFactor; }
        }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
    }

    // Groups the UI below it: alpha, interactable and blocksRaycasts (read by Selectable.IsInteractable).
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; }
        public bool interactable { get; set; }
        public bool blocksRaycasts { get; set; }
        public bool ignoreParentGroups { get; set; }

        public CanvasGroup()
        {
            alpha = 1f;
            interactable = true;
            blocksRaycasts = true;
        }
    }

    // What a Graphic would be drawn with: one colour (its alpha is GetAlpha/SetAlpha), white at first.
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;

        public bool cull { get; set; }

        public Color GetColor() { return m_Color; }
        public void SetColor(Color color) { m_Color = color; }
        public float GetAlpha() { return m_Color.a; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        /// <summary>
        /// Does nothing in this stub, since no geometry is held; Unity's Clear removes the vertices
        /// cached on the renderer.
        /// </summary>
        public void Clear() { }
    }
}
