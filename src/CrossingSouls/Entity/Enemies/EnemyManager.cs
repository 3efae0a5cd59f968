/*
 * Central hub of an enemy: other enemy components reach each other through its lazily cached
 * getters, and it drives the enemy's life cycle. EnemyKilled marks the enemy dead, raises its
 * events, then switches off AI, colliders, animation and damage handling. On disable it switches
 * them all back on and resets the sprite colour, so the object is ready when it is re-enabled. It
 * follows GameManager state changes to pause or resume the AI, and it saves the killed flag so
 * that a dead enemy stays inactive after a load.
 */
using CrossingSouls.HUD;
using UnityEngine;
using CrossingSouls.SaveSystem;
using VoxelBusters.RuntimeSerialization;
using System;

namespace CrossingSouls.Entity.Enemies
{
    [RuntimeSerializable]
    public class EnemyManager : MonoBehaviour, ITargetable, IDestructible, IRuntimeSerializable
    {
        public delegate void EnemyManagerDelegate(EnemyManager enemyManager);

        /// <summary>
        /// Raised first on death, before OnDestroy and UpdateStatus, with this manager as the
        /// argument.
        /// </summary>
        public event EnemyManagerDelegate OnEnemyKilled;
        public event System.Action<ObjectWorldPosition> OnDestroy;
        
        //======================================================

        private EnemyRealm _enemyRealm;
        /// <summary>
        /// The component fields below are filled on first access by their properties. A lookup that
        /// finds nothing leaves the field null, so the search runs again on every later access.
        /// </summary>
        private EnemyController _enemyController;
        protected EnemyDamage _enemyDamage;
        private EnemyAnimation _enemyAnimation;
        private EnemyAudio _enemyAudio;
        private EnemyFXs _enemyFXs;
        protected ObjectWorldPosition _objectWorldPosition;

        /// <summary>
        /// NodeCanvas state machine owner that runs this enemy's AI graph; ToggleAI stops, starts
        /// and disables it.
        /// </summary>
        protected NodeCanvas.StateMachines.FSMOwner _ai;

        protected Collider2D _collider;
        protected Collider2D _damageArea;
        
        protected EnemyMelee _enemyMelee;
        protected EnemyShooting _enemyShooting;

        /// <summary>
        /// Key for SerializedManager in Awake and the identifier returned by UniqueID.
        /// </summary>
        [UniqueIdentifier]
        [SerializeField] private string _uniqueID;

        /// <summary>
        /// Set by EnemyKilled, cleared in OnEnable, and the only value written by
        /// WriteSerializationData.
        /// </summary>
        public bool enemyKilled;

        protected CSRigidbody _csRigidBody;

        //======================================================
        public EnemyRealm EnemyRealm
        {
            get
            {
                if (_enemyRealm == null)
                {
                    _enemyRealm = GetComponent(typeof(EnemyRealm)) as EnemyRealm;
                }
                return _enemyRealm;

            }
        }

        //======================================================
        public EnemyController EnemyController
        {
            get
            {
                if(_enemyController == null)
                {
                    _enemyController = GetComponent(typeof(EnemyController)) as EnemyController;
                }
                return _enemyController;
            }
        }
        //======================================================
        public EnemyDamage EnemyDamage
        {
            get
            {
                if(_enemyDamage == null)
                {
                    _enemyDamage = GetComponent(typeof(EnemyDamage)) as EnemyDamage;
                }
                return _enemyDamage;
            }
        }

        //======================================================
        public EnemyAnimation EnemyAnimation
        {
            get
            {
                if(_enemyAnimation == null)
                {
                    _enemyAnimation = GetComponent(typeof(EnemyAnimation)) as EnemyAnimation;
                }
                return _enemyAnimation;
            }
        }

        //======================================================
        public EnemyAudio EnemyAudio
        {
            get
            {
                if(_enemyAudio == null)
                {
                    _enemyAudio = GetComponent(typeof(EnemyAudio)) as EnemyAudio;
                }
                return _enemyAudio;
            }
        }

