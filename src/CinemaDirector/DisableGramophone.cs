/*
 * Cutscene event that, when triggered, finds a ShakeAndMusic component in the scene and destroys
 * its whole game object.
 */
using CinemaDirector;
using UnityEngine;

namespace CinemaDirector
{
	[CutsceneItemAttribute("CrossingSouls/Levels/lv04", "Disable Gramophone", CutsceneItemGenre.GlobalItem)]
	public class DisableGramophone : CinemaGlobalEvent
	{

		public override void Trigger()
		{
			ShakeAndMusic shakeAndMusic = FindObjectOfType(typeof(ShakeAndMusic)) as ShakeAndMusic;
			// No instance found means there is nothing to remove, so the event does nothing.
			if(shakeAndMusic != null)
			{
				Destroy(shakeAndMusic.gameObject);
			}
		}

	}
}
