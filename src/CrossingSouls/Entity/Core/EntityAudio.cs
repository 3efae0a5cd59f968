/*
 * Base sound component for entities. Awake caches the EntityController and the AudioSource on the
 * child named "SFX". Play and PlayRandom then restart that single source with a new clip, so each
 * new sound cuts off the one before it.
 */
using UnityEngine;
using UnityToolbag;
using UnityEngine.SceneManagement;

namespace CrossingSouls.Entity.Core
{
    public class EntityAudio : CacheBehaviour
    {
        #region Attributes
        #region Protected
        protected AudioSource _audioSource;
        protected EntityController _entityController;
        #endregion
        #endregion


        protected virtual void Awake()
        {
            _entityController = GetComponent(typeof(EntityController)) as EntityController;
            // If there is no "SFX" child, Find returns null and GetComponent throws. The catch
            // logs the object and scene name and leaves _audioSource null.
            try
            {
                _audioSource = transform.Find("SFX").GetComponent(typeof(AudioSource)) as AudioSource;
            }
            catch
            {
                Debug.LogErrorFormat("El gameObject \"{0}\" de la escena {1} intenta cachear un AudioSource en su hijo SFX, pero no tiene tal hijo.", this.name, SceneManager.GetActiveScene().name);
            }
        }
        protected virtual void Play(AudioClip clip)
        {
            // A null clip is ignored. Otherwise the source is stopped before the clip is swapped,
            // so the previous sound ends at once.
            if (clip != null)
            {
                _audioSource.Stop();
                _audioSource.clip = clip;
                _audioSource.Play();
            }
        }

        protected virtual void PlayRandom(AnimationEvent animationEvent)
        {
            if (animationEvent != null)
            {
                // Unity's float Random.Range includes both ends. A floatParameter of 0.3 plays in
                // about 30% of calls, and 1 plays every time.
                float probabilityOfSound = Random.Range(0.0f, 1.0f); //Probabilidad de ejecutar el sonido, la 'probabilidad de sonido', es aleatorio
                if (probabilityOfSound <= animationEvent.floatParameter) // animationEvent.floatParameter es la probabilidad de que le sonido se ejecute, tiene que ser un valor entre 0 y 1
                {
                    _audioSource.Stop();
                    // The event's object parameter must be an AudioClip, or this cast throws.
                    _audioSource.clip = (AudioClip)animationEvent.objectReferenceParameter;
                    _audioSource.Play();
                }
            }
        }

    }
}
