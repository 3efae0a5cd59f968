// Stand-in for the engine (UnityEngine.UI): Graphic (colour, material, canvasRenderer, cross-fades), MaskableGraphic.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasRenderer))]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        private static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        [System.NonSerialized] private CanvasRenderer m_CanvasRenderer;

        protected Graphic() { }

        /// <summary>
        /// The default material is built here from Shader.Find("UI/Default") and cached in
        /// s_DefaultUI, where the engine's Graphic takes Canvas.GetDefaultCanvasMaterial() instead.
        /// </summary>
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null) s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return s_DefaultUI;
            }
        }

        public virtual Color color { get { return m_Color; } set { m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        /// <summary>
        /// Always -1 in this stub; the engine's Graphic returns canvasRenderer.absoluteDepth, the
        /// graphic's draw order on its canvas.
        /// </summary>
        public int depth { get { return -1; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        /// <summary>
        /// Returns material unchanged; the engine's Graphic passes it through each
        /// IMaterialModifier component on the object, such as a mask, before rendering.
        /// </summary>
        public virtual Material materialForRendering { get { return material; } }

        // Nothing is drawn: the dirty marks and rebuilds have no work to do.
        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        public virtual void SetNativeSize() { }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        /// <summary>
        /// Only the base call runs here; the engine's Graphic also clears its canvasRenderer and
        /// unregisters itself from the canvas's graphic and rebuild registries.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (canvasRenderer == null || (!useRGB && !useAlpha)) return;
            Color currentColor = canvasRenderer.GetColor();
            if (currentColor.Equals(targetColor))
            {
                GraphicTweens.Stop(this);
                return;
            }
            GraphicTweens.Start(this, currentColor, targetColor, duration, ignoreTimeScale, useRGB, useAlpha);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(CreateColorFromAlpha(alpha), duration, ignoreTimeScale, true, false);
        }

        private static Color CreateColorFromAlpha(float alpha)
        {
            var alphaColor = Color.black;
            alphaColor.a = alpha;
            return alphaColor;
        }
    }

    // The running cross-fades, one per graphic, moved on Engine.LateTick (scaled or unscaled time). A
    // fade on an inactive object ends at once; a fade stops when its object is destroyed or deactivated.
    internal static class GraphicTweens
    {
        private sealed class Tween
        {
            public Graphic graphic;
            public Color start, target;
            public float duration, elapsed;
            public bool ignoreTimeScale, useRGB, useAlpha;

            public void Apply(float percentage)
            {
                Color c = Color.Lerp(start, target, percentage);
                if (!useRGB) { c.r = start.r; c.g = start.g; c.b = start.b; }
                if (!useAlpha) c.a = start.a;
                graphic.canvasRenderer.SetColor(c);
            }
        }

        private static readonly List<Tween> s_Tweens = new List<Tween>();

        static GraphicTweens()
        {
            Engine.LateTick += Tick;
            Engine.Resetting += () => s_Tweens.Clear();
        }

        public static void Stop(Graphic graphic)
        {
            s_Tweens.RemoveAll(t => ReferenceEquals(t.graphic, graphic));
        }

        public static void Start(Graphic graphic, Color start, Color target, float duration, bool ignoreTimeScale, bool useRGB, bool useAlpha)
        {
            Stop(graphic);
            var tween = new Tween
            {
                graphic = graphic, start = start, target = target, duration = duration,
                ignoreTimeScale = ignoreTimeScale, useRGB = useRGB, useAlpha = useAlpha
            };
            if (duration <= 0f || !graphic.gameObject.activeInHierarchy)
            {
                tween.Apply(1f);
                return;
            }
            s_Tweens.Add(tween);
        }

        private static void Tick(float deltaTime)
        {
            foreach (var tween in s_Tweens.ToArray())
            {
                if (tween.graphic == null || !tween.graphic.gameObject.activeInHierarchy)
                {
                    s_Tweens.Remove(tween);
                    continue;
                }
                tween.elapsed += tween.ignoreTimeScale ? Time.unscaledDeltaTime : deltaTime;
                if (tween.elapsed >= tween.duration)
                {
                    tween.Apply(1f);
                    s_Tweens.Remove(tween);
                }
                else
                {
                    tween.Apply(Mathf.Clamp01(tween.elapsed / tween.duration));
                }
            }
        }
    }

    public interface IMaskable { void RecalculateMasking(); }

    public abstract class MaskableGraphic : Graphic, IMaskable
    {
        [SerializeField] private bool m_Maskable = true;

        public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }

        /// <summary>
        /// Empty here; the engine's MaskableGraphic releases its stencil material and marks the
        /// material dirty so that masking is recomputed.
        /// </summary>
        public virtual void RecalculateMasking() { }
    }
}
