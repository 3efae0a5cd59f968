/*
 * Moves the player's plane in the arcade minigame and runs its Flying, Hit and Death states on the
 * MonsterLove state machine. FixedUpdate turns left-stick input into force and clamps the body
 * inside screen bounds that Start takes from the main camera. TakeDamage lowers health, starts
 * looping smoke at 30% or less, and moves the plane to Hit or Death. Death comes from running out
 * of health or from the arcade manager entering its final stretch. Death_Enter turns that into a
 * lost or won round, then shakes the plane, sinks it and destroys it.
 */
using UnityEngine;
using MonsterLove.StateMachine;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using CrossingSouls;
namespace CrossingSouls.Arcade.Planes
{
    public class ChrisArcadePlanesController : StateBehaviour
    {
        [SerializeField]
        private float health;
        [SerializeField]
        private float speed;
        [SerializeField]
        private ParticleSystem blacksmoke;
        [SerializeField]
        private AudioClip damagedAudioClip;
        [SerializeField]
        private AudioClip deathAudioClip;
        [SerializeField]
        private ShakePreset damagedShakePreset;
        private ArcadePlanesManager _arcadeManager;
        private Animator _animator;
        private Rigidbody2D _rigidbody2D;
        private SpriteRenderer _spriteRenderer;
        private AudioSource _audioSource;
        private float _startHealth;
        /// <summary>
        /// Clamp limits for the rigidbody position. Start computes them once, so they match the
        /// camera as it was at that moment.
        /// </summary>
        private float _xMin;
        private float _xMax;
        private float _yMin;
        private float _yMax;
        private States _state;

        public States State
        {
            get
            {
                return (States)GetState();
            }
            private set
            {
                _state = value;
            }
        }

        private void Awake()
        {
            _animator = GetComponent(typeof(Animator)) as Animator;
            _rigidbody2D = GetComponent(typeof(Rigidbody2D)) as Rigidbody2D;
            _spriteRenderer = GetComponentInChildren(typeof(SpriteRenderer)) as SpriteRenderer;
            _audioSource = GetComponentInChildren(typeof(AudioSource)) as AudioSource;
            _startHealth = health;
            Initialize<States>();
            ChangeState(States.Flying);
        }

        private void Start()
        {
            _arcadeManager = (ArcadePlanesManager)ArcadeManager.Instance;
            // Half the visible width in world units: the orthographic size is half the height,
            // scaled by the screen aspect. With size 5 on a 1920x1080 screen this is about 8.89.
            float width = Camera.main.orthographicSize * Screen.width / Screen.height;
            // Each limit keeps the sprite's half-size plus a margin from the edge: 1 horizontally,
            // 0.5 vertically. For a camera at x 0 and a sprite extent of 0.5, _xMax is 8.89 - 0.5
            // - 1 = 7.39.
            _xMax = Camera.main.transform.position.x + width - _spriteRenderer.sprite.bounds.extents.x - 1f;
            _xMin = Camera.main.transform.position.x - width + _spriteRenderer.sprite.bounds.extents.x + 1f;
            _yMax = Camera.main.transform.position.y + Camera.main.orthographicSize - _spriteRenderer.sprite.bounds.extents.y - 0.5f;
            _yMin = Camera.main.transform.position.y - Camera.main.orthographicSize + _spriteRenderer.sprite.bounds.extents.y + 0.5f;
        }

        private void FixedUpdate()
        {
            if (GameManager.State == GameManager.States.Arcade)
            {
                if (_arcadeManager.State == ArcadeManager.States.Playing && State != States.Death)
                {
                    if (GameManager.InputDeviceController.ArcadeInputProfile.LeftStick.Vector != Vector2.zero)
                    {
                        _rigidbody2D.AddForce(GameManager.InputDeviceController.ArcadeInputProfile.LeftStick.Vector * speed);
                    }
                    _rigidbody2D.position = new Vector2(Mathf.Clamp(_rigidbody2D.position.x, _xMin, _xMax), Mathf.Clamp(_rigidbody2D.position.y, _yMin, _yMax));
                }
                else
                {
                    // Outside active play, or once dead, velocity is zeroed so the body stops
                    // drifting. The death fall is driven by tweens on the transform instead.
                    _rigidbody2D.velocity = Vector2.zero;
                }
            }
        }

        private void LateUpdate()
        {
            if (GameManager.State == GameManager.States.Arcade && _arcadeManager.State == ArcadeManager.States.Playing && State != States.Death)
            {
                _animator.SetFloat("HorizontalSpeed", GameManager.InputDeviceController.ArcadeInputProfile.LeftStick.X);
            }
        }

        private void TakeDamage(float damage)
        {
            // Damage counts only while State is Flying, so hits during the Hit animation or after
            // death are ignored.
            if (State == States.Flying)
            {
                health -= damage;
                if (health <= 0f)
                {
                    health = 0f;
                    ChangeState(States.Death);
                }
                else
                {
                    // Smoke starts once health is at or below 30% of its start value, for example
                    // health 3 out of 10. Looping is switched on, and nothing here stops it again.
                    if (health <= _startHealth * 0.3f)
                    {
                        blacksmoke.Play();
                        ParticleSystem.MainModule main = blacksmoke.main;
                        main.loop = true;
                    }
                    ChangeState(States.Hit);
                }
            }
        }

        private void Flying_Update()
        {
            // Reaching the final stretch ends the flight through Death, which Death_Enter reports
            // as a win rather than a loss.
            if (_arcadeManager.State == ArcadeManager.States.FinalStretch)
            {
                ChangeState(States.Death);
            }
        }

        private void Hit_Enter()
        {
            _animator.SetTrigger("Hit");
            _audioSource.clip = damagedAudioClip;
            _audioSource.Play();
            if (damagedShakePreset != null)
            {
                GameManager.CSCamera.Shake(damagedShakePreset);
            }
        }

        private void Hit_LateUpdate()
        {
            // Hit ends once layer 0 of the animator leaves the state named "Hit". The plane then
            // returns to Flying, and damage counts again.
            if (!_animator.GetCurrentAnimatorStateInfo(0).IsName("Hit"))
            {
                ChangeState(States.Flying);
            }
        }

        private void Death_Enter()
        {
            // The arcade manager's state at this moment decides the outcome: dying in normal play
            // loses the round, and dying in the final stretch wins it.
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                _arcadeManager.State = ArcadeManager.States.GameOver;
            }
            else if (_arcadeManager.State == ArcadeManager.States.FinalStretch)
            {
                _arcadeManager.State = ArcadeManager.States.Won;
            }
            _audioSource.clip = deathAudioClip;
            _audioSource.Play();
            // Shakes for 10 seconds with strength 0.5. A separate tween moves local Y to -20 over
            // 15 seconds and then destroys the plane.
            transform.DOShakePosition(10f, 0.5f, 3, 90f, false);
            blacksmoke.Play();
            ParticleSystem.MainModule main = blacksmoke.main;
            main.loop = true;
            transform.DOLocalMoveY(-20f, 15f, false).OnComplete(() =>
            {
                Destroy(gameObject);
            });
        }

        public enum States
        {
            Flying,
            Hit,
            Death
        }
    }
}
