// Stand-in for the engine (UnityEngine): Camera (orthographic projection from its transform and the screen size).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// A new camera starts orthographic with size 5 in this stub, whereas a Camera added in
        /// Unity starts as perspective.
        /// </summary>
        private float m_OrthographicSize = 5f;
        private bool m_Orthographic = true;
        private float m_Aspect = -1f;        // < 0: from the pixel size
        private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }

        public float aspect
        {
            get { return m_Aspect >= 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { m_Aspect = value; }
        }
        public void ResetAspect() { m_Aspect = -1f; }

        private int TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        private int TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Rect pixelRect
        {
            get { return new Rect(m_Rect.x * TargetWidth, m_Rect.y * TargetHeight, m_Rect.width * TargetWidth, m_Rect.height * TargetHeight); }
        }
        public int pixelWidth { get { return Mathf.RoundToInt(m_Rect.width * TargetWidth); } }
        public int pixelHeight { get { return Mathf.RoundToInt(m_Rect.height * TargetHeight); } }

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera cam in allCameras)
                    if (cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        // Every enabled camera on an active object.
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
                {
                    Camera cam = (Camera)o;
                    if (cam.isActiveAndEnabled) list.Add(cam);
                }
                return list.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public void CopyFrom(Camera other)
        {
            m_Orthographic = other.m_Orthographic;
            m_OrthographicSize = other.m_OrthographicSize;
            m_Aspect = other.m_Aspect;
            m_Rect = other.m_Rect;
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags;
            cullingMask = other.cullingMask;
            depth = other.depth;
            targetTexture = other.targetTexture;
            // Unity's CopyFrom also gives this camera the other camera's layer; this stub copies
            // only the settings listed above and the transform's position and rotation.
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        // Nothing is drawn: the target (its texture, else the screen) is cleared as the clear flags say.
        public void Render()
        {
            // Skybox is filled with backgroundColor just as SolidColor is, where Unity draws the
            // skybox material; Depth and Nothing leave the target as it is here.
            if (clearFlags != CameraClearFlags.SolidColor && clearFlags != CameraClearFlags.Skybox) return;
            if (targetTexture != null) targetTexture.Fill(backgroundColor);
            else Screen.Clear(backgroundColor);
        }

        // Half the view's size in world units at the given distance in front of the camera.
        private Vector2 HalfExtents(float distance)
        {
            float halfHeight = m_Orthographic ? m_OrthographicSize : Mathf.Abs(distance) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents(local.z);
            return new Vector3(half.x != 0f ? local.x / half.x * 0.5f + 0.5f : 0.5f,
                               half.y != 0f ? local.y / half.y * 0.5f + 0.5f : 0.5f, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

        // The world rectangle the camera sees in the plane of its view (used for Renderer.isVisible).
        internal Rect WorldViewRect()
        {
            Vector3 a = ViewportToWorldPoint(new Vector3(0f, 0f, nearClipPlane));
            Vector3 b = ViewportToWorldPoint(new Vector3(1f, 1f, nearClipPlane));
            if (!m_Orthographic)
            {
                a = ViewportToWorldPoint(new Vector3(0f, 0f, farClipPlane));
                b = ViewportToWorldPoint(new Vector3(1f, 1f, farClipPlane));
            }
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }
    }
}
