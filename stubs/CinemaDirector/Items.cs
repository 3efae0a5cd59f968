// Stand-in for the cutscene add-on (CinemaDirector): timeline items (events and actions, global and per actor).
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
    // An item is a component on a child object of its track.
    public abstract class TimelineItem : MonoBehaviour
    {
        [SerializeField]
        protected float firetime = 0f;

        // play state kept by the director: triggered (events: fired) and ended (actions)
        internal bool m_triggered, m_ended;

        public float Firetime { get { return firetime; } set { firetime = value; } }

        public TimelineTrack TimelineTrack { get { return Ancestor<TimelineTrack>(transform); } }

        public Cutscene Cutscene
        {
            get
            {
                var track = TimelineTrack;
                return track != null ? track.Cutscene : Ancestor<Cutscene>(transform);
            }
        }

        public virtual void Initialize() { }
        public virtual void Stop() { }
        public virtual void SetDefaults() { }

        internal static T Ancestor<T>(Transform from) where T : Component
        {
            for (var t = from == null ? null : from.parent; t != null; t = t.parent)
            {
                var c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }
    }

    public abstract class TimelineAction : TimelineItem
    {
        [SerializeField]
        protected float duration = 0f;

        public float Duration { get { return duration; } set { duration = value; } }
    }

    public abstract class CinemaGlobalEvent : TimelineItem
    {
        public abstract void Trigger();
        public virtual void Reverse() { }
    }

    public abstract class CinemaGlobalAction : TimelineAction
    {
        public abstract void Trigger();
        public virtual void UpdateTime(float time, float deltaTime) { }
        public abstract void End();
    }

    public abstract class CinemaActorEvent : TimelineItem
    {
        public ActorTrackGroup ActorTrackGroup
        {
            get { var track = TimelineTrack; return track != null ? track.TrackGroup as ActorTrackGroup : null; }
        }

        public abstract void Trigger(GameObject actor);
        public virtual void Reverse(GameObject actor) { }
    }

    public abstract class CinemaActorAction : TimelineAction
    {
        public abstract void Trigger(GameObject Actor);
        public virtual void UpdateTime(GameObject Actor, float time, float deltaTime) { }
        public virtual void SetTime(GameObject Actor, float time, float deltaTime) { }
        public abstract void End(GameObject Actor);

        // The actors of this item's track (an actor track: its group's actor).
        public List<Transform> GetActors()
        {
            var list = new List<Transform>();
            var track = TimelineTrack as IActorTrack;
            if (track != null && track.Actor != null) list.Add(track.Actor);
            return list;
        }
    }
}
