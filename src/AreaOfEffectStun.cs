/*
 * While the game is Playing, pushes a grounded player in the living realm against their own
 * motion. The first stay contact caches the RealmPlayer and later ones set an opposing accumulated
 * velocity. On exit, that velocity and the cache are cleared.
 */
using UnityEngine;

public class AreaOfEffectStun : AreaOfEffect
{
    #region Inspector

    [SerializeField]
    float velocity = 1f;

    #endregion

    protected override void OnTriggerEnter2D(Collider2D other)
    {
    }

    protected override void OnTriggerStay2D(Collider2D other)
    {
        if (GameManager.State == GameManager.States.Playing && other.CompareTag("Player"))
        {
            // The first contact frame only caches the player and applies no push.
            if (_player == null)
            {
                _player = other.GetComponentInParent(typeof(CrossingSouls.Player.RealmPlayer))
                    as CrossingSouls.Player.RealmPlayer;
            }

            else if (_player.Realm == Realms.Living &&
            _player.VisibleCharacter != null &&
            (_player.VisibleCharacter.CharacterController.State == CrossingSouls.Player.CSCharacterController.States.Grounded))
            {
                // With velocity 1, a player velocity of (2, 0) yields (-2, 0).
                _player.CSRigidbody.SetAccumulatedVelocity(-_player.CSRigidbody.Velocity * velocity,
                CrossingSouls.CSRigidbody.CollisionTypes.Everything);
            }
        }
    }

    protected override void OnTriggerExit2D(Collider2D other)
    {
        if (_player != null && GameManager.State == GameManager.States.Playing && other.CompareTag("Player"))
        {
            _player.CSRigidbody.SetAccumulatedVelocity(Vector2.zero, CrossingSouls.CSRigidbody.CollisionTypes.Everything);
            _player = null;
        }
    }
}
