// Stand-in for the cutscene add-on (CinemaDirector): track groups and tracks (tracks are children of their
// group, items children of their track).
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
    public interface IActorTrack
    {
        Transform Actor { get; }
    }

    public class TrackGroup : MonoBehaviour
    {
        internal Cutscene Cutscene { get { return TimelineItem.Ancestor<Cutscene>(transform); } }

        // the active tracks on the direct children, in child order
        internal TimelineTrack[] GetTracks()
        {
            var list = new List<TimelineTrack>();
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeInHierarchy) continue;
                list.AddRange(child.GetComponents<TimelineTrack>());
            }
            return list.ToArray();
        }
    }

    // Its tracks play for one actor.
    public class ActorTrackGroup : TrackGroup
    {
        [SerializeField]
        private Transform actor;

        public Transform Actor { get { return actor; } set { actor = value; } }
    }

    // The group of the cutscene's global tracks.
    public class DirectorGroup : TrackGroup { }

    public abstract class TimelineTrack : MonoBehaviour
    {
        internal TrackGroup TrackGroup { get { return TimelineItem.Ancestor<TrackGroup>(transform); } }

        internal Cutscene Cutscene
        {
            get
            {
                var group = TrackGroup;
                return group != null ? group.Cutscene : TimelineItem.Ancestor<Cutscene>(transform);
            }
        }

        // the items on the active direct children, by fire time (child order for equal times)
        internal TimelineItem[] GetTimelineItems()
        {
            var list = new List<TimelineItem>();
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeInHierarchy) continue;
                list.AddRange(child.GetComponents<TimelineItem>());
            }
            var sorted = new List<TimelineItem>();
            foreach (var item in list)
            {
                int i = sorted.Count;
                while (i > 0 && sorted[i - 1].Firetime > item.Firetime) i--;
                sorted.Insert(i, item);
            }
            return sorted.ToArray();
        }

        // the actors the items of this track play for (none for a global track)
        internal virtual List<GameObject> PlayActors() { return null; }
    }

    // Holds global events and actions.
    public class GlobalItemTrack : TimelineTrack { }

    // Holds actor events and actions; they play for the actor of the track's group.
    public class ActorItemTrack : TimelineTrack, IActorTrack
    {
        public Transform Actor
        {
            get { var group = TrackGroup as ActorTrackGroup; return group != null ? group.Actor : null; }
        }

        internal override List<GameObject> PlayActors()
        {
            var list = new List<GameObject>();
            var actor = Actor;
            if (actor != null) list.Add(actor.gameObject);
            return list;
        }
    }
}
