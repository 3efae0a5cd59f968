/*
 * Pulses the Image's alpha down to zero and back, taking time seconds each way with InSine easing,
 * forever.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadeColor : MonoBehaviour
{
	private Image _image;
	public float time = 0.6f;

	void Start ()
	{
		_image = GetComponent (typeof(Image)) as Image;
		_image.DOFade (0, time).SetEase (Ease.InSine).SetLoops (-1, LoopType.Yoyo);
	}
}
