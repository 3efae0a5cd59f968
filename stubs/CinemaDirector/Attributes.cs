// Stand-in for the cutscene add-on (CinemaDirector): item attribute and the add-on's enums.
using System;

namespace CinemaDirector
{
    public enum CutsceneItemGenre { GlobalItem, ActorItem, MecanimItem, CurveClipItem }

    // How a trigger starts its cutscene (the game's triggers name both OnStart and PlayOnStart).
    public enum StartMethod { OnStart, OnTrigger, None }

    public enum RevertMode { Revert, Finalize }

    [AttributeUsage(AttributeTargets.Class)]
    public class CutsceneItemAttribute : Attribute
    {
        public readonly string Category;
        public readonly string Label;
        public readonly CutsceneItemGenre[] Genres;

        public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
        {
            Category = category;
            Label = label;
            Genres = genres;
        }
    }
}
