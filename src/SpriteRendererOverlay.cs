/*
 * After startDelay seconds, endlessly fades the sprite's alpha between 0 and 1, each fade lasting
 * a random time between the two limits; disabling restores the original color.
 */
using UnityEngine;
using System.Collections;


public class SpriteRendererOverlay: MonoBehaviour
{
 	private SpriteRenderer _sprite;
    private float _alpha;

    public float minTimeToFadeIn = 0.5f;
    public float maxTimeToFadeOut = 1f;

    public float startDelay = 1f;

    private Color _startingColor;

    // Use this for initialization
    void OnEnable()
    {
        _sprite = GetComponent<SpriteRenderer>();
        _startingColor = _sprite.color;

        if(_sprite != null)
        {
            StartCoroutine(fadeTo(0));
        }
    }

    void OnDisable()
    {
        _sprite.color = _startingColor;
    }

    IEnumerator fadeTo(float alphaValue)
    {
        yield return new WaitForSeconds(startDelay);

        while(true)
        {
            float time = Random.Range(minTimeToFadeIn, maxTimeToFadeOut);
            float alpha = _sprite.color.a;
            // t grows by deltaTime/time, so a 0.8 second fade at 60 fps takes about 48 frames; t
            // never reaches 1, so alpha stops just short of the target.
            for (float t = 0f; t < 1; t += Time.deltaTime / time)
            {
                _sprite.color = new Color(_sprite.color.r, _sprite.color.g, _sprite.color.b, Mathf.Lerp(alpha, alphaValue, t));
                yield return null;
            }

            // Flips the target so the next pass fades the other way.
            alphaValue = alphaValue == 0f ? 1 : 0;
        }
    }
}
