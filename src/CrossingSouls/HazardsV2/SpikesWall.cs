/*
 * A spike wall driven inversely by the Activable calls: Active retracts the spikes and clears
 * isActive, while Disable raises them and sets isActive. Restore shows them fully up at the end of
 * the Activation animation. Its trigger callback does not check isActive. Anything on the
 * DamageArea layer that enters is damaged, enemies through their state machine and others by a
 * message sent up the hierarchy.
 */
using UnityEngine;
using CrossingSouls.Combat;
using NodeCanvas.StateMachines;
using CrossingSouls.Player;

namespace CrossingSouls.HazardsV2
{
    public class SpikesWall : Activable
    {
        [Header("Spikes Damage")]
        public AttackInfo attackInfo;
        [Header("SFX")]
        public AudioClip spikesRelease;
        [Header("VFX")]
        public ParticleSystem vfx;

        protected AudioSource _audioSource;
        protected ObjectWorldPosition _objectWorldPosition;
        protected Collider2D _attackArea;
        protected Collider2D _collider2D;
        protected Animator _animator;

        private Coroutine _spike;
        private Transform _spikes;

        private void Awake()
        {
            _attackArea = transform.FindChild("AttackArea").GetComponent(typeof(Collider2D)) as Collider2D;
            _collider2D = transform.FindChild("Collider").GetComponent(typeof(Collider2D)) as Collider2D;
            _audioSource = GetComponentInChildren(typeof(AudioSource)) as AudioSource;
            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _animator = GetComponent(typeof(Animator)) as Animator;
            // Random variant 1 to 3 for the animator; the integer overload excludes 4.
            _animator.SetFloat("DeactiveMode", (float)Random.Range(1, 4));
            _spikes = transform.Find("Spikes");
        }

        private void Start()
        {
            for (int i = 0; i < _spikes.childCount; i++)
            {
                _spikes.GetChild(i).GetComponent<ObjectWorldPosition>().CurrentLevel = _objectWorldPosition.CurrentLevel;
                _spikes.GetChild(i).GetComponent<ObjectWorldPosition>().ShadowLevel = _objectWorldPosition.ShadowLevel;
            }
        }

        /// <summary>
        /// The attack is configured each time the spikes come up, followed by sound and optional
        /// particles.
        /// </summary>
        private void ActiveSpike()
        {
            attackInfo.ConfigureAttack(_objectWorldPosition, Vector2.zero);
            _animator.SetTrigger("Spike_Activation");
            _audioSource.clip = spikesRelease;
            _audioSource.Play();
            if (vfx)
                vfx.Play();
        }

        private void DisableSpike()
        {
            _animator.SetTrigger("Spike_Deactivation");
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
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
        }

        public override void Active()
        {
            // Acts only when the spikes are up, so a second call has no effect.
            if (isActive)
            {
                isActive = false;
                DisableSpike();
            }
        }

        public override void Disable()
        {
            if (!isActive)
            {
                isActive = true;
                ActiveSpike();
            }
        }

        public override void Restore()
        {
            isActive = true;
            // Normalized time 1 on layer 0 shows the spikes fully up at once, with no sound or
            // effects.
            _animator.Play("Activation", 0, 1);
        }
    }
}
