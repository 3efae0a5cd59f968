/*
 * Animates a pickup by bobbing its Sprite child up and down and pulsing its Shadow child's scale
 * in endless yoyo loops. Both are restored when the tweens are killed on disable. Trigger stays
 * are forwarded to OnTriggerEnter2D, so subclasses handle pickup in one place.
 */
using UnityEngine;
using DG.Tweening;

public class Collectible : MonoBehaviour {
	[SerializeField]
	protected int amount;
	private Tweener _spriteTween;
	private Tweener _shadowTween;
	void Start () {
		_spriteTween = transform.Find ("Sprite")
						.DOLocalMoveY (0.32f, 1f)
						.SetLoops (-1, LoopType.Yoyo)
						.SetEase (Ease.InOutSine)
						.OnKill (delegate {
							transform.Find ("Sprite").localPosition = Vector2.zero;
						});
		
		Vector3 shadowScale = transform.Find ("Shadow").localScale;
		_shadowTween = transform.Find ("Shadow")
						.DOScale (Vector3.one * 0.75f, 1f)
						.SetLoops (-1, LoopType.Yoyo)
						.SetEase (Ease.InOutSine)
						.OnKill (delegate {
							transform.Find ("Shadow").localScale = shadowScale;
						});
	}

	void OnDisable() {
		_spriteTween.Kill ();
		_shadowTween.Kill ();
	}

	protected virtual void OnTriggerEnter2D (Collider2D other) {
	}

	protected virtual void OnTriggerStay2D (Collider2D other) {
		OnTriggerEnter2D (other);
	}
}