        //======================================================
        public EnemyFXs EnemyFXs
        {
            get
            {
                if(_enemyFXs == null)
                {
                    _enemyFXs = GetComponent(typeof(EnemyFXs)) as EnemyFXs;
                }
                return _enemyFXs;
            }
        }

        //======================================================
        public ObjectWorldPosition ObjectWorldPosition
        {
            get
            {
                if(_objectWorldPosition == null)
                {
                    _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
                }
                return _objectWorldPosition;
            }
        }

        //======================================================
        public NodeCanvas.StateMachines.FSMOwner AI
        {
            get
            {
                if(_ai == null)
                {
                    _ai = GetComponent(typeof(NodeCanvas.StateMachines.FSMOwner)) as NodeCanvas.StateMachines.FSMOwner;
                }
                return _ai;
            }
        }

        //======================================================
        public Collider2D Collider
        {
            get
            {
                if (_collider == null)
                {
                    // The collision collider is searched for on a child at the fixed path
                    // Shadow/Collider, not on this object. If that child is renamed, this returns
                    // null and ToggleStuff skips it.
                    Transform t = transform.Find("Shadow/Collider");
                    if (t != null)
                    {
                        _collider = t.GetComponent(typeof(Collider2D)) as Collider2D;
                    }
                }
                return _collider;
            }
        }

        //======================================================
        public Collider2D DamageArea
        {
            get
            {
                if (_damageArea == null)
                {
                    Transform t = transform.Find("DamageArea");
                    if (t != null)
                    {
                        _damageArea = t.GetComponent(typeof(Collider2D)) as Collider2D;
                    }
                }
                return _damageArea;
            }
        }

        //======================================================
        protected EnemyMelee EnemyMelee
        {
            get
            {
                if(_enemyMelee == null)
                {
                    // Melee and ranged weapons are found on the children Combat/MeleeWeapon and
                    // Combat/RangedWeapon; an enemy may have either one or neither.
                    Transform weapon = transform.Find("Combat/MeleeWeapon");
                    if (weapon != null)
                    {
                        _enemyMelee = weapon.GetComponent(typeof(EnemyMelee)) as EnemyMelee;
                    }
                }
                return _enemyMelee;
            }
        }

        //======================================================
        protected EnemyShooting EnemyShooting
        {
            get
            {
                if(_enemyShooting == null)
                {   
                    Transform weapon = transform.Find("Combat/RangedWeapon");
                    if (weapon != null)
                    {
                        _enemyShooting = weapon.GetComponent(typeof(EnemyShooting)) as EnemyShooting;
                    }
                }
                return _enemyShooting;
            }
        }

        protected CSRigidbody CSRigidBody
        {
            get
            {
                if (_csRigidBody == null)
                {
                    _csRigidBody = GetComponent(typeof(CSRigidbody)) as CSRigidbody;
                }

                return _csRigidBody;
            }
        }

        public event System.Action<ObjectWorldPosition> UpdateStatus;

        //======================================================
        protected void Awake()
        {
            // Only objects that have a parent are registered with SerializedManager, so a
            // root-level enemy is never saved or restored.
            if (transform.parent != null)
            {
                SerializedManager.Add(UniqueID, this);
            }
        }

        protected void OnEnable()
        {
            // Removing the handler before adding it keeps it from being added twice when the
            // object is enabled more than once.
            GameManager.OnStateChanged -= OnGameStateChange;
            GameManager.OnStateChanged += OnGameStateChange;

            // Re-enabling marks the enemy alive again, which lets OnGameStateChange restart its
            // AI.
            enemyKilled = false;
        }

        //======================================================
        protected void OnDisable()
        {
            // Undoes the colour fade from EnemyDamage's death coroutines, and then turns
            // components and AI back on, so a disabled dead enemy comes back fully active when it
            // is enabled.
            ObjectWorldPosition.SpriteRenderer.color = Color.white;

            GameManager.OnStateChanged -= OnGameStateChange;
            ToggleStuff(true);
            ToggleAI(true);
        }

        //======================================================

