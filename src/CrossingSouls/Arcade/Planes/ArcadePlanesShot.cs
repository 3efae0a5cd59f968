/*
 * Acts as a damaging projectile trigger. When it overlaps a collider that passes the
 * ArcadePlayer/DamageArea tag-and-layer check, it plays its explosion clip through the audio
 * manager, sends TakeDamage with its damage value up that collider's hierarchy, spawns the destroy
 * particles if any are set, and destroys its parent object.
 */
using UnityEngine;
using CrossingSouls;
using CrossingSouls.Audio;

namespace CrossingSouls.Arcade.Planes
{
    public class ArcadePlanesShot : MonoBehaviour
    {
        [SerializeField]
        float damage;
        [SerializeField]
        protected GameObject destroyParticles;
        [SerializeField]
        AudioClip explosionAudioClip;
        AudioSource _audioSource;

        void Awake()
        {
            if (destroyParticles != null)
            {
                PrefabPoolingManager.Instance.CreatePool(destroyParticles, 3, false);
            }
            // An AudioSource must sit on this object. Its clip is set once here, so the hit
            // handler reads the explosion clip and the mixer settings back from it.
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
            _audioSource.clip = explosionAudioClip;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (Utils.CompareTagAndLayer(other, "ArcadePlayer", "DamageArea"))
            {
                AudioManager.PlayOneShotClip(_audioSource.clip, _audioSource.volume, _audioSource.outputAudioMixerGroup, _audioSource.spatialBlend);
                other.SendMessageUpwards("TakeDamage", damage);
                if (destroyParticles != null)
                {
                    Instantiate(destroyParticles, transform.position, transform.rotation);
                }
                // The parent is destroyed, not this object, so the shot must be a child of the
                // object that should disappear.
                Destroy(transform.parent.gameObject);
            }
        }
    }
}
