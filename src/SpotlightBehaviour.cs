/*
 * Moves a spotlight back and forth between its start position and a target, and runs a capture
 * sequence when an eligible player stays inside its trigger. The sequence sets _busted, switches
 * the game to InGameCutscene, turns on the VFX, plays the shot clip, stops the player and fades
 * the screen in. It then resets and respawns the player, snaps the camera to them and fades out.
 * Only after the fade-out does it restore Playing and apply the configured damage. While _busted
 * is set, FixedUpdate chases the player instead of patrolling.
 */
using System.Collections;
using UnityEngine;

using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls;
using CrossingSouls.Audio;
using CrossingSouls.Player;
using CrossingSouls.Combat;

/// <summary>
/// Spotlight Behaviour Class
/// </summary>
public class SpotlightBehaviour : MonoBehaviour
{
    #region PUBLIC

    [SerializeField]
    [HeaderAttribute("Movement")]
    private Vector2 toPosition;
    [SerializeField]
    private float time;
    
    [SerializeField]
    [HeaderAttribute("Effects")]
    private AudioClip shootingClip;
    [SerializeField]
    [HeaderAttribute("Damage Config")]
    private AttackInfo attackInfo;

    [HeaderAttribute("On Busted")]
    public bool wouldMove;
    public Transform movePlayerTo;
    public int level;

    #endregion

    #region PRIVATE

    // Components
    private Rigidbody2D     _rigidbody;
    private AudioSource     _audioSource;
    private ObjectWorldPosition _worldPosition;
    private GameObject      _vfx;

    // Movement
    private Vector2 _fromPosition;

    // Busted
    private bool _busted;

    #endregion

    #region UNITY CALLBACKS

    void Awake()
    {
        _rigidbody = GetComponent( typeof( Rigidbody2D ) ) as Rigidbody2D;
        _audioSource = GetComponentInChildren( typeof( AudioSource ) ) as AudioSource;
        _worldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        _vfx = transform.Find("VFX").gameObject;
    }	

    void Start ()
    {
        _fromPosition = _rigidbody.transform.position;

        // A zero component means "keep the start coordinate", so a start of (3,5) with toPosition
        // (0,8) gives (3,8); a target coordinate of exactly 0 therefore falls back to the start
        // value.
        toPosition = new Vector2( toPosition.x != 0 ? toPosition.x : _fromPosition.x, toPosition.y != 0 ? toPosition.y : _fromPosition.y );
    }

	void FixedUpdate () 
	{
        // PingPong runs 0→1→0 with a period of 2·time, and SmoothStep eases both ends. For
        // example, with time=2 at Time.time=3, PingPong gives 0.5, SmoothStep keeps 0.5, and the
        // light sits at the midpoint. The phase comes from global time, so patrol resumes wherever
        // that clock is. The busted branch uses a constant factor of 0.5, closing half the gap to
        // the player's parent each physics step.
        if( !_busted )
            _rigidbody.MovePosition( Vector2.Lerp( _fromPosition, toPosition, Mathf.SmoothStep( 0f, 1f, Mathf.PingPong( Time.time / time, 1f ) ) ) );
        else
            _rigidbody.MovePosition(Vector2.Lerp(_rigidbody.position, Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.transform.position, Mathf.Lerp(0f, 1f, 0.5f)));
    }

    #endregion

    #region COLLISIONS

    void OnTriggerStay2D( Collider2D other )
    {
        if( !_busted )
        {
            if( !other.CompareTag( "Player" ) )
                return;

            RealmPlayer player = other.GetComponentInParent( typeof( RealmPlayer ) ) as RealmPlayer;
            // The player is ignored when above ShadowLevel+2 (ShadowLevel 1 admits up to level 3),
            // in the Duat realm, without a visible character, dead, or already in a non-Normal
            // damage state.
            if ( player.PlayerWorldPosition.CurrentLevel > _worldPosition.ShadowLevel + 2 || 
                player.Realm == Realms.Duat || player.VisibleCharacter == null || player.VisibleCharacter.CharacterHealth.State == CharacterHealth.States.Dead ||
                player.VisibleCharacter.CharacterDamage.State != CharacterDamage.States.Normal )
            {
                return;
            }

            attackInfo.ConfigureAttack(_worldPosition, Vector2.zero, null, null);
            StartCoroutine(ShootAndContinue( player ));
        }
    }
    
    #endregion

    #region COROUTINES

    IEnumerator ShootAndContinue( RealmPlayer player )
    {
        // Only the first run does anything, because it leaves Playing at once; coroutines started
        // by later trigger-stay calls during the cutscene fall through.
        if (GameManager.State == GameManager.States.Playing)
        {
            _busted = true;
            GameManager.ChangeState( GameManager.States.InGameCutscene);

            yield return new WaitForSeconds(0.3f);
            _vfx.SetActive(true);

            _audioSource.clip = shootingClip;
            _audioSource.Play();

            player.VisibleCharacter.CharacterController.StopPlayerImmediately();

            // The fade-in callback clears _busted, so the light stops chasing and patrols again
            // while the player is still being reset.
            yield return GameManager.SceneController.FadeInIEnumerator(0.5f, () => { _busted = false; } );

            player.VisibleCharacter.ResetCharacterStatus();
            yield return new WaitForSeconds( 0.5f );
            player.Reappear();

            ProCamera2D.Instance.MoveCameraInstantlyToPosition( player.PlayerWorldPosition.CurrentPosition );

            // Playing is restored and damage applied only when the fade-out ends, after the
            // respawn and camera move.
            yield return GameManager.SceneController.FadeOutIEnumerator( 1f, () => { GameManager.ChangeState(GameManager.States.Playing); player.VisibleCharacter.CharacterDamage.TakeDamage( attackInfo ); } );
        }
    }

    #endregion
}
