// Stand-in for the 2D camera add-on (Com.LuisPedroFonseca.ProCamera2D): the camera following weighted targets.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Imitates the add-on's camera with weighted follow targets, influence changes timed per
    /// target, per-frame and queued influences, and a singleton that the cinematics and extensions
    /// reach.
    /// </summary>
    [Serializable]
    public class CameraTarget
    {
        public Transform TargetTransform;
        public float TargetInfluenceH = 1f;
        public float TargetInfluenceV = 1f;
        public Vector2 TargetOffset;
    }

    // Each LateUpdate the camera's transform (x, y) moves toward the point of its targets (positions plus offsets,
    // weighted by their horizontal and vertical influences) plus this frame's influences, a part dt/smoothness of
    // the way (all of it when the smoothness is 0). While a cinematic plays, the cinematic sets the point.
    // Influence changes over a duration are linear; a target removed over a duration fades to 0 first.
    public class ProCamera2D : MonoBehaviour
    {
        static ProCamera2D s_instance;

        static ProCamera2D() { Engine.Resetting += () => s_instance = null; }

        public static ProCamera2D Instance
        {
            get
            {
                if (s_instance == null) s_instance = FindObjectOfType<ProCamera2D>();
                return s_instance;
            }
        }

        public List<CameraTarget> CameraTargets = new List<CameraTarget>();
        public float HorizontalFollowSmoothness = 0.15f;
        public float VerticalFollowSmoothness = 0.15f;

        sealed class InfluenceChange
        {
            public CameraTarget Target;
            public float FromH, FromV, ToH, ToV, Duration, Elapsed;
            public bool Remove;
        }

        readonly List<InfluenceChange> m_changes = new List<InfluenceChange>();
        readonly List<Vector2> m_influences = new List<Vector2>();
        readonly List<KeyValuePair<Vector2, float>> m_timedInfluences = new List<KeyValuePair<Vector2, float>>();
        internal ProCamera2DCinematics m_cinematic;

        void Awake() { s_instance = this; }

        void OnDestroy() { if (ReferenceEquals(s_instance, this)) s_instance = null; }

        public CameraTarget AddCameraTarget(Transform targetTransform, float targetInfluenceH = 1f, float targetInfluenceV = 1f, float duration = 0f, Vector2 targetOffset = default(Vector2))
        {
            var target = new CameraTarget { TargetTransform = targetTransform, TargetInfluenceH = targetInfluenceH, TargetInfluenceV = targetInfluenceV, TargetOffset = targetOffset };
            CameraTargets.Add(target);
            if (duration > 0f)
            {
                target.TargetInfluenceH = target.TargetInfluenceV = 0f;
                Change(target, targetInfluenceH, targetInfluenceV, duration, false);
            }
            return target;
        }

        public CameraTarget GetCameraTarget(Transform targetTransform)
        {
            foreach (var target in CameraTargets)
                if (target != null && target.TargetTransform == targetTransform) return target;
            return null;
        }

        public void AdjustCameraTargetInfluence(CameraTarget cameraTarget, float targetInfluenceH, float targetInfluenceV, float duration = 0f)
        {
            if (cameraTarget == null) return;
            Change(cameraTarget, targetInfluenceH, targetInfluenceV, duration, false);
        }

        public void RemoveCameraTarget(Transform targetTransform, float duration = 0f)
        {
            var target = GetCameraTarget(targetTransform);
            if (target != null) Change(target, 0f, 0f, duration, true);
        }

        public void RemoveAllCameraTargets(float duration = 0f)
        {
            if (duration <= 0f)
            {
                CameraTargets.Clear();
                m_changes.Clear();
                return;
            }
            foreach (var target in CameraTargets.ToArray()) Change(target, 0f, 0f, duration, true);
        }

        public void MoveCameraInstantlyToPosition(Vector2 cameraPos)
        {
            var shake = ShakeOffset();
            // This stub only moves x and y and keeps z, unlike the add-on, whose camera can follow
            // on the XY, XZ or YZ plane.
            transform.position = new Vector3(cameraPos.x + shake.x, cameraPos.y + shake.y, transform.position.z);
        }

        // adds an influence (a shift of the followed point) for this frame
        public void ApplyInfluence(Vector2 influence) { m_influences.Add(influence); }

        // applies influences[i] for durations[i] seconds, one after the other
        public void ApplyInfluencesTimed(Vector2[] influences, float[] durations)
        {
            for (int i = 0; i < influences.Length && i < durations.Length; i++)
                m_timedInfluences.Add(new KeyValuePair<Vector2, float>(influences[i], durations[i]));
        }

        void Change(CameraTarget target, float h, float v, float duration, bool remove)
        {
            m_changes.RemoveAll(c => c.Target == target);
            if (duration <= 0f)
            {
                target.TargetInfluenceH = h;
                target.TargetInfluenceV = v;
                if (remove) CameraTargets.Remove(target);
                return;
            }
            m_changes.Add(new InfluenceChange { Target = target, FromH = target.TargetInfluenceH, FromV = target.TargetInfluenceV, ToH = h, ToV = v, Duration = duration, Remove = remove });
        }

        // the weighted point of the targets (false when no target has influence on either axis)
        internal bool TargetsMidPoint(out Vector2 point)
        {
            point = BasePosition();
            float sumH = 0f, sumV = 0f, x = 0f, y = 0f;
            foreach (var target in CameraTargets)
            {
                if (target == null || target.TargetTransform == null) continue;
                var p = target.TargetTransform.position;
                x += (p.x + target.TargetOffset.x) * target.TargetInfluenceH;
                y += (p.y + target.TargetOffset.y) * target.TargetInfluenceV;
                sumH += target.TargetInfluenceH;
                sumV += target.TargetInfluenceV;
            }
            if (sumH > 0f) point.x = x / sumH;
            if (sumV > 0f) point.y = y / sumV;
            return sumH > 0f || sumV > 0f;
        }

        // the camera's position without the shake
        internal Vector2 BasePosition()
        {
            var shake = ShakeOffset();
            var p = transform.position;
            return new Vector2(p.x - shake.x, p.y - shake.y);
        }

        Vector2 ShakeOffset()
        {
            var shake = GetComponent<ProCamera2DShake>();
            return shake != null ? shake.m_applied : Vector2.zero;
        }

        void LateUpdate()
        {
            float dt = Time.deltaTime;
            foreach (var c in m_changes.ToArray())
            {
                c.Elapsed += dt;
                float f = Mathf.Clamp01(c.Elapsed / c.Duration);
                c.Target.TargetInfluenceH = Mathf.Lerp(c.FromH, c.ToH, f);
                c.Target.TargetInfluenceV = Mathf.Lerp(c.FromV, c.ToV, f);
                if (f < 1f) continue;
                m_changes.Remove(c);
                if (c.Remove) CameraTargets.Remove(c.Target);
            }

            Vector2 influence = Vector2.zero;
            foreach (var i in m_influences) influence += i;
            m_influences.Clear();
            if (m_timedInfluences.Count > 0)
            {
                var head = m_timedInfluences[0];
                influence += head.Key;
                if (head.Value - dt <= 0f) m_timedInfluences.RemoveAt(0);
                else m_timedInfluences[0] = new KeyValuePair<Vector2, float>(head.Key, head.Value - dt);
            }

            Vector2 position = BasePosition();
            if (m_cinematic != null && m_cinematic.IsPlaying)
            {
                position = m_cinematic.m_position;
            }
            else
            {
                Vector2 point;
                if (!TargetsMidPoint(out point) && influence == Vector2.zero) return;
                point += influence;
                position.x = Approach(position.x, point.x, HorizontalFollowSmoothness, dt);
                position.y = Approach(position.y, point.y, VerticalFollowSmoothness, dt);
            }
            MoveCameraInstantlyToPosition(position);
        }

        static float Approach(float from, float to, float smoothness, float dt)
        {
            if (smoothness <= 0f) return to;
            return from + (to - from) * Mathf.Clamp01(dt / smoothness);
        }
    }
}
