// Stand-in for the cutscene add-on (CinemaDirector): the cutscene, playing its groups, tracks and items on the
// engine's frames.
using System;
using System.Collections.Generic;
using CinemaDirector.Helpers;
using UnityEngine;

namespace CinemaDirector
{
    public class CutsceneEventArgs : EventArgs { }

    public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

    // Groups are children of the cutscene, tracks children of their group, items children of their track.
    // Play: from Inactive the state is WaitingToStart, the items get Initialize (once, until hasBeenInitialized is
    // cleared) after the revertable ones cached their state; the next frame it is Playing and the clock runs with
    // the engine's (scaled) deltaTime. Events Trigger when the clock reaches their fire time; actions Trigger at
    // their fire time, get UpdateTime inside their span and End at its end; actor items do so for their actor.
    // At Duration (or on Stop) every item gets Stop, the cached state is reverted, the state goes Inactive and
    // CutsceneFinished is raised.
    public class Cutscene : MonoBehaviour
    {
        public enum CutsceneState { Inactive, Playing, PreviewPlaying, Scrubbing, Paused, WaitingToStart }

        [SerializeField]
        private float duration = 30f;
        [SerializeField]
        private float runningTime = 0f;

        private CutsceneState state = CutsceneState.Inactive;
        private bool hasBeenInitialized = false;
        private int playFrame;
        private readonly List<RevertInfo> revertCache = new List<RevertInfo>();
        private readonly List<KeyValuePair<TimelineTrack, TimelineItem[]>> tracks = new List<KeyValuePair<TimelineTrack, TimelineItem[]>>();

        public event CutsceneHandler CutsceneFinished;

        public CutsceneState State { get { return state; } }
        public float Duration { get { return duration; } set { duration = value; } }
        public float RunningTime { get { return runningTime; } set { runningTime = value; } }

