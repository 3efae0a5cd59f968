/*
 * Runs an enemy's melee attacks as coroutines paced by its Animator. A caller picks a behaviour
 * with ConfigureAttack, then yields PrepareAttack and Attack in turn. Each of those waits on a
 * flag that LateUpdate raises once the Preparation or Recuperation state has played through, and
 * also on a minimum time that only counts down while the game is playing. The chosen behaviour
 * clone supplies the attack direction and info, which shape the hitbox and are sent to whatever
 * the trigger touches.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CrossingSouls.Combat;
using CrossingSouls.Entity.Enemies;
using PixelCrushers.DialogueSystem;

namespace CrossingSouls.Entity.Enemies
{
    public class EnemyMelee : MonoBehaviour
    {
        #region Public Atributes
        public HitboxOptions hitboxOptions;
        /// <summary>
        /// These are templates only: Awake clones each one into _meleeBehaviour, and an index into
        /// that list is the meleeType that callers pass.
        /// </summary>
        public List<EnemyMeleeBehaviour> meleeBehaviourType = new List<EnemyMeleeBehaviour>();
        #endregion

        #region Protected Atributes
        protected EnemyManager _enemyManager;
        protected List<EnemyMeleeBehaviour> _meleeBehaviour = new List<EnemyMeleeBehaviour>();
        protected Coroutine _lastCoroutine;
        protected bool _attackReady;
        protected bool _attackFinished;
        #endregion

        #region Private Atributes
        private int _currentBehaviour;
        /// <summary>
        /// Animation number passed to ToggleAttacking; it equals the behaviour index when
        /// ConfigureAttack gets -1.
        /// </summary>
        private int _attackNumber;
        #endregion


        void Awake()
        {
            _enemyManager = GetComponentInParent(typeof(EnemyManager)) as EnemyManager;

            // Clones each template, so any state a behaviour keeps belongs to this enemy and is
            // never written to the shared source.
            meleeBehaviourType.ForEach(e =>
            {
                _meleeBehaviour.Add(Instantiate(e));
            });
        }

        void Start()
        {
        }

        void OnEnable()
        {
            _meleeBehaviour.ForEach(e => e.Init(this));
        }

        void LateUpdate()
        {
            if (GameManager.State == GameManager.States.Playing)
            {
                // A normalizedTime of 1 means the tagged state on layer 0 has played through once;
                // only then may the waits in PrepareAttack and Attack end.
                if (this._enemyManager.EnemyAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsTag("Preparation"))
                {
                    if (this._enemyManager.EnemyAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                    {
                        this._attackReady = true;
                    }
                }
                else if (this._enemyManager.EnemyAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsTag("Recuperation"))
                {
                    if (this._enemyManager.EnemyAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                    {
                        this._attackFinished = true;
                    }
                }
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // When the current attack info has AttackID 0, the attack is reconfigured on contact:
            // behaviour 0 is aimed at the collider just touched, and the hitbox is re-picked.
            if (this._meleeBehaviour[_currentBehaviour].attackInfo.AttackID == 0)
            {
                ConfigureAttack(other.transform, 0);
            }

            // The player gets the message on its own object; anything else also lets a parent
            // handle it. A missing receiver raises no error.
            if (other.CompareTag("Player"))
            {
                other.SendMessage("TakeDamage", this._meleeBehaviour[_currentBehaviour].attackInfo, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                other.SendMessageUpwards("TakeDamage", this._meleeBehaviour[_currentBehaviour].attackInfo, SendMessageOptions.DontRequireReceiver);
            }
        }

        public void ResetBehaviour()
        {
            if (_meleeBehaviour.Count > 0)
            {
                _meleeBehaviour[_currentBehaviour].ResetBehaviour();
            }
			
            if (this._lastCoroutine != null)
            {
                StopCoroutine(_lastCoroutine);
            }
            
            // Ends any running PrepareAttack, Attack or behaviour coroutine started on this
            // component.
            StopAllCoroutines();

            this._lastCoroutine = null;
            this._attackReady = true;
            this._attackFinished = true;
            this._enemyManager.EnemyAnimation.ToggleAttacking(false);
            RestoreCollisionLayers();
            this._currentBehaviour = 0;
        }

        public void ConfigureAttack(Transform target, int meleeType = 0, int attackNumber = -1)
        {
            this._currentBehaviour = meleeType;
			this._enemyManager.EnemyController.CSRigidbody.CancelAllForces();
            // Example: ConfigureAttack(t, 1) uses behaviour 1 with animation 1, while
            // ConfigureAttack(t, 1, 3) uses behaviour 1 with animation 3.
            this._attackNumber = attackNumber != -1 ? attackNumber : meleeType;
            this._meleeBehaviour[_currentBehaviour].ConfigureAttack(target);
            ConfigureHitbox();
        }

        public void UpdateAttackDirection(Transform target)
        {
            this._meleeBehaviour[_currentBehaviour].UpdateAttackDirection(target); 
            this._enemyManager.EnemyAnimation.UpdateFlip(this._meleeBehaviour[_currentBehaviour].attackInfo.AttackDirection);
            ConfigureHitbox();
        }

        /// <summary>
        /// The total wait is the longer of the Preparation animation and preparationTime, both
        /// counted from this call. With preparationTime 1.0 and a 0.6 s animation, the second loop
        /// waits 0.4 s more; with a 1.5 s animation it adds nothing.
        /// </summary>
        public IEnumerator PrepareAttack(Transform target, float preparationTime)
        {
            this._attackReady = false;
            this._enemyManager.EnemyAnimation.UpdateFlip(this._meleeBehaviour[_currentBehaviour].attackInfo.AttackDirection);
            this._enemyManager.EnemyAnimation.ToggleAttacking(true, this._attackNumber);
            while (this._attackReady == false)
            {
                if (GameManager.State == GameManager.States.Playing)
                {
                    preparationTime -= Time.deltaTime;
                }
                yield return null;
            }

            while (preparationTime > 0)
            {
                if (GameManager.State == GameManager.States.Playing)
                {
                    preparationTime -= Time.deltaTime;
                }
                yield return null;
            }
        }

        public IEnumerator Attack(Transform target, CSRigidbody.CollisionTypes collision, float recuperationTime)
        {   
            this._attackFinished = false;
            // XOR flips the Enemy and EnemyWall bits of the body's collision mask for the strike;
            // RestoreCollisionLayers ORs them back in after recovery, or in ResetBehaviour if cut short.
            this._enemyManager.EnemyController.CSRigidbody.collisionLayer = (int)_enemyManager.EnemyController.CSRigidbody.collisionLayer ^ (		1 << LayerMask.NameToLayer("Enemy")	);
            this._enemyManager.EnemyController.CSRigidbody.collisionLayer = (int)_enemyManager.EnemyController.CSRigidbody.collisionLayer ^ (	1 << LayerMask.NameToLayer("EnemyWall")	);
            this._enemyManager.EnemyAnimation.Attack("Attack");
            // The behaviour's own attack coroutine is kept in _lastCoroutine so that
            // ResetBehaviour can stop it.
            yield return this._lastCoroutine = StartCoroutine(this._meleeBehaviour[_currentBehaviour].Attack(target, collision));

            // Recovery lasts until the Recuperation state has played through and recuperationTime
            // has run out. That time is counted only from here and only while the game is playing.
            while (this._attackFinished == false || recuperationTime > 0)
            {
                if (GameManager.State == GameManager.States.Playing)
                {
                    recuperationTime -= Time.deltaTime;
                }
                yield return null;
            }
            this._enemyManager.EnemyAnimation.ToggleAttacking(false);
            RestoreCollisionLayers();
        }

        // ORs the Enemy and EnemyWall bits that Attack flips off back into the body's collision mask.
        private void RestoreCollisionLayers()
        {
            this._enemyManager.EnemyController.CSRigidbody.collisionLayer = (int)_enemyManager.EnemyController.CSRigidbody.collisionLayer | (1 << LayerMask.NameToLayer("Enemy"));
            this._enemyManager.EnemyController.CSRigidbody.collisionLayer = (int)_enemyManager.EnemyController.CSRigidbody.collisionLayer | (1 << LayerMask.NameToLayer("EnemyWall"));
        }

        protected void ConfigureHitbox()
        {
            // With no areas, the hitbox is left as it is. Area 0 is the default. With two or more
            // areas, x > 0 uses area 0, x < 0 uses area 1, and x == 0 keeps area 0. Only a
            // BoxCollider2D is resized.
            if (hitboxOptions.areaDirections.Length > 0)
            {
                HitboxOptions.AreaParameters hitboxDirection = hitboxOptions.areaDirections[0];
                if (hitboxOptions.areaDirections.Length >= 2)
                {
                    if (this._meleeBehaviour[_currentBehaviour].attackInfo.AttackDirection.x > 0)
                    {
                        hitboxDirection = hitboxOptions.areaDirections[0];
                    }
                    else if (this._meleeBehaviour[_currentBehaviour].attackInfo.AttackDirection.x < 0)
                    {
                        hitboxDirection = hitboxOptions.areaDirections[1];
                    }
                }
                if (hitboxOptions.shape is BoxCollider2D)
                {
                    ((BoxCollider2D)hitboxOptions.shape).offset = hitboxDirection.offset;
                    ((BoxCollider2D)hitboxOptions.shape).size = hitboxDirection.size;
                }
            }
        }
    }
}
