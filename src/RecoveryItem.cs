/*
 * A pickup restores energy or health to the player manager's active character when a player within
 * one level enters its trigger. It then plays a sound, optionally spawns particles and destroys
 * itself. If spawned is set, each enable first disables the pickup area for one second. After
 * that, if timeToDestroy is positive, it waits with a condition tied to the Playing state, then
 * blinks out and self-destructs. Tweens are killed on pickup and again in OnDestroy so no sequence
 * outlives the object.
 */
using System.Collections;
using UnityEngine;

using DG.Tweening;
using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.Audio;

/// <summary>
/// Recovery Item. Restores health or energy to the player when picked up.
/// </summary>
public class RecoveryItem : MonoBehaviour
{
    #region PUBLIC

    [SerializeField]
    private Attributes      recoveredAttribute;
    [SerializeField]
    private float           amountRecovered;
    [SerializeField]
    private float           timeToDestroy = 5f;
    [SerializeField]
    private bool            spawned;

    [SerializeField]
    private AudioClip       sfx;
    [SerializeField]
    private GameObject      particleEffect;

    #endregion

    #region PRIVATE

    // Components
    private ObjectWorldPosition _worldPosition;
    private GameObject      _interactiveArea;

    // Tweens
    private Tweener         _spriteTween;
    private Tweener         _shadowTween;
    private Sequence        _blinking;

    #endregion

    #region UNITY CALLBACKS

    void Awake()
    {
        _worldPosition = GetComponent( typeof( ObjectWorldPosition ) ) as ObjectWorldPosition;
        _interactiveArea = transform.Find("InteractiveArea").gameObject;
    }

    void OnEnable()
    {
        if( spawned ) StartCoroutine( Spawn() );   
    }

    void OnTriggerEnter2D( Collider2D other )
    {
        if (other.CompareTag("Player"))
        {
            RealmPlayer player = other.GetComponentInParent(typeof(RealmPlayer)) as RealmPlayer;
            // The level window is inclusive: an item on level 3 accepts players on levels 2
            // through 4.
            if (player.PlayerWorldPosition.CurrentLevel >= _worldPosition.CurrentLevel - 1 && player.PlayerWorldPosition.CurrentLevel <= _worldPosition.CurrentLevel + 1)
            {
                // The amount goes to PlayerManager's ActiveCharacter, not to the colliding object;
                // each enum value matches at most one branch.
                if (recoveredAttribute == Attributes.Energy)
                    Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterHealth.UpdateEnergy(amountRecovered);

                if (recoveredAttribute == Attributes.Health)
                    Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterHealth.UpdateHealth(amountRecovered);

                // The sound goes to the first mixer group matching "Objects", so at least one such
                // group must exist for the index to succeed.
                AudioManager.PlayOneShotClip(sfx, 1f, group: Singleton<AudioManager>.Instance.SFXMixer.FindMatchingGroups("Objects")[0]);
                if( particleEffect != null )
                    Instantiate( particleEffect, _worldPosition.SpriteTransform.position, transform.localRotation );

                _spriteTween.Kill();
                _shadowTween.Kill();

                Destroy( this.gameObject );
            }
        }
    }

    void OnDestroy()
    {
        // Stopping the coroutine and killing the blink sequence keeps their callbacks from
        // touching the renderer or object after destruction.
        StopAllCoroutines();
        _blinking.Kill();
        _shadowTween.Kill();
        _spriteTween.Kill();
    }

    #endregion

    #region COROUTINES

    IEnumerator Spawn()
    {
        // The area stays off for one second after spawning, so the item cannot be collected the
        // instant it appears.
        _interactiveArea.SetActive(false);
        yield return new WaitForSeconds(1f);
        _interactiveArea.SetActive(true);
        if (timeToDestroy > 0)
        {
            yield return new WaitForSecondsWhile(timeToDestroy, () => { return GameManager.State == GameManager.States.Playing; });
            // This calls the private blink-out method below, not Object.Destroy; the item can
            // still be picked up while it blinks.
            Destroy();
        }
    }

    void Easing()
    {
        // The sprite bobs 0.32 units up and back, and the shadow shrinks to 0.75 scale and back,
        // each leg taking one second, looping forever.
        _spriteTween = transform.Find("Sprite").DOLocalMoveY(0.32f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        _shadowTween = transform.Find("Shadow").DOScale(Vector3.one * 0.75f, 1f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
    } 
    
    void Destroy()
    {
        SpriteRenderer graphics = transform.Find("Sprite").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
        // After 1s the sprite toggles with gaps of 0.2, 0.2, 0.15, 0.15, 0.1, 0.1, 0.05 and 0.05
        // seconds, so it blinks faster. It ends hidden at 2s total, and then the object is
        // destroyed.
        _blinking = DOTween.Sequence().AppendInterval(1f).AppendCallback(() => { graphics.enabled = false; }).AppendInterval(0.2f).AppendCallback(() => { graphics.enabled = true; })
            .AppendInterval(0.2f).AppendCallback(() => { graphics.enabled = false; }).AppendInterval(0.15f).AppendCallback(() => { graphics.enabled = true; })
            .AppendInterval(0.15f).AppendCallback(() => { graphics.enabled = false; }).AppendInterval(0.1f).AppendCallback(() => { graphics.enabled = true; })
            .AppendInterval(0.1f).AppendCallback(() => { graphics.enabled = false; }).AppendInterval(0.05f).AppendCallback(() => { graphics.enabled = true; })
            .AppendInterval(0.05f).AppendCallback(() => { graphics.enabled = false; })
            .OnComplete(() => { _spriteTween.Kill(); _shadowTween.Kill(); Destroy(this.gameObject); });
        _blinking.Play();
    }

    #endregion
}
