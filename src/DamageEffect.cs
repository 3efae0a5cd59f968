/*
 * Flashes a damage overlay by fading damageImage's CanvasRenderer alpha with CrossFadeAlpha,
 * ignoring time scale. Show and Hide fade to a given value or to zero. Blink runs one fade-in then
 * fade-out coroutine, stopping any earlier blink first.
 */
using CrossingSouls;
using CrossingSouls.Player;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DamageEffect : MonoBehaviour
{
    [SerializeField]
    Image damageImage = null;

    [SerializeField]
    AnimationCurve blinkIntensity = null;
    [SerializeField]
    AnimationCurve keepIntensity = null;

    private void OnEnable()
    {
        damageImage.canvasRenderer.SetAlpha(0.0f);
    }

    public void Show(float time = -1, float alpha = 1)
	{
		// A time of -1 means the value from Utils.GetFramesInTime(1) is used as the fade time.
		if (time == -1)
			time = Utils.GetFramesInTime(1);

		damageImage.CrossFadeAlpha(alpha, time, true);
	}

	public void Hide()
	{
		var time = Utils.GetFramesInTime(1);

		damageImage.CrossFadeAlpha(0.0f, time, true);
	}

	public void Blink(float fadeOutTime, float alpha = 1)
	{
		var time = Utils.GetFramesInTime(1);

		StopAllCoroutines();

		StartCoroutine(BlinkIEnumerator(time, fadeOutTime, alpha));
	}

    public void Blink(CharacterManager activeCharacter)
    {
        // Skipped at zero or negative health. The health ratio, for example 30/100 = 0.3, is read
        // on both curves; the keepIntensity value is passed as fadeOutTime and the blinkIntensity
        // value as alpha.
        if (activeCharacter.CharacterHealth.CurrentHealth > 0)
        {
            float alpha = activeCharacter.CharacterHealth.CurrentHealth / activeCharacter.CharacterHealth.TotalHealth;
            float fadeOutTime = blinkIntensity.Evaluate(alpha);
            float keetTime = keepIntensity.Evaluate(alpha);
            Blink(keetTime, fadeOutTime);
        }
    }

	IEnumerator BlinkIEnumerator(float fadeInTime, float fadeOutTime, float alpha = 1)
	{
		damageImage.canvasRenderer.SetAlpha(0.01f);

		damageImage.CrossFadeAlpha(alpha, fadeInTime, true);

		while (damageImage.canvasRenderer.GetAlpha() < alpha)
			yield return null;

		damageImage.CrossFadeAlpha(0.0f, fadeOutTime, true);

		while (damageImage.canvasRenderer.GetAlpha() > 0.0f)
			yield return null;
	}
}
