/*
 * Shows or hides the scene controller's cinematic bars over the action's duration, as set by type,
 * but only while the cutscene is playing. SetDefaults gives new instances a one-second duration,
 * and End does nothing.
 */
using UnityEngine;

namespace CinemaDirector
{
	[CutsceneItem("CrossingSouls/Effects", "Cinematic Bars",CutsceneItemGenre.GlobalItem)]
	public class PutCinematicBars : CinemaGlobalAction
	{
	    public enum FadeType
	    {
	      In,
	      Out
	    }

	    public FadeType type;

        /// <summary>
        /// Set the default settings for this CinemaAction
        /// </summary>
        public override void SetDefaults()
        {
            duration = 1;
        }

	    public override void Trigger()
	    {
				// In any other cutscene state the bars are left unchanged.
				if(Cutscene.State != Cutscene.CutsceneState.Playing)
				{
					return;
				}

		switch(type)
		{
			case FadeType.In:
				GameManager.SceneController.CinematicsBars.Show(duration);
			break;
			case FadeType.Out:
				GameManager.SceneController.CinematicsBars.Hide(duration);
			break;
		}
	    }

	    /// <summary>
	    /// Stop the cutscene event.
	    /// </summary>
	    public override void End() { }
	}
}
