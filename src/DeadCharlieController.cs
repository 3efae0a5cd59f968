/*
 * Overlays a second animated sprite on the active character and cross-fades the two as the
 * character moves up from its starting Y. Every late frame it copies the character's position,
 * sprite scale and animator parameters onto the overlay.
 */
using UnityEngine;
using CrossingSouls.Player;

public class DeadCharlieController : MonoBehaviour {
    [SerializeField]
    private float distance;

    private CharacterManager _activeCharacter;
    private Animator _animator;
    private SpriteRenderer _sprite;
    private float _startingY;

    private void Awake() {
        _animator = GetComponent(typeof(Animator)) as Animator;
        _sprite = GetComponentInChildren(typeof(SpriteRenderer)) as SpriteRenderer;
    }

    private void Start () {
        _activeCharacter = Singleton<PlayerManager>.Instance.ActiveCharacter;
        // Captured once at Start, so the fade is measured from where the character stood then.
        _startingY = _activeCharacter.Parent.PlayerWorldPosition.CurrentPosition.y;
    }

    private void LateUpdate() {
        transform.position = new Vector3(_activeCharacter.transform.position.x, _activeCharacter.transform.position.y, -0.1f);
        _sprite.transform.localScale = _activeCharacter.Parent.PlayerWorldPosition.SpriteTransform.localScale;
        SyncPlayerAnimator();
        // The ratio is the rise divided by distance, clamped to 0–1; the character gets 1 minus
        // the ratio as alpha and the overlay gets the ratio. Example: distance 4 and a 1-unit rise
        // give 0.75 and 0.25.
        float ratio = Mathf.Clamp01((_activeCharacter.Parent.PlayerWorldPosition.CurrentPosition.y - _startingY) / ((_startingY + distance) - _startingY));
        Color toSet = Color.white;
        toSet.a = 1 - ratio;
        _activeCharacter.Parent.PlayerWorldPosition.SpriteRenderer.color = toSet;
        toSet.a = ratio;
        _sprite.color = toSet;
    }

    /// <summary>
    /// Copies only the facing axes and the Idle, Grounded and Resting flags, so the overlay matches
    /// the character's pose.
    /// </summary>
    private void SyncPlayerAnimator () {
        _animator.SetFloat("HorizontalAxis", _activeCharacter.CharacterAnimation.Animator.GetFloat("HorizontalAxis"));
        _animator.SetFloat("VerticalAxis", _activeCharacter.CharacterAnimation.Animator.GetFloat("VerticalAxis"));
        _animator.SetBool("Idle", _activeCharacter.CharacterAnimation.Animator.GetBool("Idle"));
        _animator.SetBool("Grounded", _activeCharacter.CharacterAnimation.Animator.GetBool("Grounded"));
        _animator.SetBool("Resting", _activeCharacter.CharacterAnimation.Animator.GetBool("Resting"));
    }
}
