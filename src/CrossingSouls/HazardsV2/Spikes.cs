/*
 * Floor spikes that damage colliders on the DamageArea layer touching them, working in one of two
 * modes. Pressure spikes fire once when the grounded player on the same level steps on the
 * interactive area, running a click, release and retract sequence. Loop spikes destroy that area
 * in Start and, once activated, cycle release and retract without end, pausing between cycles.
 * Each timed step waits one frame after setting a trigger, then for the length of the current clip
 * on animator layer 1, so timings follow the animations. Active, Disable and Restore from the
 * Activable base start and stop the loop and stop any running sequence.
 */
using UnityEngine;
using CrossingSouls.Combat;
using CrossingSouls.Player;
using NodeCanvas.StateMachines;
using System.Collections;

namespace CrossingSouls.HazardsV2
{
    public class Spikes : Activable
    {
        public enum SpikeType
        {
            Pressure,
            Loop
        }

       

        public SpikeType spikeType;
        [Header("Spikes Damage")]
        public AttackInfo attackInfo;
        [Header("SFX")]
        public AudioClip click;
        public AudioClip spikesRelease;
        [Header("VFX")]
        public ParticleSystem vfx;
        /// <summary>
        /// Pause in seconds before each release in Loop mode.
        /// </summary>
        public float timeBetweenLoops = 2;

        protected AudioSource _audioSource;
        protected ObjectWorldPosition _objectWorldPosition;
        protected Collider2D _attackArea;
        protected Collider2D _interactiveArea;
        protected Animator _animator;

        private Coroutine _spike;
        private Coroutine _loop;
        private Transform _spikes;

        private void Awake()
        {
            _interactiveArea = transform.FindChild("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;
            _attackArea = transform.FindChild("AttackArea").GetComponent(typeof(Collider2D)) as Collider2D;
            _audioSource = GetComponentInChildren(typeof(AudioSource)) as AudioSource;
            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _animator = GetComponent(typeof(Animator)) as Animator;
            // Picks 1, 2 or 3, because the int overload excludes the upper bound, as a random
            // variant for the animator.
            _animator.SetFloat("DeactiveMode", (float)Random.Range(1, 4));
            _audioSource.clip = click;
            _spikes = transform.Find("Spikes");
        }

        private void Start()
        {
            for (int i = 0; i < _spikes.childCount; i++)
            {
                // Each spike child copies this object's level and shadow level so they share the
                // parent's level.
                _spikes.GetChild(i).GetComponent<ObjectWorldPosition>().CurrentLevel = _objectWorldPosition.CurrentLevel;
                _spikes.GetChild(i).GetComponent<ObjectWorldPosition>().ShadowLevel = _objectWorldPosition.ShadowLevel;
            }

            if (spikeType == SpikeType.Loop && _interactiveArea != null)
            {
                // Loop spikes fire on their own timer, so the step area is destroyed.
                Destroy(_interactiveArea.gameObject);
            }
        }

        private IEnumerator Loop(float timetoWait)
        {
            while (true)
            {
                yield return new WaitForSeconds(timeBetweenLoops);
                _animator.SetTrigger("Spike_Activation");
                _audioSource.clip = spikesRelease;
                _audioSource.Play();
                // The attack is configured again on every cycle, before the spikes come up.
                attackInfo.ConfigureAttack(_objectWorldPosition, Vector2.zero);
                // Waiting one frame lets the animator enter the new state before its clip length
                // is read from layer 1.
                yield return new WaitForEndOfFrame();
                yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(1)[0].clip.length);

                _animator.SetTrigger("Spike_Deactivation");
                yield return new WaitForEndOfFrame();
                yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(1)[0].clip.length);
            }
        }

        private IEnumerator OneTime()
        {
            attackInfo.ConfigureAttack(_objectWorldPosition, Vector2.zero);
            _animator.SetTrigger("Activation");
            _audioSource.clip = click;
            _audioSource.Play();
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(1)[0].clip.length);

            _animator.SetTrigger("Spike_Activation");
            _audioSource.clip = spikesRelease;
            _audioSource.Play();
            if (vfx)
                vfx.Play();
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(1)[0].clip.length);


            _animator.SetTrigger("Spike_Deactivation");
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(1)[0].clip.length);
            // Cleared at the end so OnTriggerStay2D can start the sequence again.
            _spike = null;
        }

        private void InternalActive(SpikeType spike)
        {
            switch (spike)
            {
                // Pressure spikes need nothing started here; the trigger callbacks drive them.
                case SpikeType.Pressure:
                    break;
                case SpikeType.Loop:
                    // Stops a previous loop so two cycles never overlap.
                    if (_loop != null)
                        StopCoroutine(_loop);
                    _loop = StartCoroutine(Loop(timeBetweenLoops));
                    break;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Enemies take damage through an event on their state machine; other objects get
            // TakeDamage sent up their hierarchy.
            if (Utils.CompareLayer(other, "DamageArea"))
            {
                if (other.tag == "Enemy")
                {
                    other.GetComponentInParent<FSMOwner>().SendEvent<AttackInfo>("TakeDamage", attackInfo);
                }
                else
                {
                    other.SendMessageUpwards("TakeDamage", attackInfo);
                }
            }

            if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
            {
                // A step counts only when the player is grounded and on the spikes' own level.
                if (Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentLevel == _objectWorldPosition.CurrentLevel && Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.VisibleCharacter.CharacterController.State == CSCharacterController.States.Grounded)
                {
                    // Restarts the sequence from the click if it is already running.
                    if (_spike != null)
                        StopCoroutine(_spike);
                    _spike = StartCoroutine(OneTime());
                }
            }
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            // Lets a player who stays on the plate set the spikes off again once a sequence has
            // ended, while the spikes are not in the active state.
            if (!isActive && _spike == null)
            {
                OnTriggerEnter2D(other);
            }
        }

        public override void Active()
        {
            // Guarded so repeated Active calls do not restart the loop.
            if (!isActive)
            {
                isActive = true;
                InternalActive(spikeType);
            }
        }

        public override void Disable()
        {
            if (isActive)
            {
                isActive = false;
                if (_spike != null)
                    StopCoroutine(_spike);
                if (_loop != null)
                    StopCoroutine(_loop);

                // Retracts at once, whichever sequence was stopped.
                _animator.SetTrigger("Spike_Deactivation");
            }
        }

        public override void Restore()
        {
            isActive = false;
            if (_spike != null)
                StopCoroutine(_spike);
            if (_loop != null)
                StopCoroutine(_loop);

            // Jumps to the end of the Deactive state on layer 1 without the retract animation,
            // unlike Disable.
            _animator.Play("Deactive", 1, 1);
        }
    }
}
