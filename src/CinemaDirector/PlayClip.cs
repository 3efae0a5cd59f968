/*
 * Plays Clip once through AudioManager.PlayOneShotClip with the set volume scale, mixer group and
 * spatial blend; nothing here tracks or stops it afterwards.
 */
using UnityEngine;
using CrossingSouls.Audio;
using UnityEngine.Audio;
using CinemaDirector.Helpers;

namespace CinemaDirector
{
	[CutsceneItem ("CrossingSouls/Audio", "Play Clip", CutsceneItemGenre.GlobalItem)]
	public class PlayClip : CinemaGlobalEvent
	{
		public AudioClip Clip;
		public float VolumeScale = 1f;
		public AudioMixerGroup Group;
		public float SpatialBlend;
		
		public override void Trigger ()
		{
			AudioManager.PlayOneShotClip(Clip,VolumeScale,Group,SpatialBlend);
		}
	}
}
