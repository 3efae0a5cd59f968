// Stand-in for the 2D camera add-on (Com.LuisPedroFonseca.ProCamera2D): parallax, pixel perfect and trigger
// influence extensions.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    // Keeps the camera position its parallax layers are placed from.
    public class ProCamera2DParallax : MonoBehaviour
    {
        public Vector3 RootPosition = Vector3.zero;

        public void CalculateParallaxObjectsOffset() { RootPosition = transform.position; }
    }

    // Sizes the camera on its object so one world unit is PixelsPerUnit * Zoom screen pixels.
    public class ProCamera2DPixelPerfect : MonoBehaviour
    {
        public float PixelsPerUnit = 32f;
        public int Zoom = 1;

        public void ResizeCameraToPixelPerfect()
        {
            var camera = GetComponent<Camera>();
            if (camera == null) return;
            camera.orthographicSize = Screen.height / (2f * PixelsPerUnit * Mathf.Max(1, Zoom));
        }
    }

    // While the camera's targets point lies in its area (centred on its position, sized by its scale) it pulls the
    // camera toward its focus point by ExclusiveInfluencePercentage of the distance, easing in and out over
    // InfluenceSmoothness seconds.
    public class ProCamera2DTriggerInfluence : MonoBehaviour
    {
        public Transform FocusPoint;
        public float InfluenceSmoothness = 0.3f;
        public float ExclusiveInfluencePercentage = 0.25f;

        float m_weight;

        void OnDisable() { m_weight = 0f; }

        void Update()
        {
            var camera = ProCamera2D.Instance;
            Vector2 point;
            if (camera == null || !camera.TargetsMidPoint(out point)) return;

            Vector2 centre = transform.position, size = transform.lossyScale;
            bool inside = Mathf.Abs(point.x - centre.x) <= Mathf.Abs(size.x) * 0.5f && Mathf.Abs(point.y - centre.y) <= Mathf.Abs(size.y) * 0.5f;
            float step = InfluenceSmoothness > 0f ? Time.deltaTime / InfluenceSmoothness : 1f;
            m_weight = Mathf.MoveTowards(m_weight, inside ? 1f : 0f, step);
            if (m_weight <= 0f) return;

            Vector2 focus = FocusPoint != null ? FocusPoint.position : transform.position;
            camera.ApplyInfluence((focus - point) * ExclusiveInfluencePercentage * m_weight);
        }
    }
}
