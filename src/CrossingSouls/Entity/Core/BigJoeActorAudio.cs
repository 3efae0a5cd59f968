/*
 * Adds Big Joe's blocking charge and explosion sounds on the combat source, with clips from the
 * shared container.
 */
using UnityEngine;
using CrossingSouls.Entity.Core;

namespace CrossingSouls.Entity.Core
{
	public class BigJoeActorAudio : ActorAudio
	{
		private BigJoeAudioContainer _bigJoeAudioContainer
		{
			// The as-cast yields null when the container is not a BigJoeAudioContainer, so both
			// play methods would then throw.
			get { return characterAudioContainer as BigJoeAudioContainer; }
		}

		public void PlayBlockingLoadingAudioClip()
		{
			combatAudioSource.PlayOneShot(_bigJoeAudioContainer.blockingLoading);
		}

		public void PlayBlockingExplosionAudioClip()
		{
			combatAudioSource.PlayOneShot(_bigJoeAudioContainer.blockingExplosion);
		}
	}
}
