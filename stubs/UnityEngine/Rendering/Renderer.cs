// Stand-in for the engine (UnityEngine): renderers (Renderer, SpriteRenderer, LineRenderer, TrailRenderer).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // Nothing is drawn: a renderer keeps what is set and works out its bounds and visibility.
        private bool m_Enabled = true;
        private Material[] m_Materials = new Material[1];
        private bool[] m_Owned = new bool[1];   // the slot holds an instance this renderer made or was given via material
        private int m_SortingOrder;
        private string m_SortingLayerName = "Default";

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { SetSlot(0, value, false); }
        }

        // Like the engine: the first access copies the shared material into an instance that this renderer then uses.
        public Material material
        {
            get { return InstanceAt(0); }
            set { SetSlot(0, value, true); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_Owned = new bool[m_Materials.Length]; }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) InstanceAt(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; for (int i = 0; i < m_Owned.Length; i++) m_Owned[i] = true; }
        }

        // Arrays are replaced, never changed in place, so a cloned renderer never shares a slot with its original.
        private void SetSlot(int i, Material m, bool owned)
        {
            Material[] mats = (Material[])m_Materials.Clone();
            bool[] own = (bool[])m_Owned.Clone();
            if (mats.Length <= i) { System.Array.Resize(ref mats, i + 1); System.Array.Resize(ref own, i + 1); }
            mats[i] = m;
            own[i] = owned;
            m_Materials = mats;
            m_Owned = own;
        }

        private Material InstanceAt(int i)
        {
            if (i >= m_Materials.Length || m_Materials[i] == null) return null;
            if (!m_Owned[i])
            {
                Material copy = new Material(m_Materials[i]);
                copy.name = m_Materials[i].name + " (Instance)";
                SetSlot(i, copy, true);
            }
            return m_Materials[i];
        }

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            // Any new name becomes a sorting layer here, with ids counted up from 0; Unity has
            // only the layers defined in the project settings, and their ids are unique numbers,
            // not list positions.
            set { m_SortingLayerName = string.IsNullOrEmpty(value) ? "Default" : value; SortingLayerIndex(m_SortingLayerName); }
        }

        // Layer ids are handed out in the order names are first used ("Default" is 0).
        public int sortingLayerID
        {
            get { return SortingLayerIndex(m_SortingLayerName); }
            set { m_SortingLayerName = value >= 0 && value < s_SortingLayers.Count ? s_SortingLayers[value] : "Default"; }
        }

        private static readonly List<string> s_SortingLayers = new List<string> { "Default" };

        private static int SortingLayerIndex(string name)
        {
            int i = s_SortingLayers.IndexOf(name);
            if (i < 0) { s_SortingLayers.Add(name); i = s_SortingLayers.Count - 1; }
            return i;
        }

        // World-space box of what the renderer draws; a renderer without geometry is a point at its position.
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!GetLocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
                Vector3 min = local.min, max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                world.Encapsulate(transform.TransformPoint(new Vector3(max.x, min.y, min.z)));
                world.Encapsulate(transform.TransformPoint(new Vector3(min.x, max.y, min.z)));
                world.Encapsulate(transform.TransformPoint(new Vector3(max.x, max.y, min.z)));
                world.Encapsulate(transform.TransformPoint(new Vector3(min.x, min.y, max.z)));
                world.Encapsulate(transform.TransformPoint(new Vector3(max.x, min.y, max.z)));
                world.Encapsulate(transform.TransformPoint(new Vector3(min.x, max.y, max.z)));
                world.Encapsulate(transform.TransformPoint(max));
                return world;
            }
        }

        /// <summary>
        /// Of the renderer types here only SpriteRenderer overrides this, so LineRenderer,
        /// TrailRenderer and ParticleSystemRenderer get a point bound and are never visible, while
        /// Unity works out their bounds from their points or particles.
        /// </summary>
        internal virtual bool GetLocalBounds(out Bounds local) { local = default(Bounds); return false; }

        // Seen by a camera: enabled, active, on a layer the camera renders, and its bounds inside the camera's view.
        public bool isVisible
        {
            get
            {
                // Unity sets isVisible from actual rendering, which also counts the Scene view and
                // shadow casting; here it is only an x and y overlap against each camera's world
                // view rect.
                if (!m_Enabled || !gameObject.activeInHierarchy) return false;
                Bounds local;
                if (!GetLocalBounds(out local)) return false;
                Bounds b = bounds;
                foreach (Camera cam in Camera.allCameras)
                {
                    if ((cam.cullingMask & (1 << gameObject.layer)) == 0) continue;
                    Rect view = cam.WorldViewRect();
                    if (b.max.x >= view.xMin && b.min.x <= view.xMax && b.max.y >= view.yMin && b.min.y <= view.yMax) return true;
                }
                return false;
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Sprite m_Sprite;
        private Color m_Color = Color.white;
        private bool m_FlipX, m_FlipY;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
        public bool flipY { get { return m_FlipY; } set { m_FlipY = value; } }

        internal override bool GetLocalBounds(out Bounds local)
        {
            if (m_Sprite == null) { local = default(Bounds); return false; }
            local = m_Sprite.bounds;
            Vector3 c = local.center;
            if (m_FlipX) c.x = -c.x;
            if (m_FlipY) c.y = -c.y;
            local.center = c;
            return true;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        /// <summary>
        /// Unity records points as the transform moves and drops them after time seconds; here the
        /// list grows only through AddPosition and shrinks only through Clear.
        /// </summary>
        private readonly List<Vector3> m_Positions = new List<Vector3>();

        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool emitting { get; set; } = true;

        public int positionCount { get { return m_Positions.Count; } }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }
        public void AddPosition(Vector3 position) { m_Positions.Add(position); }
        public void Clear() { m_Positions.Clear(); }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public bool useWorldSpace { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, Mathf.Max(0, value)); }
        }
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }
        public void SetPositions(Vector3[] positions) { m_Positions = (Vector3[])positions.Clone(); }
        public int GetPositions(Vector3[] positions)
        {
            int n = Mathf.Min(positions.Length, m_Positions.Length);
            System.Array.Copy(m_Positions, positions, n);
            return n;
        }
    }
}
