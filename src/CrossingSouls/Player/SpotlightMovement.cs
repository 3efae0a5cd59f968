/*
 * Shows and hides this object's sprite as a spotlight for the owning RealmPlayer and rotates it
 * toward where that player looks. Update acts only while the active character belongs to this
 * RealmPlayer and the game is in the Playing state. It turns the sprite on when the active
 * character starts aiming, turns it off when that character returns to idle, and while on and the
 * visible character aims, points it along the last view direction.
 */
using UnityEngine;

namespace CrossingSouls.Player
{
    public class SpotlightMovement : MonoBehaviour
    {
        

        RealmPlayer _realmPlayer;
        SpriteRenderer _spriteRenderer;

        bool _spriteEnabled;


        private void OnEnable()
        {
            ToggleSpotlight(false);

        }

        private void OnDisable()
        {
            ToggleSpotlight(false);
        }

        // Use this for initialization
        void Awake()
        {
            // The RealmPlayer is read from the direct parent transform, so this object must sit
            // exactly one level under it.
            _realmPlayer = transform.parent.GetComponent(typeof(RealmPlayer)) as RealmPlayer;
            _spriteRenderer = GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
        }
        private void Start()
        {
            ToggleSpotlight(false);
        }

        // Update is called once per frame
        void Update()
        {
            if (Singleton<PlayerManager>.Instance.ActiveCharacter.Parent != _realmPlayer)
                return;

            if (GameManager.State == GameManager.States.Playing)
            {
                if (!_spriteEnabled && Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterCombat.State == CharacterCombat.States.Aiming)
                {
                    ToggleSpotlight(true);
                }
                else if (_spriteEnabled && Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterCombat.State == CharacterCombat.States.Idle)
                {
                    ToggleSpotlight(false);
                }

                if (_spriteEnabled && _realmPlayer.VisibleCharacter.CharacterCombat.State == CharacterCombat.States.Aiming)
                {
                    // FromToRotation maps local down onto the view direction; for a direction of
                    // (1, 0) that is a 90 degree turn about z.
                    transform.rotation = Quaternion.FromToRotation(Vector3.down, _realmPlayer.LastViewDirection);
                }
            }

        }

        void ToggleSpotlight(bool status)
        {
            _spriteEnabled = status;
            _spriteRenderer.enabled = status;
        }

        /// <summary>
        /// Outside callers can steer the spotlight, but only while it is shown.
        /// </summary>
        public void AimSpotlight(Vector2 direction)
        {
            if (_spriteEnabled)
                transform.rotation = Quaternion.FromToRotation(Vector3.down, direction);
        }
    }
}
