using UnityEngine;
using CinemaDirector;

namespace CinemaDirector {
	/// <summary>
	/// This event allows the cutscene to unlock an achievement.
	/// </summary>
	[CutsceneItemAttribute("CrossingSouls", "UnlockAchivement", CutsceneItemGenre.GlobalItem)]
	public class CTSUnlockAchivement : CinemaGlobalEvent
	{
		public CrossingSouls.Core.AchivementEnum achivement;
		
		/// <summary>
		/// Unlock the achievement.
		/// </summary>
		public override void Trigger ()
		{
            GameManager.AchivementController.UnlockAchivement(achivement);
		}
	}
}
