/*
 * Moves a CSRigidbody along a grid path. FindPath queues a request keyed by the transform hash,
 * using the feet position and the ShadowLevel of the attached ObjectWorldPosition as the layer.
 * OnCompleted stores the returned waypoints, optionally jittered for wandering. FixedUpdate then
 * steers toward the first waypoint each physics step and drops waypoints once they are within
 * stoppingDistance. With selfUpdateGrid set, it also asks the grid to recompute both the area the
 * collider left and the area it now covers.
 */
namespace Telnoro.PathFinding
{
    using UnityEngine;
    using System.Collections.Generic;
    using CrossingSouls;
    using CrossingSouls.TileDev;

    [RequireComponent(typeof(CSRigidbody))]
    public class NavMeshAgent2D : MonoBehaviour
    {
        /// <summary>
        /// FindPath sets Waiting, and OnCompleted sets either Success or Failure. The state stays
        /// Success after the last waypoint is consumed.
        /// </summary>
        public enum PathState : int
        {
            Waiting,
            Success,
            Failure
        }

        private ObjectWorldPosition _objectWorldPosition;
        private CSRigidbody _csRigidbody;
        private List<Vector2> path = new List<Vector2>();

        private List<Vector3> pathToDraw = new List<Vector3>();

        private Bounds _oldBounds;
        private TileManager _tileManager;

        private bool _wander;


        #region members

        [Header("Agent")]
        public Transform feet;

        [Header("Steering")]
        public float force;
        public float slowingRadius;
        [SerializeField]
        private float _speed;

        public float stoppingDistance;
        [Header("Obstacle Avoidance")]
        public bool selfUpdateGrid;
        public Collider2D collider2D;

        #endregion

        #region getters && setters
        public float Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        /// <summary>
        /// Returns the ShadowLevel as an int, not the component. The first call caches the
        /// component in the field that FixedUpdate and WanderPath read directly.
        /// </summary>
        public int ObjectWorldPosition
        {
            get
            {
                if (_objectWorldPosition == null)
                    _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
                return _objectWorldPosition.ShadowLevel;
            }
        }
        public float RemainingDistance
        {
            get
            {
                // The distance is zero when there is no destination.
                return this.Destination != null ? Vector2.Distance((Vector2)feet.position,(Vector2) this.Destination) : 0f;
            }
        }
        /// <summary>
        /// True while any waypoint remains, not while a request is outstanding.
        /// </summary>
        public bool IsPathPending
        {
            get { return path.Count > 0; }
        }

        public PathState pathState { get; set; }
        public Vector2? Destination { get; set; }
        public CSRigidbody CSRigidbody
        {
            get
            {
                if (_csRigidbody == null)
                    _csRigidbody = GetComponent(typeof(CSRigidbody)) as CSRigidbody;
                return _csRigidbody;
            }
        }
        private float CurrentSpeed { get; set; }

        #endregion

        public void Awake()
        {
            this._tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;
        }

        /// <summary>
        /// When selfUpdateGrid is requested without a collider, an error is logged and the option
        /// is switched off.
        /// </summary>
        public void Start()
        {
            if (this.selfUpdateGrid)
            {
                if (this.collider2D == null)
                {
                    Debug.LogError("NavMeshAgent2D: Has activeado \"SelfUpdateGrid\" pero no has proporcionado un Collider, se desactivara esta opción.");
                    this.selfUpdateGrid = false;
                }
                else
                {
                    this._oldBounds = this.collider2D.bounds;
                }
            }
        }
        public void FindPath(Vector2 end, bool wander = false)
        {
            this.Destination = end;
            this._wander = wander;
            this.pathState = PathState.Waiting;
            // Reading ObjectWorldPosition here fills the cached component before FixedUpdate uses
            // it.
            Core.PathRequestManager.RequestPath(this.transform.GetHashCode(), this.feet.position, this.Destination.Value, this.ObjectWorldPosition, OnCompleted);
        }
        public void CancelPath(bool stop = true)
        {
            this.path.Clear();
            this.Destination = null;
            // When stop is true, the velocity is scaled by 0. Otherwise it is scaled by 1, which
            // keeps the current velocity.
            this.CurrentSpeed = stop ? 0 : 1;
            this.CSRigidbody.SetVelocity(this.CSRigidbody.Velocity * CurrentSpeed, CSRigidbody.CollisionTypes.Everything);
        }

