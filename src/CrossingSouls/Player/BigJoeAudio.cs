/*
 * Adds Big Joe's blocking sounds to CharacterAudio, playing the charge and release clips as
 * one-shots on the combat audio source.
 */
using CrossingSouls.Entity.Core;

using UnityEngine;

namespace CrossingSouls.Player
{
	public class BigJoeAudio : CharacterAudio
	{
		/// <summary>
		/// Casts the base container with as on every access.
		/// </summary>
		private BigJoeAudioContainer _bigJoeAudioContainer { get { return characterAudioContainer as BigJoeAudioContainer; } }

		#region Combat

		public void PlayBlockingLoadingAudioClip()
		{
			combatAudioSource.PlayOneShot(_bigJoeAudioContainer.blockingLoading);
		}

		public void PlayBlockingExplosionAudioClip()
		{
			combatAudioSource.PlayOneShot(_bigJoeAudioContainer.blockingExplosion);
		}

		#endregion
	}
}
