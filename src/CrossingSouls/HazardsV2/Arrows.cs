/*
 * Arrow trap that runs a load cycle on its Animator: an Activation clip, then a Load clip, then an
 * anticipation sound and a pause of timeBetweenLoops. Pressure traps run one cycle when the
 * player's interactive area enters the trigger on the same level. They start another cycle while
 * the player stays inside, once the last one has ended. Loop traps, once activated, destroy that
 * trigger and repeat the cycle forever after delayStart. Shoot spawns a random projectile from the
 * Muzzle child, moving downward.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls.Entity;
using CrossingSouls.Player;

namespace CrossingSouls.HazardsV2
{
    public class Arrows : Activable
    {
        #region enum ArrowsType
        public enum ArrowsType
        { 
            Pressure,
            Loop
        };
        #endregion

        #region Inspector variables
        /// <summary>
        /// Pressure traps fire through the trigger area; Loop traps start only when Active is
        /// called.
        /// </summary>
        public ArrowsType arrowType;
        /// <summary>
        /// Seconds waited after the anticipation sound at the end of each cycle, before the next
        /// cycle may begin.
        /// </summary>
        public float timeBetweenLoops;

        [Header("Projectile")]
        public Projectile[] projectiles;
        /// <summary>
        /// Projectile speed; the velocity passed to Projectile.Instantiate is Vector2.down times
        /// this, e.g. 4 gives (0, -4).
        /// </summary>
        public float speed;

        [Header("SFX")]
        public AudioClip arrowShotSFX;
        public AudioClip arrowAnticipation;

        [Header("VFX")]
        public ParticleSystem arrowShotVFX;

        [Range(0, 1)]
        public float delayStart = .5f;
        #endregion

        #region Private variables
        private ObjectWorldPosition _objectWorldPosition;
        private Projectile _currentProjectile;
        /// <summary>
        /// True while the player's interactive area is inside the trigger; lets OnTriggerStay2D
        /// restart the cycle.
        /// </summary>
        private bool _isInside;
        #endregion

        #region Protected variables
        protected Collider2D _interactiveArea;
        protected Animator _animator;
        protected AudioSource _audioSource;
        protected Transform _muzzle;
        #endregion

        #region Coroutines
        /// <summary>
        /// Handle of the running OneTime cycle; non-null means a cycle is in progress, so no
        /// trigger handler starts another.
        /// </summary>
        private Coroutine loadArrowCoroutine;
        #endregion

        #region Unity methods
        private void Awake()
        {
            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _animator = GetComponent(typeof(Animator)) as Animator;
            _audioSource = GetComponentInChildren(typeof(AudioSource)) as AudioSource;
            // First Collider2D found on this object or its children; a Loop trap destroys its
            // GameObject on activation.
            _interactiveArea = GetComponentInChildren(typeof(Collider2D)) as Collider2D;
            _muzzle = transform.Find("Muzzle");
        }
        #endregion

        #region InteractiveArea methods
        private void OnTriggerEnter2D(Collider2D player)
        {
            // Starts a cycle only when the collider is the player's interactive area, the active
            // character is on this trap's level and no cycle is running.
            if (!_isInside 
                && player.CompareTagAndLayer("Player", "InteractiveArea")
                && PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentLevel == _objectWorldPosition.CurrentLevel
                && loadArrowCoroutine==null)
            {
                _isInside = true;
                loadArrowCoroutine = StartCoroutine("OneTime");
            }
        }

        private void OnTriggerExit2D(Collider2D player)
        {
            // Clears _isInside when the player's interactive area leaves on the same level; a
            // cycle already running still finishes.
            if (player.CompareTagAndLayer("Player", "InteractiveArea")
                && PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentLevel == _objectWorldPosition.CurrentLevel)
            {
                _isInside = false;
            }
        }

        private void OnTriggerStay2D(Collider2D player)
        {
            // Does not check which collider is staying and relies on _isInside, so the next cycle
            // starts as soon as OneTime clears the handle.
            if (_isInside && loadArrowCoroutine ==null)
            {
                loadArrowCoroutine = StartCoroutine("OneTime");
            }
        }

        #endregion

        #region Coroutines

        private IEnumerator Loop()
        {
            yield return new WaitForSeconds(delayStart);
            // Runs cycles back to back with no exit; only StopAllCoroutines in Disable or Restore
            // ends it.
            while (true)
            {
                yield return StartCoroutine("LoadArrow");
            }
        }

        private IEnumerator OneTime()
        {
            yield return StartCoroutine("LoadArrow");
            // Clearing the handle is what lets OnTriggerEnter2D or OnTriggerStay2D start the next
            // cycle.
            loadArrowCoroutine = null;
        }
        
        private IEnumerator LoadArrow()
        {
            _animator.SetTrigger("Activation");
            // Waits a frame so the Animator has moved into the triggered state before its clip
            // length is read.
            yield return new WaitForEndOfFrame();
            // The current state on layer 0 must have a clip, or the [0] index throws.
            yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

            _animator.SetTrigger("Load");
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

            // The anticipation sound replaces whatever clip the source held.
            _audioSource.clip = arrowAnticipation;
            _audioSource.Play();

            yield return new WaitForSeconds(timeBetweenLoops);
        }

        #endregion

        public void Shoot()
        {
            // Random.Range with ints excludes the upper bound, so with 3 projectiles the index is
            // 0, 1 or 2; the array must not be empty.
            _currentProjectile = projectiles[UnityEngine.Random.Range(0, projectiles.Length)];
            Projectile.Instantiate(_currentProjectile.gameObject, _muzzle.position, Vector2.down * speed, _objectWorldPosition.EntitySize, _objectWorldPosition.CurrentLevel, null);
            arrowShotVFX.Play();
        }

        #region Activable methods

        /// <summary>
        /// Activates the arrows according to their type.
        /// </summary>
        /// <param name="arrowType">Arrow type.</param>
        private void InternalActive(ArrowsType arrowType)
        {
            // Only Loop is handled; for a Pressure trap Active just sets isActive, since its cycle
            // comes from the trigger.
            switch (arrowType)
            {
                case ArrowsType.Loop:
                    if (_interactiveArea != null)
                    {
                        // The loop replaces the trigger-driven cycle, so the trigger collider is
                        // removed.
                        Destroy(_interactiveArea.gameObject);
                    }
                    StopCoroutine(Loop());
                    StartCoroutine(Loop());
                    break;
            }
        }

        public override void Active()
        {
            if (!isActive)
            {
                isActive = true;
                InternalActive(arrowType);
            }
        }

        public override void Disable()
        {
            if (isActive)
            {
                isActive = false;
                // Stops the loop or a running cycle, and clears the handle so trigger entry can
                // start a cycle again.
                StopAllCoroutines();
                loadArrowCoroutine = null;
            }
        }

        public override void Restore()
        {
            // Unlike Disable, this resets even when the trap is already inactive.
            isActive = false;
            StopAllCoroutines();
            loadArrowCoroutine = null;
        }
        #endregion
    }
}