        public void OnCompleted(Vector2[] path, bool success)
        {
            if (success && path.Length > 0)
            {
                // The destination comes from the raw path even when wandering replaces the
                // waypoint list.
                this.Destination = path[0];
                // A wander list can come back empty, and then IsPathPending is false and the agent
                // does not move.
                this.path = this._wander ? WanderPath(path) : new List<Vector2>(path);
                this.pathState = PathState.Success;
                this.CurrentSpeed = this.Speed;
                this.pathToDraw.Clear();
                this.pathToDraw.Add(this.Destination.Value);
            }
            else
            {
                this.CancelPath();
                this.pathState = PathState.Failure;
            }
        }
        private void FixedUpdate()
        {
            if (this.IsPathPending && this.Destination != null && this.pathState == PathState.Success)
            {
                // The agent seeks the first waypoint, passing the final waypoint together with
                // slowingRadius to Utils.Seek.
                this.CSRigidbody.SetVelocity(Utils.Seek(this.feet.position.ToVector2(),
                    this.path[0], this.CSRigidbody.Velocity, this.force, this.Speed,
                    true,
                    this.slowingRadius, (this.path[path.Count - 1])),
                    CSRigidbody.CollisionTypes.Everything);

                if (this.selfUpdateGrid)
                {
                    // The old-bounds and new-bounds requests use distinct keys, the hash and the
                    // hash times 21.
                    Core.UpdateGridRequestManager.RequestUpdateGrid(
                                this.transform.GetHashCode(), this._oldBounds, this._objectWorldPosition.ShadowLevel,
                                null
                            );
                    Core.UpdateGridRequestManager.RequestUpdateGrid(
                        this.transform.GetHashCode() * 21, this.collider2D.bounds, this._objectWorldPosition.ShadowLevel,
                        null);
                    this._oldBounds = this.collider2D.bounds;
                }

                // A waypoint is consumed once the feet are within stoppingDistance of the current
                // destination.
                if (this.RemainingDistance < this.stoppingDistance)
                {
                    this.path.RemoveAt(0);
                }

                if (!this.IsPathPending)
                {
                    this.Destination = null;
                }
                else
                {
                    this.Destination = this.path[0];
                }
            }
        }

        /// <summary>
        /// The slowing radius is drawn around the final waypoint, along with a cube for each
        /// waypoint and a translucent sphere for the first destination of the last path.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.blue;
            if (this.path.Count > 0)
            {
                Gizmos.DrawWireSphere(path[path.Count - 1], this.slowingRadius);
                foreach (Vector2 pos in path)
                {
                    Gizmos.DrawWireCube(pos, Vector2.one * .32f);
                }
            }
            Gizmos.color = new Color(0, 0, 1, 0.2f);
            if (pathToDraw.Count > 0)
            {
                foreach (Vector3 pos in pathToDraw)
                {
                    Gizmos.DrawSphere(pos, .1f);
                }
            }
        }

        /// <summary>
        /// Keeps the points where the step direction changes, plus the last point. Example:
        /// (0,0),(1,0),(2,0),(2,1) becomes (0,0),(2,0),(2,1).
        /// </summary>
        private List<Vector2> SimplyfyPath(Vector2[] path)
        {
            List<Vector2> p = new List<Vector2>();
            Vector2 dir = Vector2.zero;
            for (int i = 0; i < path.Length - 1; i++)
            {
                Vector2 newDir = path[i + 1] - path[i];
                if (newDir != dir)
                {
                    p.Add(path[i]);
                }
                dir = newDir;
            }
            if (path.Length > 0)
            {
                p.Add(path[path.Length - 1]);
            }
            return p;
        }
        private List<Vector2> WanderPath(Vector2[] path)
        {
            List<Vector2> list = new List<Vector2>();
            for (int i = 0; i < path.Length; i++)
            {
                // Each waypoint is replaced by a random point around it, and the point is kept
                // only if the line of sight from the body's current position to it passes the Wall
                // check. Failing points are dropped.
                Vector2 newPos = Utils.RandomPositionArroundCenter(path[i], .5f, 1f);
                if (Tk2dPhysics.SignOfView(this._tileManager, this.CSRigidbody.CurrentPosition, newPos, this._objectWorldPosition.ShadowLevel,
                     LayerMask.GetMask("Wall"), "Wall"))
                {
                    list.Add(newPos);
                }
            }
            return SimplyfyPath(list.ToArray());
        }
    }
}
