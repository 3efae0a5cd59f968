/*
 * Runs a sinkable water platform: the base class stamps its floor onto the tile map, and this
 * class tracks the player interactive-area colliders standing inside its trigger. When a grounded
 * player in the Living realm stands on it and wouldSink is set, a coroutine flashes the sprite,
 * triggers the destroy animation and later the reappear animation. Trigger enter and exit keep the
 * collider list. A physics overlap query prunes it when the interactive area is disabled, and
 * realm changes prune it too. LateUpdate clears the "OverPlatform" animator bool once nobody is
 * inside and no sink is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrossingSouls.Player;
using System;

namespace CrossingSouls.HazardsV2
{
    public sealed class LivingPlatform : Platform
    {
        /// <summary>
        /// Total seconds from the start of a sink to the destroy trigger; the Destroy coroutine
        /// splits it 70/15/15 between flashes.
        /// </summary>
        [SerializeField]
        private float destructionDelay;
        /// <summary>
        /// Seconds between the destroy trigger and the reappear trigger.
        /// </summary>
        [SerializeField]
        private float reapearDelay;
        /// <summary>
        /// When false, the platform only plays its over-platform animation and never starts the
        /// sink coroutine.
        /// </summary>
        public bool wouldSink;

        [Header("Particle System")]
        public ParticleSystem waterWaveIdle;
        public ParticleSystem waterWaveOverPlatform;

        private BoxCollider2D _interactiveArea;
        private Animator _animator;
        private List<Collider2D> _collidersInside;
        /// <summary>
        /// Fixed buffer for the overlap query: OverlapAreaNonAlloc stores at most four hits, so a
        /// tracked collider beyond the fourth hit is treated as gone.
        /// </summary>
        private Collider2D[] _colliderArray = new Collider2D[4];
        /// <summary>
        /// Captured once in Awake and not refreshed, so the overlap query always uses the area's
        /// world bounds from that moment.
        /// </summary>
        private Bounds _platformBounds;
        private Material _material;
        private AudioSource _audioSource;
        /// <summary>
        /// Non-null only while a sink is running; it blocks a second sink and stops LateUpdate from
        /// resetting the animator mid-sink.
        /// </summary>
        private Coroutine _destroy;

        protected override void Awake()
        {
            base.Awake();

            _interactiveArea = transform.FindChild("InteractiveArea").GetComponent(typeof(BoxCollider2D)) as BoxCollider2D;
            _animator = GetComponent(typeof(Animator)) as Animator;
            _collidersInside = new List<Collider2D>();
            // The area is 0.64 units per tile on each side, so _3x3 gives a 1.92 by 1.92 box.
            _interactiveArea.size = new Vector2(0.64f * (int)size, 0.64f * (int)size);
            // Odd sizes shift the box by 0.32 on both axes and even sizes get no shift (3 gives
            // (0.32, 0.32), 2 gives zero), matching the odd-size term in Platform._leftCorner.
            _interactiveArea.offset = Vector2.one * ((int)size % 2) * 0.32f;
            // Read after the resize so the cached bounds match the new box.
            _platformBounds = _interactiveArea.bounds;
            _audioSource = GetComponent<AudioSource>();
            _material = _objectWorldPosition.SpriteRenderer.material;

            // Runs after base.Awake because InitPlatform copies climbing-layer IDs out of the tile
            // cache that base.Awake fills.
            InitPlatform();
        }
        protected override void Start()
        {
            base.Start();

            // A random normalized start time between 0 and 0.4 keeps neighbouring platforms from
            // bobbing in sync.
            _animator.Play("Idle", 0, UnityEngine.Random.Range(0f, 0.4f));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Removing first keeps repeated enables from subscribing the handler twice.
            _objectWorldPosition.OnTriggerDisable2D -= OnTriggerDisable2D;
            _objectWorldPosition.OnTriggerDisable2D += OnTriggerDisable2D;
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            _objectWorldPosition.OnTriggerDisable2D -= OnTriggerDisable2D;
        }
        protected override void OnDestroy()
        {
            // Renderer.material hands this object its own material instance, so it is destroyed
            // with the platform.
            if (_material != null)
            {
                Destroy(_material);
            }
        }
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only Player-tagged colliders on the InteractiveArea layer are tracked, and a
            // collider already in the list is not added again.
            if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
                if (!_collidersInside.Contains(other))
                {
                    _collidersInside.Add(other);
                }
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
                if (_collidersInside.Contains(other))
                {
                    _collidersInside.Remove(other);
                }
        }
        /// <summary>
        /// Rebuilds the list from a fresh overlap query when a trigger is disabled, rather than
        /// waiting on exit callbacks.
        /// </summary>
        private void OnTriggerDisable2D(Collider2D collider)
        {
            // The event can report any trigger on the object; only this platform's own interactive
            // area matters.
            if (collider != _interactiveArea) { return; };
            Array.Clear(_colliderArray, 0, _colliderArray.Length);
            int res = Physics2D.OverlapAreaNonAlloc(_platformBounds.min, _platformBounds.max, _colliderArray, 1024);
            if (res > 0)
            {
                for (int i = 0; i < _collidersInside.Count; i++)
                {
                    // A tracked collider missing from the query hits is removed; i-- makes the
                    // loop revisit the element that shifted into slot i.
                    int j = Array.IndexOf(_colliderArray, _collidersInside[i]);
                    if (j == -1)
                    { _collidersInside.RemoveAt(i); i--; }
                }
            }
            else
            {
                // No hits at all means nobody is standing on the platform.
                _collidersInside.Clear();
            }
        }
        private void OnTriggerStay2D(Collider2D other)
        {
            if (_collidersInside.Contains(other))
            {
                // Expects the collider's parent to carry a RealmPlayer.
                RealmPlayer player = other.transform.parent.GetComponent<RealmPlayer>();
                if (player.VisibleCharacter.CharacterController.State == CSCharacterController.States.Grounded)
                {
                    // The first grounded frame only sets the bool below; the sink starts on a
                    // later frame, once the animator has actually reached the OverPlatform state.
                    if (wouldSink && _destroy == null)
                    {
                        if (player.Realm == Realms.Living)
                        {
                            AnimatorStateInfo _static = _animator.GetCurrentAnimatorStateInfo(0);
                            if (_static.IsName("OverPlatform"))
                            {
                                _destroy = StartCoroutine(Destroy());
                            }
                        }
                    }
                    // The bool is only set from Idle, so it does not interrupt the destroy or
                    // reappear states.
                    if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                    {
                        _animator.SetBool("OverPlatform", true);
                    }
                }
            }

        }
        protected override void OnRealmChangeHandler(Realms newRealm)
        {
            if (newRealm == Realms.Living)
            {
                // On entering the Living realm, players still in Duat stop counting as standing on
                // the platform.
                _collidersInside.RemoveAll(x => x.transform.parent.GetComponent<RealmPlayer>().Realm == Realms.Duat);
            }
        }
        protected override void OnActiveCharacterChangedHandler(CharacterManager newCharacter)
        { }
        /// <summary>
        /// With destructionDelay 2, flashes fall at 1.4, 1.7 and 2.0 seconds, and then the destroy
        /// trigger fires.
        /// </summary>
        private IEnumerator Destroy()
        {
            yield return new WaitForSeconds(destructionDelay * 0.7f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(destructionDelay * 0.15f);
            Utils.Flash(_material, this);
            yield return new WaitForSeconds(destructionDelay * 0.15f);
            Utils.Flash(_material, this);
            _animator.SetTrigger("Destroy");
            yield return new WaitForSeconds(reapearDelay);
            _animator.SetBool("OverPlatform", false);
            _animator.SetTrigger("Reappear");
            // Emptying the list makes players enter the trigger again before the reappeared
            // platform reacts to them.
            _collidersInside.Clear();
            _destroy = null;
        }
        private void LateUpdate()
        {
            // The over-platform bool is dropped only when no sink is running and the list is
            // empty.
            if (_destroy == null && _collidersInside.Count == 0)
            {
                if (_animator.GetCurrentAnimatorStateInfo(0).IsName("OverPlatform"))
                {
                    _animator.SetBool("OverPlatform", false);
                }
            }
        }
        private void EmitIdle()
        {
            if (waterWaveIdle != null)
            {
                waterWaveIdle.Emit(1);
            }
        }
        private void EmitOverPlatform()
        {
            // Idle waves are cleared before one over-platform wave is emitted.
            if (waterWaveIdle != null)
            {
                waterWaveIdle.Clear();
            }
            if (waterWaveOverPlatform != null)
            {
                waterWaveOverPlatform.Emit(1);
            }
        }
        public void PlayClip(AudioClip clip)
        {
            // Stopping first makes the new clip start from its beginning even if a clip is already
            // playing.
            _audioSource.Stop();
            _audioSource.clip = clip;
            _audioSource.Play();
        }
    }
}
