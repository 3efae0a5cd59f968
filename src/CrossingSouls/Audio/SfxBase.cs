/*
 * Abstract base for sound components. Awake finds an AudioSource on this object or a child. Play
 * assigns a clip, then a random pitch and volume from the two Inspector ranges, and starts it.
 */
using UnityEngine;

namespace CrossingSouls.Audio
{
    public abstract class SfxBase : MonoBehaviour
    {
		#region MonoBehaviour Functions

        /// <summary>
        /// Init this instance.
        /// </summary>
        protected virtual void Awake()
        {
			_sfxSound = GetComponentInChildren<AudioSource>();
        }

        protected virtual void Play(AudioClip clip)
		{
			// A null clip does nothing, and the source keeps its previous clip.
			if(clip != null)
			{
				_sfxSound.clip = clip;
				// Picks uniformly from each range. The default (1,1) gives exactly 1, while
				// (0.9,1.1) varies pitch by up to 10 percent either way.
				_sfxSound.pitch = Random.Range(RandomPitch.x, RandomPitch.y);
				_sfxSound.volume = Random.Range(RandomVolumen.x, RandomVolumen.y);
				_sfxSound.Play();
			}
		}

		protected virtual void Stop()
		{
			_sfxSound.Stop();
		}

		#endregion

		#region Private variables

		protected AudioSource _sfxSound;
		
	
		[MinMaxSlider(-3, 3)]
	    public Vector2 RandomPitch = new Vector2(1,1);
		[MinMaxSlider(0, 1)]
		public Vector2 RandomVolumen = new Vector2(1,1);

		#endregion

    }
}
