// Stand-in for the 2D camera add-on (Com.LuisPedroFonseca.ProCamera2D): cinematics (the camera visiting targets).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Imitates the add-on's cinematics with a list of targets, each with ease-in and hold times,
    /// and a component that walks the camera through them by placing it directly each frame.
    /// </summary>
    [Serializable]
    public class CinematicTarget
    {
        public Transform TargetTransform;
        public float EaseInDuration = 1f;
        public float HoldDuration = 1f;
        public EaseType EaseType = EaseType.EaseOut;
    }

    [Serializable]
    public class CinematicEvent : UnityEvent<int> { }

    // Play raises OnCinematicStarted, then for each target in turn (targets added while playing are visited too)
    // moves the camera from where it was to the target over EaseInDuration (eased), raises
    // OnCinematicTargetReached(index), holds HoldDuration, and after the last one hands the camera back to its
    // targets and raises OnCinematicFinished. Stop finishes at once. The clock is the engine's scaled deltaTime.
    public class ProCamera2DCinematics : MonoBehaviour
    {
        public List<CinematicTarget> CinematicTargets = new List<CinematicTarget>();
        /// <summary>
        /// This stub never reads this flag and draws no letterbox, unlike the add-on, which shows
        /// bars while a cinematic plays.
        /// </summary>
        public bool UseLetterbox = true;
        public UnityEvent OnCinematicStarted = new UnityEvent();
        public CinematicEvent OnCinematicTargetReached = new CinematicEvent();
        public UnityEvent OnCinematicFinished = new UnityEvent();

        bool m_playing, m_paused, m_holding;
        int m_index;
        float m_elapsed;
        Vector2 m_from;
        internal Vector2 m_position;

        public bool IsPlaying { get { return m_playing; } }

        public void Play()
        {
            if (m_playing) return;
            m_playing = true;
            m_paused = m_holding = false;
            m_index = 0;
            m_elapsed = 0f;
            var camera = ProCamera2D.Instance;
            if (camera != null)
            {
                camera.m_cinematic = this;
                m_from = camera.BasePosition();
            }
            else m_from = transform.position;
            m_position = m_from;
            if (OnCinematicStarted != null) OnCinematicStarted.Invoke();
        }

        public void Pause() { if (m_playing) m_paused = true; }

        public void Unpause() { m_paused = false; }

        public void Stop() { if (m_playing) Finish(); }

        void Update()
        {
            if (!m_playing || m_paused) return;
            if (m_index >= CinematicTargets.Count) { Finish(); return; }

            var target = CinematicTargets[m_index];
            Vector2 goal = target != null && target.TargetTransform != null ? (Vector2)target.TargetTransform.position : m_position;
            m_elapsed += Time.deltaTime;
            if (!m_holding)
            {
                float f = target != null && target.EaseInDuration > 0f ? m_elapsed / target.EaseInDuration : 1f;
                var ease = target != null ? target.EaseType : EaseType.Linear;
                m_position = new Vector2(Utils.EaseFromTo(m_from.x, goal.x, f, ease), Utils.EaseFromTo(m_from.y, goal.y, f, ease));
                MoveCamera();
                if (f < 1f) return;
                m_holding = true;
                m_elapsed = 0f;
                if (OnCinematicTargetReached != null) OnCinematicTargetReached.Invoke(m_index);
                return;
            }
            m_position = goal;
            MoveCamera();
            if (target != null && m_elapsed < target.HoldDuration) return;
            m_index++;
            m_elapsed = 0f;
            m_holding = false;
            m_from = m_position;
            if (m_index >= CinematicTargets.Count) Finish();
        }

        void MoveCamera()
        {
            var camera = ProCamera2D.Instance;
            if (camera != null && camera.m_cinematic == this) camera.MoveCameraInstantlyToPosition(m_position);
        }

        void Finish()
        {
            m_playing = m_paused = false;
            var camera = ProCamera2D.Instance;
            if (camera != null && camera.m_cinematic == this) camera.m_cinematic = null;
            if (OnCinematicFinished != null) OnCinematicFinished.Invoke();
        }
    }
}
