/*
 * Serializable description of one race stage. It holds the engine clip to play, the pps value the
 * player controller uses to size its tap impulse, and an ordered list of sub-stages, each naming
 * the required button and how long it lasts.
 */
namespace CrossingSouls.Arcade.Races
{
	using System;

	[Serializable]
	public class ArcadeRacesStage  
	{
		public UnityEngine.AudioClip engineClip;
		public float totalDuration;
		public float pps;

		public ArcadeRacesSubStage[] subStages;

		[Serializable]
		public class ArcadeRacesSubStage
		{
			public enum Buttons
            {
                Option1,
                Option2,
                Option3,
            }

			public Buttons button;
			public float duration;
		}
	}
}
