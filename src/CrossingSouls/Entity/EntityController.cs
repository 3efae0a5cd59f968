/*
 * Base movement controller for entities. It looks up and caches the ObjectWorldPosition,
 * CSRigidbody and NavMeshAgent2D on the same GameObject on first use. Velocity reads and writes
 * the CSRigidbody when one exists and otherwise uses a local field. ViewDirection follows the
 * velocity while moving and keeps the last direction when stopped. The empty virtual Unity message
 * methods let subclasses override them and chain with base calls.
 */
using Telnoro.PathFinding;
using UnityEngine;

namespace CrossingSouls.Entity
{
	public class EntityController : MonoBehaviour
	{
        #region Attributes
        #region Protected
        protected ObjectWorldPosition _objectWorldPosition;
        protected CSRigidbody _csRigidbody;
        protected NavMeshAgent2D _navMeshAgent2D;
        protected Vector2 _velocity;
        /// <summary>
        /// New entities face right until they move or are given a direction.
        /// </summary>
        protected Vector2 _viewDirection = Vector2.right;
        #endregion
        #endregion

        #region Properties
        #region Getters
        public ObjectWorldPosition ObjectWorldPosition
        {
            get
            {
                if (_objectWorldPosition == null)
                {
                    _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
                }
                return _objectWorldPosition;
            }
        }
        public CSRigidbody CSRigidbody
        {
            get
            {
                if (_csRigidbody == null)
                {
                    _csRigidbody = GetComponent(typeof(CSRigidbody)) as CSRigidbody;
                }
                return _csRigidbody;
            }
        }
        public NavMeshAgent2D NavMeshAgent2D
        {
            get
            {
                if (_navMeshAgent2D == null)
                {
                    _navMeshAgent2D = GetComponent(typeof(NavMeshAgent2D)) as NavMeshAgent2D;
                }
                return _navMeshAgent2D;
            }
        }
        public virtual Vector2 Velocity
        {
            // The rigidbody's velocity takes precedence. The setter still stores _velocity either
            // way, but the getter reads that field only when there is no rigidbody.
            get { return (CSRigidbody != null) ? CSRigidbody.Velocity : _velocity; }
            set { if (CSRigidbody != null) { CSRigidbody.SetVelocity( value ); } ; _velocity = value; }
        }
        /// <summary>
        /// Reading this has a side effect: while moving, it stores the normalised velocity. A
        /// velocity of (3,4) stores and returns (0.6,0.8). At zero velocity it returns the last
        /// stored or assigned direction.
        /// </summary>
        public virtual Vector2 ViewDirection { get { if (Velocity != Vector2.zero) { _viewDirection = Velocity.normalized; } return _viewDirection; } set { _viewDirection = value; } }
        #endregion
        #endregion

        #region Unity Methods
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void Update() { }
        protected virtual void FixedUpdate() { }
        protected virtual void LateUpdate() { }
        protected virtual void OnDisable() { }
        protected virtual void OnTriggerEnter2D(Collider2D other) { }
        protected virtual void OnTriggerStay2D(Collider2D other) { }
        protected virtual void OnTriggerExit2D(Collider2D other) { }
        #endregion
        #region Protected Methods
        #region Gravity
        #region Timed Gravity
        #region Process
        #endregion
        #endregion

        #endregion
        #endregion
        #region Public Methods
        #endregion
    }
}