        // Finds the groups, tracks and items of the hierarchy (active objects only); Play does it again.
        public void Optimize()
        {
            tracks.Clear();
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeInHierarchy) continue;
                foreach (var group in child.GetComponents<TrackGroup>())
                    foreach (var track in group.GetTracks())
                        tracks.Add(new KeyValuePair<TimelineTrack, TimelineItem[]>(track, track.GetTimelineItems()));
            }
        }

        public void Play()
        {
            if (state == CutsceneState.Paused)
            {
                state = CutsceneState.Playing;
                return;
            }
            if (state != CutsceneState.Inactive) return;

            Optimize();
            state = CutsceneState.WaitingToStart;
            playFrame = Time.frameCount;
            if (!hasBeenInitialized) Initialize();

            // a cutscene started at a running time skips what lies wholly before it
            foreach (var pair in tracks)
                foreach (var item in pair.Value)
                {
                    item.m_triggered = item.m_ended = false;
                    var action = item as TimelineAction;
                    if (action == null) item.m_triggered = item.Firetime < runningTime;
                    else if (action.Firetime + action.Duration <= runningTime && runningTime > 0f) item.m_triggered = item.m_ended = true;
                }
        }

        public void Pause()
        {
            if (state == CutsceneState.Playing || state == CutsceneState.WaitingToStart) state = CutsceneState.Paused;
        }

        public void Stop()
        {
            if (state == CutsceneState.Inactive) return;
            runningTime = 0f;
            foreach (var pair in tracks)
                foreach (var item in pair.Value)
                {
                    if (item == null) continue;
                    try { item.Stop(); } catch (Exception e) { Debug.LogException(e); }
                }
            for (int i = revertCache.Count - 1; i >= 0; i--)
            {
                try { revertCache[i].Revert(); } catch (Exception e) { Debug.LogException(e); }
            }
            state = CutsceneState.Inactive;
            if (CutsceneFinished != null) CutsceneFinished(this, new CutsceneEventArgs());
        }

        // Moves the clock: on a started cutscene the items crossed are played as by the frames (events crossed
        // forward Trigger, backward Reverse; actor actions in their span get SetTime).
        public void SetRunningTime(float time)
        {
            float previous = runningTime;
            runningTime = Mathf.Clamp(time, 0f, duration);
            if (state == CutsceneState.Inactive) return;
            Step(runningTime, runningTime - previous, true);
        }

        void Initialize()
        {
            revertCache.Clear();
            foreach (var pair in tracks)
                foreach (var item in pair.Value)
                {
                    var revertable = item as IRevertable;
                    if (revertable == null || revertable.RuntimeRevertMode != RevertMode.Revert) continue;
                    try
                    {
                        var infos = revertable.CacheState();
                        if (infos != null) foreach (var info in infos) if (info != null) revertCache.Add(info);
                    }
                    catch (Exception e) { Debug.LogException(e); }
                }
            foreach (var pair in tracks)
                foreach (var item in pair.Value)
                {
                    try { item.Initialize(); } catch (Exception e) { Debug.LogException(e); }
                }
            hasBeenInitialized = true;
        }

        void Update()
        {
            if (state == CutsceneState.WaitingToStart)
            {
                if (Time.frameCount <= playFrame) return;
                state = CutsceneState.Playing;
            }
            if (state != CutsceneState.Playing) return;

            float now = Mathf.Min(runningTime + Time.deltaTime, duration);
            runningTime = now;
            Step(now, Time.deltaTime, false);
            if (state == CutsceneState.Playing && runningTime >= duration) Stop();
        }

        // Plays every item for the clock at `now`; a frame stops early when an item paused or stopped the cutscene.
        void Step(float now, float deltaTime, bool scrub)
        {
            var playing = state;
            foreach (var pair in tracks.ToArray())
            {
                var actors = pair.Key != null ? pair.Key.PlayActors() : null;
                foreach (var item in pair.Value)
                {
                    if (item == null) continue;
                    try { StepItem(item, actors, now, deltaTime, scrub); }
                    catch (Exception e) { Debug.LogException(e); }
                    if (!scrub && state != playing) return;
                }
            }
        }

        static void StepItem(TimelineItem item, List<GameObject> actors, float now, float deltaTime, bool scrub)
        {
            var action = item as TimelineAction;
            if (action == null)
            {
                if (!item.m_triggered && now >= item.Firetime)
                {
                    item.m_triggered = true;
                    var globalEvent = item as CinemaGlobalEvent;
                    if (globalEvent != null) globalEvent.Trigger();
                    var actorEvent = item as CinemaActorEvent;
                    if (actorEvent != null && actors != null) foreach (var a in actors) actorEvent.Trigger(a);
                }
                else if (scrub && item.m_triggered && now < item.Firetime)
                {
                    item.m_triggered = false;
                    var globalEvent = item as CinemaGlobalEvent;
                    if (globalEvent != null) globalEvent.Reverse();
                    var actorEvent = item as CinemaActorEvent;
                    if (actorEvent != null && actors != null) foreach (var a in actors) actorEvent.Reverse(a);
                }
                return;
            }

            var globalAction = item as CinemaGlobalAction;
            var actorAction = item as CinemaActorAction;
            if (now < action.Firetime)
            {
                if (scrub) action.m_triggered = action.m_ended = false;
                return;
            }
            if (!action.m_triggered)
            {
                action.m_triggered = true;
                if (globalAction != null) globalAction.Trigger();
                if (actorAction != null && actors != null) foreach (var a in actors) actorAction.Trigger(a);
            }
            if (action.m_ended)
            {
                if (!scrub || now >= action.Firetime + action.Duration) return;
                action.m_ended = false;
            }
            float time = now - action.Firetime;
            if (now < action.Firetime + action.Duration)
            {
                if (globalAction != null) globalAction.UpdateTime(time, deltaTime);
                if (actorAction != null && actors != null)
                    foreach (var a in actors)
                        if (scrub) actorAction.SetTime(a, time, deltaTime); else actorAction.UpdateTime(a, time, deltaTime);
            }
            else
            {
                action.m_ended = true;
                if (globalAction != null) globalAction.End();
                if (actorAction != null && actors != null)
                    foreach (var a in actors)
                    {
                        if (scrub) actorAction.SetTime(a, action.Duration, deltaTime);
                        actorAction.End(a);
                    }
            }
        }
    }
}
