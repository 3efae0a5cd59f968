/*
 * Spawns dust effects for an entity from the shared pool managed by PrefabPoolingManager. Each one
 * is placed at the entity's shadow transform and shadow level. The ObjectWorldPosition is searched
 * from this object upward, so this component can sit on a child. Awake asks for a walking-dust
 * pool before any spawn is requested.
 */
using UnityEngine;
using UnityToolbag;

namespace CrossingSouls.Entity
{
    public class EntityFXs : CacheBehaviour
    {
        #region Attributes
        #region Protected
        protected PrefabPoolingManager _poolingManager;
        protected ObjectWorldPosition _objectWorldPosition;
        #endregion
        #region Properties
        [SerializeField][Header("Controller")]
        protected GameObject walkingDustPrefab;
        [SerializeField]
        protected GameObject jumpingDustPrefab;
        [SerializeField]
        protected GameObject landingDustPrefab;
        #endregion
        #endregion

        #region Properties
        #region Getters
        public PrefabPoolingManager PoolingManager
        {
            get
            {
                // The pool manager is fetched from its singleton on first use and then cached.
                if (_poolingManager == null) { _poolingManager = Singleton<PrefabPoolingManager>.Instance; }
                return _poolingManager;
            }
        }
        public ObjectWorldPosition ObjectWorldPosition
        {
            get
            {
                if (_objectWorldPosition == null)
                {
                    // GetComponentInParent checks this GameObject first, then each of its parents
                    // in turn.
                    _objectWorldPosition = transform.GetComponentInParent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
                }
                return _objectWorldPosition;
            }
        }
        #endregion
        #endregion

        #region Unity Methods
        protected virtual void Awake()
        {
            // Only walking dust gets a pool here, with 3 instances requested. A walking-dust
            // prefab that is not set is skipped.
            if (walkingDustPrefab != null) { PoolingManager.CreatePool(walkingDustPrefab, 3); }
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start() { }

        protected virtual void Update() { }

        protected virtual void FixedUpdate() { }

        protected virtual void LateUpdate() { }

        protected virtual void OnDisable()
        {
        }
        #endregion
        #region Public Methods
        public void InstantiateWalkingDustPrefab()
        {
            // Dust is placed at the shadow's position and level, not at the entity's own
            // transform.
            PoolingManager.GetPooledPrefab(walkingDustPrefab, this.ObjectWorldPosition.ShadowTransform.position, this.ObjectWorldPosition.ShadowLevel);
        }
        public void InstantiateLandingDustPrefab()
        {
            PoolingManager.GetPooledPrefab(landingDustPrefab, this.ObjectWorldPosition.ShadowTransform.position, this.ObjectWorldPosition.ShadowLevel);
        }
        public void InstantiateJumpingDustPrefab()
        {
            PoolingManager.GetPooledPrefab(jumpingDustPrefab, this.ObjectWorldPosition.ShadowTransform.position, this.ObjectWorldPosition.ShadowLevel);
        }
        #endregion
    }
}
