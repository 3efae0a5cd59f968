/*
 * Breaks a prop over destructionTime seconds. Destroy plays the optional particles and sound, then
 * flashes the material of the "Sprite" child five times with shrinking gaps before removing the
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using CrossingSouls.Audio;
using UnityEngine;

public class DestroyProp : MonoBehaviour {
    [SerializeField]
    private float destructionTime;
    [SerializeField]
    private ParticleSystem destructtionParticles;
    [SerializeField]
    private AudioClip destructionClip;

    private SpriteRenderer _sprite;
    private Material _material;

    private void Awake() {
        _sprite = transform.Find("Sprite").
            GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
        // Reading material gives this renderer its own material instance, which OnDestroy
        // destroys.
        _material = _sprite.material;
    }

    private void OnDestroy() {
        if (_material != null) {
            Destroy(_material);
        }
    }

    public void Destroy() {
        StartCoroutine(DestroyFloorCO());
    }

    IEnumerator DestroyFloorCO() {
        if (destructtionParticles != null) {
            destructtionParticles.Play();
        }
        if (destructionClip != null) {
            AudioManager.PlayOneShotClip(destructionClip, 1f, 
                Singleton<AudioManager>.Instance.SFXMixer.FindMatchingGroups("Objects")[0]);
        }

        Utils.Flash(_material, this);
        // The gaps are 35%, 35%, 15% and 15% of destructionTime, which add up to the whole: 2
        // seconds gives 0.7, 0.7, 0.3 and 0.3.
        yield return new WaitForSeconds(destructionTime * 0.35f);

        Utils.Flash(_material, this);
        yield return new WaitForSeconds(destructionTime * 0.35f);

        Utils.Flash(_material, this);
        yield return new WaitForSeconds(destructionTime * 0.15f);

        Utils.Flash(_material, this);
        yield return new WaitForSeconds(destructionTime * 0.15f);

        Utils.Flash(_material, this);
        Destroy(gameObject);
    }
}