        public void EnemyKilled()
        {
            enemyKilled = true;
            // Listeners run before the AI and components are switched off, so they still see the
            // enemy in its live state.
            OnEnemyKilled?.Invoke(this);
            OnDestroy?.Invoke(ObjectWorldPosition);
            UpdateStatus?.Invoke(ObjectWorldPosition);

            UnableToTarget = true;
            ToggleAI(false);
            ToggleStuff(false);
        }

        //======================================================
        public void ResetCombatBehaviour()
        {
            // Only one weapon is reset: if a melee weapon exists, a ranged weapon on the same
            // enemy is left as it is.
            if(EnemyMelee != null)
            {
                EnemyMelee.ResetBehaviour();
            }
            else if(EnemyShooting != null)
            {
                EnemyShooting.ResetBehaviour();
            }
        }

        //======================================================
        public void ToggleStuff(bool status)
        {
            if(EnemyAnimation != null)
            {
                EnemyAnimation.enabled = status;
            }

            if(EnemyDamage != null)
            {
                EnemyDamage.enabled = status;
            }

            if(Collider != null)
            {
                Collider.enabled = status;
            }

            if(DamageArea != null)
            {
                DamageArea.enabled = status;
            }

            // Forces are cancelled for both true and false, so every toggle stops any push or
            // knockback in progress.
            if(CSRigidBody != null)
            {
                CSRigidBody.CancelAllForces();
            }

            UnableToTarget = !status;

            ObjectWorldPosition.ShadowRenderer.enabled = status;
            if(EnemyController.NavMeshAgent2D != null)
            {
                EnemyController.NavMeshAgent2D.enabled = status;
            }

            // Children of the sprite transform are shown when status is false and hidden when
            // true, the reverse of the other parts. Children named Shinning or StunStars are
            // skipped so their visibility is left unchanged.
            foreach(Transform t in ObjectWorldPosition.SpriteTransform)
            {
                if(t.gameObject.name == "Shinning" || t.gameObject.name == "StunStars")
                    continue;
                
                t.gameObject.SetActive(!status);
            }
        }

        //======================================================
        public void ToggleAI(bool status)
        {
            // Turning the AI off stops its behaviour and its graph and resets the weapon before
            // the component is disabled. Turning it on only re-enables the component and does not
            // start the behaviour itself.
            if(status == false)
            {
                AI.StopBehaviour();
                AI.graph.Stop(true);
                ResetCombatBehaviour();
            }
            AI.enabled = status;
        }

        //======================================================
        private void OnGameStateChange(GameManager.States state)
        {
            // GameOver switches off every enemy whatever its tag; the checks below apply only to
            // objects tagged Enemy.
            if(state == GameManager.States.GameOver)
            {
                ToggleStuff(false);
                ToggleAI(false);
                return;
            }

            //======================
            if (tag == "Enemy")
            {
                if (state == GameManager.States.InGameCutscene)
                {
                    ToggleAI(false);
                    return;
                }

                // On returning to Playing, the AI is turned back on only for enemies not killed;
                // states other than GameOver, InGameCutscene and Playing change nothing.
                if (state == GameManager.States.Playing)
                {
                    if (!enemyKilled)
                    {
                        ToggleAI(true);
                        return;
                    }
                }
            }
        }

        public string UniqueID
        {
            get
            {
                return _uniqueID;
            }
        }

        //======================================================
        public void WriteSerializationData(RuntimeSerializationInfo _info)
        {
            // The key is written only for a killed enemy, so a saved living enemy has no entry and
            // ReadSerializationData leaves it untouched.
            if(enemyKilled)
            {
                _info.AddValue<bool>("enemyKilled", enemyKilled);
            }
        }

        //======================================================
        public object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            if(_info.ContainsValue("enemyKilled"))
            {
                enemyKilled = _info.GetValue<bool>("enemyKilled");

                // A killed enemy is deactivated on load; since the flag is written only when true,
                // in practice this hides the enemy.
                gameObject.SetActive(!enemyKilled);
            }
            return this;
        }

        public ObjectWorldPosition WorldPosition => ObjectWorldPosition;
        public bool UnableToTarget { get; set; }
        public void Destroy()
        {
        }
    }

}//=====================================================================================
