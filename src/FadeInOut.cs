/*
 * Fades the screen in or out in the set colour over the action's duration, or applies FadeNone
 * with that colour, through the scene controller. End does nothing, so a fade runs to its own end.
 */
using UnityEngine;
using CinemaDirector;

[CutsceneItem("CrossingSouls/Effects","FadeInOut",CutsceneItemGenre.GlobalItem)]
public class FadeInOut : CinemaGlobalAction
{
    public enum FadeType
    {
		None,
      In,
      Out
    }

    public FadeType fade;
	public Color color = Color.black;

    public override void Trigger()
    {
			// Returns only when the cutscene is not playing and the application is not in play
			// mode; in play mode the fade runs in any cutscene state.
			if(Cutscene.State != Cutscene.CutsceneState.Playing && !Application.isPlaying)
			{
				return;
			}

      switch(fade)
      {
				case FadeType.None:
				GameManager.SceneController.FadeNone(color);
				break;
        case FadeType.In:
					GameManager.SceneController.FadeIn(duration,color,null);
        break;
        case FadeType.Out:
					GameManager.SceneController.FadeOut(duration,color,null);
        break;
      }
    }

    /// <summary>
    /// Stop the cutscene event.
    /// </summary>
    public override void End() { }
}
