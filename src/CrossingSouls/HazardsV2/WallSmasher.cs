/*
 * Two walls that repeatedly smash together across a corridor while active. Active starts Init,
 * which waits an optional delay and then loops Load, Smash and a pause for as long as the smasher
 * stays on. Each step waits for the current clip on animator layer 0 to end. A player inside when
 * the walls close is frozen until the next Load or until leaving the trigger, and the camera
 * shakes if either wall sprite is visible. _initRun numbers each start, so an Init left from an
 * earlier activation quits instead of running beside a newer one.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls.Combat;
using CrossingSouls.Player;
using System.Collections;

namespace CrossingSouls.HazardsV2
{
    public class WallSmasher : Activable
    {
        public enum CorridorType
        {
            Corridor3Tiles = 3,
            Corridor4Tiles = 4,
            Corridor5Tiles = 5
        }

        public float timeBetweenSmash = 3;
        [Header("Timers")]          public float delay;
        [Space(16)]
        public float timeBeforeLoad = 1;
        [Header("Damage")]
        public AttackInfo attackInfo;
        [Header("VFX")]
        public ParticleSystem vfx;
        public ShakePreset shakePreset;
        [Header("Walls")]
        public Transform leftWall;
        public Transform rightWall;

        /// <summary>
        /// True if either wall's sprite is visible to any camera; the camera shakes only then.
        /// </summary>
        public bool isVisible { get { return leftWall.GetComponentInChildren<SpriteRenderer>().isVisible || rightWall.GetComponentInChildren<SpriteRenderer>().isVisible; } }

        protected AudioSource _audioSource;
        protected ObjectWorldPosition _objectWorldPosition;
        protected Collider2D _attackArea;
        protected ParticleSystem _particleSystem;
        protected Animator _animator;
        /// <summary>
        /// Set while the player's interactive area stays in the trigger; cleared on exit or at the
        /// next Load.
        /// </summary>
        protected bool _isInside;
        private Coroutine _init;
        /// <summary>
        /// Loop flag kept apart from isActive: Disable clears it at once, while isActive stays true
        /// until the running clip ends.
        /// </summary>
        private bool _interntIsActive;
        /// <summary>
        /// Generation counter raised by each Active. An Init stops once the value differs from the
        /// one it started with.
        /// </summary>
        private int _initRun;

        private void Awake()
        {
            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _attackArea = transform.FindChild("AttackArea").GetComponent(typeof(Collider2D)) as Collider2D;
            _particleSystem = GetComponentInChildren(typeof(ParticleSystem)) as ParticleSystem;
            _audioSource = GetComponentInChildren(typeof(AudioSource)) as AudioSource;
            _animator = GetComponent(typeof(Animator)) as Animator;
        }

        private void Start()
        {
            // Both walls take the smasher's level and shadow level.
            var rightOWP = rightWall.GetComponent<ObjectWorldPosition>();
            rightOWP.ShadowLevel = _objectWorldPosition.ShadowLevel;
            rightOWP.CurrentLevel = _objectWorldPosition.CurrentLevel;

            var leftOWP = leftWall.GetComponent<ObjectWorldPosition>();
            leftOWP.ShadowLevel = _objectWorldPosition.ShadowLevel;
            leftOWP.CurrentLevel = _objectWorldPosition.CurrentLevel;
        }

        private IEnumerator Smash()
        {
            attackInfo.ConfigureAttack(_objectWorldPosition, Vector2.zero);
            _animator.SetTrigger("Smash");
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

            // The player is frozen only after the smash clip has finished.
            if (_isInside)
            {
                var player = PlayerManager.Instance.ActiveCharacter;
                player.CharacterController.MovementForbidden = true;
            }

            if (isVisible)
            {
                GameManager.CSCamera.Shake(shakePreset);
            }

            // Holds the walls closed, so the next Load starts timeBeforeLoad seconds later.
            yield return new WaitForSeconds(timeBeforeLoad);
        }

        private IEnumerator Load()
        {
            if (_isInside)
            {
                _isInside = false;

                var player = PlayerManager.Instance.ActiveCharacter;
                player.CharacterController.MovementForbidden = false;
            }

            _animator.SetTrigger("Load");
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        }

        private IEnumerator Init()
        {
            int run = _initRun;

            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            // Example: Active, Disable, then Active again raises _initRun from 1 to 2. The first
            // Init sees 1 against 2, quits, and skips its final Load.
            while (_interntIsActive && run == _initRun)
            {
                yield return StartCoroutine(Load());
                yield return StartCoroutine(Smash());        
                yield return new WaitForSeconds(timeBetweenSmash);
            }

            // Ends with the walls open, unless a newer run has taken over.
            if (run == _initRun)
            {
                yield return StartCoroutine(Load());
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (Utils.CompareLayer(other, "DamageArea"))
            {
                // No enemy branch here; every damage area gets TakeDamage sent up its hierarchy.
                other.SendMessageUpwards("TakeDamage", attackInfo);
            }
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
            {
                if (!_isInside)
                {
                    _isInside = true;
                }
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
            {
                _isInside = false;

                // Movement is released whenever the player leaves, so leaving never keeps the
                // player frozen.
                var player = PlayerManager.Instance.ActiveCharacter;
                player.CharacterController.MovementForbidden = false;
            }
        }

        public override void Active()
        {
            // All three must be clear. A pending WaitEndOfAnimation keeps isActive true, so Active
            // is ignored until it finishes.
            if (!isActive && !_interntIsActive && _init == null)
            {
                isActive = _interntIsActive = true;
                _initRun++;
                _init = StartCoroutine(Init());

            }
        }

        public override void Disable()
        {
            if (_interntIsActive)
            {
                _interntIsActive = false;
                // Cleared so Active can start a new Init once the flags are reset; the old
                // coroutine is not stopped and ends through the _initRun check.
                _init = null;
                StartCoroutine(WaitEndOfAnimation());
            }
        }

        IEnumerator WaitEndOfAnimation()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            isActive = _interntIsActive = false;
        }

        /// <summary>
        /// Restore just starts the smasher again, and does nothing if it is already running.
        /// </summary>
        public override void Restore()
        {
            Active();
        }
    }
}
