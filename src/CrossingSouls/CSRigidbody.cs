/*
 * Moves an object across a tile grid with a faked height axis. Horizontal motion is applied to the
 * Rigidbody2D in FixedUpdate, while jump height is a separate sprite height that gravity and
 * bounce change in Update. On each physics step with nonzero velocity, a desired position is built
 * from Velocity plus AccumulatedVelocity. It is then pushed out of physics colliders by circle
 * casts and corrected against stairs, step-ups, diagonal walls and square tiles through the
 * TileManager at the shadow's level, before being written to the body. The shadow bounds, shadow
 * corners and surrounding tiles are shared state that CalculateNextTiles refreshes from the
 * desired position, so it must run after that position changes. Public force methods set
 * velocities and start coroutines whose callbacks report the end of a push or a fall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using CrossingSouls.TileDev;

namespace CrossingSouls
{
    /// <summary>
    /// Logic for dealing with movement and gravity, to simulate jump heights 
    /// </summary>
    [RequireComponent (typeof (Rigidbody2D)), 
     RequireComponent (typeof (ObjectWorldPosition))]
    public class CSRigidbody : MonoBehaviour
    {
        #region Delegates
        /// <summary>
        /// Raised with the tile under the object when a fall settles the sprite height at zero.
        /// </summary>
        public delegate void GravityEvent(Tile onTileLanded);
        /// <summary>
        /// Raised by Move after a step in which any collider or tile collision was found;
        /// colliderHit is null when only a tile check set the flag.
        /// </summary>
        public delegate void CollisionEvent(Collider2D colliderHit, bool ignored);
        #endregion
        /// <summary>
        /// Picks which collision passes run: Everything and Walls enable the tile checks in
        /// HandleNextTiles, Everything and Colliders enable the circle casts, and Nothing disables
        /// both; the stair and step-up checks run in every mode.
        /// </summary>
        public enum CollisionTypes { Everything, Walls, Colliders, Nothing }

        #region Serialized Fields

        /// <summary>
        /// A tile blocks square-tile movement only when every bit of its type at the shadow level
        /// is also set in collisionTiles; collisionLayer is the mask handed to every circle cast.
        /// </summary>
        [Header("Config")]
        /// <summary>
        /// The types of tile to be counted as collisions
        /// </summary>
        [EnumFlags]
        [SerializeField] TileType collisionTiles = 0;

        /// <summary>
        /// The layers to be checked for collisions
        /// </summary>
        public LayerMask collisionLayer;

        /// <summary>
        /// Multiplies Physics2D.gravity.y for the height fall; at zero or below, ApplyGravity never
        /// changes the height and only clears a downward vertical velocity. AddParaboleForce also
        /// reads it to size the launch speed.
        /// </summary>
        [Header("Gravity")]
        /// <summary>
        /// The gravity influence in this object
        /// </summary>
        public float gravityScale = 0f;

        /// <summary>
        /// When the sprite sinks below zero height, the vertical velocity is reversed and scaled by
        /// this. The bounce ends once the result is under 1 - bounciness: with 0.5, a landing speed
        /// of -8 becomes 4, which is not under 0.5, so the sprite rises again.
        /// </summary>
        public float bounciness;
        public float drag = .9f;

        #endregion

        #region Non-serialized Fields
        /// <summary>
        /// Looked up in OnEnable; every tile lookup in this class goes through it.
        /// </summary>
        protected TileManager _tileManager;
        /// <summary>
        /// Taken from the child at Shadow/Collider; circle casts use it only when it is a
        /// CircleCollider2D, and its radius sets the cast width.
        /// </summary>
        protected Collider2D _myCollider;
        /// <summary>
        /// Holds the hits of the latest circle cast; each cast replaces the array, and both
        /// collider passes read it.
        /// </summary>
        protected RaycastHit2D[] _walls;

        /// <summary>
        /// Tracks where the shadow will be after this step, because the DesiredPosition setter
        /// moves its center on every assignment.
        /// </summary>
        protected Bounds _nextShadowBounds;
        protected Tile _currentTile;
        /// <summary>
        /// One tile away from CurrentTile along each axis of MovementDirection, refreshed by
        /// CalculateNextTiles.
        /// </summary>
        protected Tile _nextHorizontalTile;
        protected Tile _nextVerticalTile;
        /// <summary>
        /// The tiles under the four shadow corners, indexed the same way as _shadowCorners.
        /// </summary>
        private Tile[] _surroundingTiles = new Tile[4];
        /// <summary>
        /// Set by any collision pass during a step and consumed by Move, which raises
        /// OnWallDetection once and then clears it.
        /// </summary>
        private bool _collisionDetectedFlag;

        /// <summary>
        /// Starts as Everything; it is replaced by each SetVelocity or SetAccumulatedVelocity call
        /// and reset by CancelAllForces.
        /// </summary>
        protected CollisionTypes _collisionType;
        /// <summary>
        /// Velocity and AccumulatedVelocity are summed for each step. Velocity is also overwritten
        /// by the timed force methods and by the collider response, while AccumulatedVelocity
        /// changes only through SetAccumulatedVelocity and CancelAllForces.
        /// </summary>
        protected Vector2 _velocity;
        protected Vector2 _accumulatedVelocity;
        /// <summary>
        /// Rate of change of the sprite height, in units per second; ApplyGravity integrates it.
        /// </summary>
        protected float _verticalVelocity;
        protected Vector2 _movementDirection;
        protected Vector2 _desiredPosition;
        protected ObjectWorldPosition _objectWorldPosition;
        private Rigidbody2D _rigidbody2D;
        /// <summary>
        /// Height change applied in the latest frame.
        /// </summary>
        protected float _verticalVariation;

        protected Collider2D _colliderHit;
        protected bool _colliderHitIgnored;

        /// <summary>
        /// The running MoveDistanceCoroutine and its callback, kept so that a newer horizontal
        /// force can stop it and still run the callback.
        /// </summary>
        Coroutine lastCoroutine;
        Coroutine _timedVelocityCoroutine;
        Action _lastCallback;
        /// <summary>
        /// Seconds left for the current horizontal force. It counts down in FixedUpdate, not in the
        /// coroutine, so it only drains in the game states where movement runs.
        /// </summary>
        float _moveDistanceTimer;
        /// <summary>
        /// Filled by CalculateNextShadowCorners as 0 top-left, 1 top-right, 2 bottom-right, 3
        /// bottom-left of the next shadow bounds.
        /// </summary>
        Vector2 [] _shadowCorners = new Vector2[4];
        #endregion

        #region Properties
        public event GravityEvent OnSpriteLanded;
        public event CollisionEvent OnWallDetection;
        public Vector2 Velocity
        {
            get { return _velocity; }
            private set { _velocity = value; }
        }
        public Vector2 AccumulatedVelocity
        {
            get { return _accumulatedVelocity; }
            private set { _accumulatedVelocity = value; }
        }
        public float VerticalVelocity
        {
            get { return _verticalVelocity; }
            protected set { _verticalVelocity = value; }
        }
        /// <summary>
        /// Each axis is refreshed from the combined velocity rounded through
        /// Utils.RoundExclusiveInt, but only while that axis is nonzero. An axis at rest therefore
        /// keeps its last value, and the tile checks still know which way the object was heading.
        /// </summary>
        public Vector2 MovementDirection
        {
            get
            {
                if (Velocity.x != 0 || AccumulatedVelocity.x != 0)
                    _movementDirection = _movementDirection
                        .With(x: Utils.RoundExclusiveInt(Velocity.x + AccumulatedVelocity.x));
                if (Velocity.y != 0 || AccumulatedVelocity.y != 0)
                    _movementDirection = _movementDirection
                        .With(y: Utils.RoundExclusiveInt(Velocity.y + AccumulatedVelocity.y));

                return _movementDirection;
            }
        }

        /// <summary>
        /// Assigning here also relocates _nextShadowBounds, so every collision correction
        /// immediately affects later bounds tests in the same step.
        /// </summary>
        public Vector2 DesiredPosition
        {
            get { return _desiredPosition; }
            protected set
            {
                _desiredPosition = value;
                _nextShadowBounds.center = _desiredPosition;
            }
        }
        public Vector2 CurrentPosition
        {
            get { return ObjectWorldPosition.CurrentPosition; }
        }
        public Tile CurrentTile
        {
            get { return _currentTile; }
            protected set { _currentTile = value; }
        }
        #endregion
        /// <summary>
        /// References the object world position component on this object.
        /// </summary>
        /// <remarks>
        /// If its value is null, will lazily assign it by calling
        /// the <code>GetComponent</code> method.
        /// </remarks>
        public ObjectWorldPosition ObjectWorldPosition
        {
            get
            {
                if (_objectWorldPosition == null)
                    _objectWorldPosition = GetComponent<ObjectWorldPosition>();
                return _objectWorldPosition;
            }
        }
        public Rigidbody2D Rigidbody2D
        {
            get
            {
                if (_rigidbody2D == null)
                    _rigidbody2D = GetComponent<Rigidbody2D>();
                return _rigidbody2D;
            }
        }

        #region Unity Methods
        /// <summary>
        /// The desired position and shadow bounds start at the current position so the first step
        /// has a valid origin; _walls is preallocated for the casts.
        /// </summary>
        protected virtual void Awake()
        {
            _myCollider = transform.Find("Shadow/Collider").GetComponent<Collider2D>();
            if (_myCollider == null)
                Debug.LogError("You forgot adding a circle collider!!");

            _nextShadowBounds = ObjectWorldPosition.ShadowRenderer.bounds;
            _movementDirection = Velocity + AccumulatedVelocity;
            DesiredPosition = CurrentPosition;
            _walls = new RaycastHit2D[5];
        }
        /// <summary>
        /// Disables the object when the scene has no TileManager; otherwise it fixes the current
        /// tile and neighbours so the first FixedUpdate has valid tiles.
        /// </summary>
        protected virtual void OnEnable()
        {
            _tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;
            if (_tileManager == null)
            {
                Debug.LogErrorFormat("El GameObject \"{0}\" no encontro el objecto TileManager en la escena {1}.",
                    name, SceneManager.GetActiveScene().name);
                gameObject.SetActive(false);
                return;
            }
            CurrentTile = _tileManager.GetTile(CurrentPosition);
            DesiredPosition = CurrentPosition;
            CurrentTile = _tileManager.GetTile(DesiredPosition);
            CalculateNextTiles();
        }

        /// <summary>
        /// Gravity runs every frame with Time.deltaTime and also in GameOver, where FixedUpdate
        /// movement stops, so a sprite in the air still comes down.
        /// </summary>
        protected virtual void Update()
        {
            if (GameManager.State == GameManager.States.Playing ||
                GameManager.State == GameManager.States.InGameCutscene ||
                GameManager.State == GameManager.States.Loading ||
                GameManager.State == GameManager.States.GameOver)
            {
                ApplyGravity(gravityScale);
            }
        }
        /// <summary>
        /// The order is: countdown, current tile, shadow landing fix, then, only when moving,
        /// desired position, collider pass, neighbours recomputed from the corrected position, tile
        /// pass, and finally the write to the body.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            if (GameManager.State == GameManager.States.Playing ||
                GameManager.State == GameManager.States.InGameCutscene ||
                GameManager.State == GameManager.States.Loading)
            {
                if (_moveDistanceTimer > 0)
                {
                    _moveDistanceTimer -= Time.fixedDeltaTime;
                }
                CurrentTile = _tileManager.GetTile(CurrentPosition);

                // When the shadow stands where it cannot land at its level,
                // RecalculateShadowPosition searches lower levels.
                if (!CanShadowLandAtTileAndLevel(CurrentTile, ObjectWorldPosition.ShadowLevel))
                {
                    RecalculateShadowPosition();
                }

                // With both velocities at zero no position work happens, though the force timer
                // above still counts down.
                if (Velocity != Vector2.zero || AccumulatedVelocity != Vector2.zero)
                {
                    UpdateDesiredPosition();
                    HandleCustomCollisions();
                    CalculateNextTiles();
                    HandleNextTiles();
                    Move();
                }
            }
        }
        /// <summary>
        /// Clears velocities and stops both force coroutines; their callbacks are dropped without
        /// running.
        /// </summary>
        protected virtual void OnDisable()
        {
            VerticalVelocity = 0;
            _moveDistanceTimer = 0;
            CancelAllForces();
        }
        #endregion

        #region Auxiliar Gravity and movement Methods
        /// <summary>
        /// Has three height cases: above zero it falls, below zero it bounces or lands, and at zero
        /// it clears upward speed. If Physics2D.gravity.y were -10 with a scale of 2, velocity
        /// would drop by 20 per second and be held at -20.
        /// </summary>
        protected virtual void ApplyGravity(float gravityScale)
        {
            if (gravityScale > 0f)
            {
                if (ObjectWorldPosition.SpriteHeight > 0f)
                {
                    VerticalVelocity += Physics2D.gravity.y * gravityScale * Time.deltaTime;
                    // Caps the fall speed at gravity times scale.
                    if (VerticalVelocity < Physics2D.gravity.y * gravityScale)
                    {
                        VerticalVelocity = Physics2D.gravity.y * gravityScale;
                    }

                    // The _verticalVariation variable is also used to calculate hit-by forces in TileAwareStateMachine.
                    _verticalVariation = VerticalVelocity * Time.deltaTime;
                    ObjectWorldPosition.SpriteHeight += _verticalVariation;
                }
                else if (ObjectWorldPosition.SpriteHeight < 0f)
                {
                    // A landing speed of -8 with bounciness 0 becomes 0, which is under 1, so the
                    // sprite lands and OnSpriteLanded fires with the current tile.
                    VerticalVelocity *= bounciness * -1f;
                    if (VerticalVelocity < 1f - bounciness)
                    {
                        VerticalVelocity = _verticalVariation = 0f;
                        ObjectWorldPosition.SpriteHeight = 0f;
                        if (OnSpriteLanded != null)
                            OnSpriteLanded(CurrentTile);
                    }
                    else
                    {
                        _verticalVariation = VerticalVelocity * Time.deltaTime;
                        ObjectWorldPosition.SpriteHeight += _verticalVariation;
                    }
                }
                else if (ObjectWorldPosition.SpriteHeight == 0f && VerticalVelocity > 0f)
                {
                    // At exactly zero height, upward speed is cancelled; AddVerticalForce
                    // therefore lifts the height above zero in the same call so that a jump
                    // survives this branch.
                    VerticalVelocity = _verticalVariation = 0f;
                }
            }
            else if (VerticalVelocity < 0)
            {
                // Without gravity, a downward speed is cleared; an upward one is kept but never
                // applied to the height.
                VerticalVelocity = _verticalVariation = 0f;
            }
        }

        /// <summary>
        /// Neighbours are taken from CurrentTile, while the corners come from the shadow bounds at
        /// DesiredPosition, so this must follow any change of DesiredPosition.
        /// </summary>
        protected virtual void CalculateNextTiles()
        {
            _nextHorizontalTile = _tileManager.GetTile(CurrentTile.X + (int)MovementDirection.x, CurrentTile.Y);
            _nextVerticalTile = _tileManager.GetTile(CurrentTile.X, CurrentTile.Y + (int)MovementDirection.y);
            CalculateNextShadowCorners(_nextShadowBounds);
        }

        /// <summary>
        /// One fixed step of combined motion from where the body is now.
        /// </summary>
        protected virtual void UpdateDesiredPosition()
        {
            DesiredPosition = CurrentPosition + (Velocity + AccumulatedVelocity) * Time.fixedDeltaTime;
        }

        /// <summary>
        /// Stairs run first because they can change ShadowLevel. A successful step-up refreshes the
        /// tiles and skips the wall checks for this step. Otherwise diagonal walls are handled
        /// before the square tiles, and each check sees the shadow bounds moved by the previous
        /// one.
        /// </summary>
        protected virtual void HandleNextTiles()
        {
            CheckStairsVertical();
            if (// Laderones arriba
                CheckIfShouldGoUp(_nextHorizontalTile , _nextShadowBounds) ||
                CheckIfShouldGoUp(_nextVerticalTile, _nextShadowBounds))
            {
                CurrentTile = _tileManager.GetTile(CurrentPosition);
                CalculateNextTiles();
            }
            else if (_collisionType == CollisionTypes.Everything || _collisionType == CollisionTypes.Walls)
            {
                // Diagonal walls
                HandleDiagonalCollision(TileType.Wall);

                // Colisiones con los tiles
                HandleHorizontalCollision(CurrentTile, _nextShadowBounds);
                HandleHorizontalCollision(_nextHorizontalTile, _nextShadowBounds);
                HandleVerticalCollision(_nextVerticalTile, _nextShadowBounds);
            }
        }

        /// <summary>
        /// Going up needs the current tile to be Stairs_V at the shadow level, the tile above to be
        /// Floor one level higher, and the next bounds to touch it. Going down from a Gap with
        /// ShadowLevel 2 checks the same tile's subtype at level 1, clamped to the climbing layers,
        /// and moves to level 1 on Stairs_V. Each half logs and swallows its own exception so that
        /// the step goes on.
        /// </summary>
        protected virtual void CheckStairsVertical()
        {
            try
            {
                // Escaleras
                if (MovementDirection.y > 0 &&
                    CurrentTile.GetTileSubtype(ObjectWorldPosition.ShadowLevel) == TileSubtype.Stairs_V &&
                    _nextVerticalTile.GetTileType(ObjectWorldPosition.ShadowLevel + (int)MovementDirection.y) == TileType.Floor &&
                    _nextShadowBounds.Intersects(_nextVerticalTile.Bounds)
                    )
                {
                    int newLevel = ObjectWorldPosition.ShadowLevel + (int) MovementDirection.y;
                    ObjectWorldPosition.ShadowLevel = ObjectWorldPosition.CurrentLevel = newLevel;
                }
            }
            catch (Exception)
            {
                Debug.LogError(string.Format("CSRigidbody.CheckStairVertical: El GameObject \"{0}\", CurrentTile: {1}, _nextVerticalTile: {2}. en la escena {3}",
                    name, CurrentTile, _nextVerticalTile, SceneManager.GetActiveScene().name), this);
            }
            try
            {
                if (MovementDirection.y < 0 &&
                    CurrentTile.GetTileType(ObjectWorldPosition.ShadowLevel) == TileType.Gap)
                {
                    if (CurrentTile.GetTileSubtype(Mathf.Clamp(ObjectWorldPosition.ShadowLevel + (int) MovementDirection.y, 0,
                            _tileManager.ClimbingLayer() - 1)) == TileSubtype.Stairs_V)
                    {
                        int newLevel = ObjectWorldPosition.ShadowLevel + (int) MovementDirection.y;
                        ObjectWorldPosition.ShadowLevel = ObjectWorldPosition.CurrentLevel = newLevel;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"CSRigidbody.CheckStairVertical: El GameObject \"{name}\", tiene como ShadowLevel \"{ObjectWorldPosition.ShadowLevel}\" \n {e}");
            }
        }


        /// <summary>
        /// The body is placed EntitySize above the tracked position by writing Rigidbody2D.position
        /// directly, after LastCollisionCheck may have cancelled the step.
        /// </summary>
        protected virtual void Move()
        {
            // Nearly the same as _rigidbody.MovePosition()

            if (DesiredPosition != CurrentPosition)
            {
                LastCollisionCheck();
                Rigidbody2D.position = DesiredPosition + Vector2.up * ObjectWorldPosition.EntitySize;
            }
            // Callback para detecar colisiones con colliders
            // con una propiedad que indique si tuvo que ser ignorado o no
            if (_collisionDetectedFlag)
            {
                _collisionDetectedFlag = false;
                if (OnWallDetection != null)
                    OnWallDetection(_colliderHit, _colliderHitIgnored);
                _colliderHit = null;
                _colliderHitIgnored = false;
            }
        }

        /// <summary>
        /// A tile that cannot be landed on is still accepted if any corner tile can be landed on at
        /// that level and its diagonal edge, if it has one, crosses the shadow's diagonal. The
        /// corner tiles come from the last CalculateNextShadowCorners call.
        /// </summary>
        protected virtual bool CanShadowLandAtTileAndLevel(Tile tile, int layer)
        {
            bool result = true;
            if (!IsALandingTile(tile, layer))
            {
                result = false;
                for (int i = 0; i < _surroundingTiles.Length; i++)
                {
                    Tile t = _surroundingTiles[i];
                    if (IsALandingTile(t, layer) && CheckIntersectingLine(t, layer))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Requires a tile, an ID other than -1 at the layer, and a type whose bits all fall within
        /// the constant mask 36.
        /// </summary>
        protected virtual bool IsALandingTile(Tile tile, int layer)
        {
            return tile != null&& tile.GetID(layer) != -1 &&
                    (36 & (int)tile.GetTileType(layer)) == (int)tile.GetTileType(layer);
        }

        /// <summary>
        /// Tries each level i from |ShadowLevel - 1| down to 0, moving the shadow down by
        /// ShadowLevel - i steps of Utils.PixelsToUnits(Utils.tileDimension). With ShadowLevel 3 it
        /// tries 1, 2 and then 3 steps down. The first level that passes is used, and the sprite's
        /// world x and y are restored so it does not visibly jump.
        /// </summary>
        protected virtual void RecalculateShadowPosition()
        {
            int tileDepth = Mathf.Abs(ObjectWorldPosition.ShadowLevel - 1);
            for (int i = tileDepth; i >= 0; i--)
            {
                int shadowLevelOffset = ObjectWorldPosition.ShadowLevel - i;
                Vector2 shadowPosition = CurrentPosition +
                    Vector2.down * Utils.PixelsToUnits(Utils.tileDimension) * shadowLevelOffset;
                Tile t = _tileManager.GetTile(shadowPosition);
                if (CanShadowLandAtTileAndLevel(t, i))
                {
                    Vector3 spritePosition = ObjectWorldPosition.SpriteTransform.position;
                    transform.position = shadowPosition + Vector2.up * ObjectWorldPosition.EntitySize + ObjectWorldPosition.BoundsOffset;
                    ObjectWorldPosition.SpriteTransform.position = new Vector3(spritePosition.x, spritePosition.y, 0);
                    ObjectWorldPosition.ShadowLevel = i;
                    CurrentTile = _tileManager.GetTile(CurrentPosition);
                    break;
                }
            }
        }

        /// <summary>
        /// A step-up is considered only with positive Altitude, against a tile that is Wall at the
        /// shadow level, touches the next bounds and passes the diagonal test.
        /// </summary>
        protected virtual bool CheckIfShouldGoUp(Tile nextTile, Bounds nextShadowBounds)
        {
            bool shouldGoUp = ObjectWorldPosition.Altitude > 0 &&
                nextTile.GetTileType(ObjectWorldPosition.ShadowLevel) == TileType.Wall &&
                nextShadowBounds.Intersects(nextTile.Bounds);
            
            if (shouldGoUp && CheckIntersectingLine(nextTile, ObjectWorldPosition.ShadowLevel))
            {
                return GoUpIfCould(nextTile, nextShadowBounds);
            }
            return false;
        }
        /// <summary>
        /// Scans up to Altitude tiles above the wall. With Altitude 2, a wall at (5,3) and level 1,
        /// it checks (5,4) at level 2 and then (5,5) at level 3. The first Floor or Harmful tile
        /// raises the body by i times 0.64, raises ShadowLevel by i and shifts DesiredPosition by
        /// the same amount, while the sprite keeps its world position.
        /// </summary>
        protected virtual bool GoUpIfCould(Tile tile, Bounds nextShadowBounds)
        {
            for (int i = 1; i <= ObjectWorldPosition.Altitude; i++)
            {
                Tile nextTile = _tileManager.GetTile(tile.X, tile.Y + i);

                TileType nextTileType = nextTile.GetTileType(ObjectWorldPosition.ShadowLevel + i);

                if (nextTileType == TileType.Floor || nextTileType == TileType.Harmful)
                {
                    Vector2 nextPosition = CurrentPosition + Vector2.up * 0.64f * i;
                    Vector3 spritePosition = ObjectWorldPosition.SpriteTransform.position;
                    transform.position = nextPosition + Vector2.up * ObjectWorldPosition.EntitySize + ObjectWorldPosition.BoundsOffset;
                    ObjectWorldPosition.SpriteTransform.position = spritePosition;
                    ObjectWorldPosition.SpriteTransform.localPosition = new Vector3(
                        ObjectWorldPosition.SpriteTransform.localPosition.x, 
                        ObjectWorldPosition.SpriteTransform.localPosition.y, 0);
                    ObjectWorldPosition.ShadowLevel = ObjectWorldPosition.ShadowLevel + i;
                    DesiredPosition += Vector2.up * 0.64f * i;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Picks the tile's diagonal, with each end offset by 0.08 on both axes, and tests it
        /// against the opposite shadow diagonal. NW and SE, like NE and SW, use the same tile line
        /// and the same shadow corners in reverse order, which gives the same result here. A square
        /// tile always passes.
        /// </summary>
        protected virtual bool CheckIntersectingLine(Tile t, int layer)
        {
            bool result = false;
            Vector2 collisionPoint;
            switch (t.GetTileOrientation(layer))
            {
                case TileOrientation.None:

                    result = true;
                    break;
                case TileOrientation.NW:
                    result = IntersectsLine(t.Corners[1] + Vector2.one * 0.08f,
                        t.Corners[3] - Vector2.one * 0.08f, _shadowCorners[2], _shadowCorners[0], out collisionPoint);
                    break;
                case TileOrientation.NE:
                    result = IntersectsLine(t.Corners[0] + new Vector2(-0.08f, 0.08f),
                        t.Corners[2] + new Vector2(0.08f, -0.08f), 
                        _shadowCorners[3], _shadowCorners[1], out collisionPoint);
                    break;

                case TileOrientation.SE:
                    result = IntersectsLine(t.Corners[1] + Vector2.one * 0.08f,
                        t.Corners[3] - Vector2.one * 0.08f, _shadowCorners[0], _shadowCorners[2], out collisionPoint);
                    break;
                case TileOrientation.SW:
                    result = IntersectsLine(t.Corners[0] + new Vector2(-0.08f, 0.08f),
                        t.Corners[2] + new Vector2(0.08f, -0.08f),
                        _shadowCorners[1], _shadowCorners[3], out collisionPoint);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Parametric segment test in which t runs along a and u along b. For a from (0,0) to (2,2)
        /// and b from (0,2) to (2,0): the cross product is -8, t = 0.5, u = 0.5, and the point is
        /// (1,1). Parallel and collinear segments return false.
        /// </summary>
        protected virtual bool IntersectsLine(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 collisionPoint)
        {
            Vector2 nullVector = Vector2.zero;
            collisionPoint = Vector2.zero;

            Vector2 b = (a2 - a1);
            Vector2 d = (b2 - b1);
            float bDotDPerp = b.x * d.y - b.y * d.x;

            // if b dot d == 0, it means the lines are parallel so have infinite intersection points
            if (bDotDPerp == 0) return false;

            Vector2 c = (b1 - a1);
            float t = (c.x * d.y - c.y * d.x) / bDotDPerp;
            if (t < 0 || t > 1) return false;

            float u = (c.x * b.y - c.y * b.x) / bDotDPerp;
            if (u < 0 || u > 1) return false;

            collisionPoint = a1 + t * b;

            return true;
        }

        /// <summary>
        /// Casts the shadow circle along this step's motion. Every hit that is not ignored and not
        /// the own collider marks a collision. Overlapping hits add a slide target: with centroid
        /// (0,0), normal (0,1), desired (1,-1), radius 0.5 and border distance 0.3, the target is
        /// (1,0.2). The offsets are summed, movement against Velocity is cancelled, and Velocity is
        /// turned to the new path. With no overlaps, the path stays the same but Velocity still
        /// takes the combined direction.
        /// </summary>
        protected virtual void HandleCustomCollisions()
        {
            if (_collisionType == CollisionTypes.Everything || _collisionType == CollisionTypes.Colliders)
            {
                // CircleCast
                Vector2 neededMovement = (Velocity + AccumulatedVelocity) * Time.fixedDeltaTime;
                float circleCastRadius = 0;
                if (_myCollider is CircleCollider2D)
                {
                    circleCastRadius = ((CircleCollider2D)_myCollider).radius;
                    _walls = Physics2D.CircleCastAll(CurrentPosition, circleCastRadius, neededMovement.normalized, neededMovement.magnitude, collisionLayer);
                }

                // Si toca una pared, lo ubica afuera de la misma.
                if (_walls != null && _walls.Length > 0)
                {
                    List<Vector2> newPositions = new List<Vector2>();

                    // Primero calcula todas las distancias hasta el borde que intersectan
                    int j;
                    for (j = 0; j <_walls.Length; j++)
                    {
                        RaycastHit2D wall = _walls[j];
                        if (wall.collider != null && !Physics2D.GetIgnoreCollision(_myCollider, wall.collider))
                        {
                            if (wall.collider == _myCollider)
                                continue;
                            float distanceToTheBorder = Vector2.Distance(wall.centroid, wall.point);
                            if(distanceToTheBorder < circleCastRadius)
                            {
                                Vector2 centroidToDesiredPosition = (DesiredPosition - wall.centroid);
                                Vector2 projectOnNormal = Vector3.Project(centroidToDesiredPosition , wall.normal);
                                Vector2 step = wall.centroid + (centroidToDesiredPosition - projectOnNormal);
                                step += wall.normal * (circleCastRadius - distanceToTheBorder);
                                newPositions.Add(step);
                            }
                            _collisionDetectedFlag = true;
                            _colliderHit = wall.collider;
                        }
                    }

                    // Suma la sumatoria de todas las distancias hasta el borde dentro de la nueva posición.
                    Vector2 newPos = Vector2.zero;
                    for (j = 0; j < newPositions.Count; j++)
                    {
                        newPos += newPositions[j] - DesiredPosition;
                    }
                    neededMovement = newPos + DesiredPosition - CurrentPosition;

                    // Realiza la comprobación en relación al ángulo de la colisión, para que no se pueda
                    // mover al lado contrario.
                    if (Vector2.Dot(Velocity.normalized, neededMovement) < 0)
                        neededMovement = Vector2.zero;

                    // Asigna la nueva DesiredPosition y Velocity en relación al nuevo camino 
                    DesiredPosition = CurrentPosition + neededMovement;
                    Velocity = neededMovement.normalized * Velocity.magnitude;
                }
            }
        }
        /// <summary>
        /// Casts again along the final corrected movement; a single hit that is not ignored and not
        /// the own collider cancels the whole step.
        /// </summary>
        private void LastCollisionCheck()
        {
            if (_collisionType == CollisionTypes.Everything || _collisionType == CollisionTypes.Colliders)
            {
                // CircleCast
                Vector2 neededMovement = DesiredPosition - CurrentPosition;

                if (_myCollider is CircleCollider2D)
                {
                    _walls = Physics2D.CircleCastAll(CurrentPosition, ((CircleCollider2D)_myCollider).radius, neededMovement.normalized, neededMovement.magnitude, collisionLayer);
                }

                // Si toca una pared, lo ubica afuera de la misma.
                if (_walls != null && _walls.Length > 0)
                {
                    int validCollisions = 0;
                    foreach (RaycastHit2D wall in _walls)
                    {
                        if (wall.collider == null || wall.collider == _myCollider ||
                            Physics2D.GetIgnoreCollision(_myCollider, wall.collider)) continue;
                        validCollisions++;
                    }
                    if (validCollisions > 0)
                        neededMovement = Vector2.zero;
                }

                // Asigna la nueva DesiredPosition y Velocity en relación al nuevo camino 
                DesiredPosition = CurrentPosition + neededMovement;
            }
        }
        /// <summary>
        /// Blocks only square tiles whose type at the shadow level is within collisionTiles. For
        /// example, a tile with min.x 3.0 and shadow extents 0.25, met while moving right, clamps
        /// desired x to 2.75. The flag is set even when the x direction is neither 1 nor -1.
        /// </summary>
        protected virtual void HandleHorizontalCollision(Tile tile, Bounds _shadowBounds)
        {
            TileProperty tileProperty = tile.TileProperty[ObjectWorldPosition.ShadowLevel];
            bool collisionForTileType = (collisionTiles & tileProperty.TileType) == tileProperty.TileType;
            if (collisionForTileType && _shadowBounds.Intersects(tile.Bounds)  &&
                tileProperty.TileOrientation == TileOrientation.None)
            {
                if (MovementDirection.x == 1)
                {
                    DesiredPosition = new Vector2(tile.Bounds.min.x - _shadowBounds.extents.x, DesiredPosition.y);
                }
                else if (MovementDirection.x == -1)
                {
                    DesiredPosition = new Vector2(tile.Bounds.max.x + _shadowBounds.extents.x, DesiredPosition.y);
                }
                _collisionDetectedFlag = true;
            }
        }

        /// <summary>
        /// Same rule on the y axis, clamping DesiredPosition.y against the tile's bottom or top
        /// edge.
        /// </summary>
        protected virtual void HandleVerticalCollision(Tile tile, Bounds _shadowBounds)
        {
            TileProperty tileProperty = tile.TileProperty[ObjectWorldPosition.ShadowLevel];
            bool collisionForTileType = (collisionTiles & tileProperty.TileType) == tileProperty.TileType;
            if (collisionForTileType &&
                _shadowBounds.Intersects(tile.Bounds) &&
                tileProperty.TileOrientation == TileOrientation.None)
            {
                if (MovementDirection.y == 1)
                {
                    DesiredPosition = new Vector2(DesiredPosition.x, tile.Bounds.min.y - _shadowBounds.extents.y);
                }
                else if (MovementDirection.y == -1)
                {
                    DesiredPosition = new Vector2(DesiredPosition.x, tile.Bounds.max.y + _shadowBounds.extents.y);
                }
                _collisionDetectedFlag = true;
            }
        }

        /// <summary>
        /// Walks the corner tiles and stops at the first diagonal of the given type that the shadow
        /// crosses, so at most one diagonal correction happens per step.
        /// </summary>
        protected virtual void HandleDiagonalCollision(TileType tileType)
        {
            for (int i = 0; i < _surroundingTiles.Length; i++)
            {
                Tile t = _surroundingTiles[i];
                TileProperty tileProperty = t.TileProperty[ObjectWorldPosition.ShadowLevel];
                if (tileProperty.TileType == tileType)
                {
                    if (tileProperty.TileOrientation == TileOrientation.NW &&
                        CheckDiagonalCollision(t.Corners[1] + Vector2.one * 0.08f,
                        t.Corners[3] - Vector2.one * 0.08f,
                        _shadowCorners[2],//ShadowSpriteBottomRight
                        _shadowCorners[0]))//ShadowSpriteTopLeft
                        break;
                    if (tileProperty.TileOrientation == TileOrientation.NE &&
                        CheckDiagonalCollision(t.Corners[0] + new Vector2(-0.08f, 0.08f),
                        t.Corners[2] + new Vector2(0.08f, -0.08f),
                        _shadowCorners[3],
                        _shadowCorners[1]))
                        break;
                    if (tileProperty.TileOrientation == TileOrientation.SE &&
                        CheckDiagonalCollision(t.Corners[1] + Vector2.one * 0.08f,
                        t.Corners[3] - Vector2.one * 0.08f,
                        _shadowCorners[0],
                        _shadowCorners[2]))
                        break;
                    if (tileProperty.TileOrientation == TileOrientation.SW &&
                        CheckDiagonalCollision(t.Corners[0] + new Vector2(-0.08f, 0.08f),
                        t.Corners[2] + new Vector2(0.08f, -0.08f),
                        _shadowCorners[1],
                        _shadowCorners[3]))
                        break;
                }
            }
        }

        /// <summary>
        /// Pulls DesiredPosition back by the vector from the crossing point to b2, which puts that
        /// shadow corner on the tile line; which corner ends up as b2 depends on the orientation
        /// chosen by the caller.
        /// </summary>
        protected virtual bool CheckDiagonalCollision(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            Vector2 collisionPoint;
            if (IntersectsLine(a1, a2, b1, b2, out collisionPoint))
            {
                Vector2 diff = b2 - collisionPoint;
                DesiredPosition = DesiredPosition - diff;
                _collisionDetectedFlag = true;
                return true;
            }
            return false;
        }
        #endregion

        #region Forces
        /// <summary>
        /// Shares the collision mode with SetVelocity, so the mode of the last call of either kind
        /// applies to the whole motion.
        /// </summary>
        public void SetAccumulatedVelocity(Vector2 accumulatedVelocity, CollisionTypes collisions = CollisionTypes.Everything)
        {
            if (_collisionType != collisions)
            {
                _collisionType = collisions;
            }
            AccumulatedVelocity = accumulatedVelocity;
        }
        public void SetVelocity (Vector2 velocity, CollisionTypes collisions = CollisionTypes.Everything)
        {
            if (_collisionType != collisions)
            {
                _collisionType = collisions;
            }
            Velocity = velocity;
        }

        /// <summary>
        /// The transform's world position itself is passed as the velocity vector.
        /// </summary>
        public void SetVelocity(Transform velocity, float time, CollisionTypes collisions = CollisionTypes.Everything, Action<GameObject> callback = null)
        {
            SetVelocity(velocity.position, time, collisions, callback);
        }
        /// <summary>
        /// Restarting stops a pending timer, whose callback then never runs. In the action given to
        /// WaitForSecondsWithAction, velocity is zeroed (which also resets the mode to Everything)
        /// and the callback receives this GameObject.
        /// </summary>
        public void SetVelocity(Vector2 velocity, float time, CollisionTypes collisions = CollisionTypes.Everything, Action<GameObject> callback = null)
        {
            SetVelocity(velocity, collisions);
            if (_timedVelocityCoroutine != null)
                StopCoroutine(_timedVelocityCoroutine);
            _timedVelocityCoroutine = StartCoroutine(new WaitForSecondsWithAction(time, () =>
            {
                _timedVelocityCoroutine = null;
                SetVelocity(Vector2.zero);
                if (callback != null)
                    callback(gameObject);
            }));
        }

        public void MoveToTarget(Transform target, float speed, CollisionTypes collisions = CollisionTypes.Everything, Action<GameObject> callback = null)
        {
            MoveToTarget(target.position, speed, collisions, callback);
        }
        /// <summary>
        /// A target 6 units away at speed 3 gives velocity 3 toward it for 2 seconds.
        /// </summary>
        public void MoveToTarget(Vector2 target, float speed, CollisionTypes collisions = CollisionTypes.Everything, Action<GameObject> callback = null)
        {
            Vector2 direction = target - CurrentPosition;

            float distance = direction.magnitude;
            float time = distance / speed;

            SetVelocity(direction.normalized * speed, time, collisions, callback);
        }

        /// <summary>
        /// Only a positive force acts; it replaces the vertical speed and lifts the height at once
        /// so that ApplyGravity's zero-height branch does not cancel it. The callback is tied to
        /// the condition that the height is back at zero or below.
        /// </summary>
        public void AddVerticalForce(float force, Action callback = null)
        {
            if(force > 0)
            {
                VerticalVelocity = force;
                _verticalVariation = VerticalVelocity * Time.deltaTime;
                ObjectWorldPosition.SpriteHeight += _verticalVariation;
                StartCoroutine(new WaitUntilWithAction(() =>
               {
                   return ObjectWorldPosition.SpriteHeight <= 0;
               }, callback));
            }
        }
        /// <summary>
        /// If distance or time is not positive, the callback runs at once. Otherwise the direction
        /// is normalised unless already of unit length: distance 4 over 0.5 seconds gives speed 8.
        /// Looping means that a superseded callback which starts another force has that force
        /// stopped and its callback run too, before this one starts.
        /// </summary>
        public void AddHorizontalForce(Vector2 direction, float distance, float time, 
            CollisionTypes collisions = CollisionTypes.Everything, Action callback = null)
        {
            if (distance <= 0 || time <= 0)
            {
                if(callback != null)
                    callback();
            }
            else
            {
                direction =  direction.sqrMagnitude != 1 ? direction.normalized : direction;
                float speed = distance / time;
                Vector2 neededVelocity = direction * speed;
                // A force still running ends here: its coroutine stops and its callback runs now.
                while (lastCoroutine != null)
                {
                    StopCoroutine(lastCoroutine);
                    lastCoroutine = null;
                    Action superseded = _lastCallback;
                    _lastCallback = null;
                    if (superseded != null)
                        superseded();
                }
                SetVelocity(neededVelocity, collisions);
                _lastCallback = callback;
                lastCoroutine = StartCoroutine(MoveDistanceCoroutine(neededVelocity, time, collisions, callback));
            }
        }
        /// <summary>
        /// The launch speed is time × mode × 0.5 × |g| × gravityScale: with |g| × scale = 20 and
        /// time 1, the speed is 10, which rises for 0.5 seconds and falls for 0.5 seconds. With
        /// gravityScale 0 there is no vertical part and no vertical callback.
        /// </summary>
        public void AddParaboleForce(Vector2 direction, float distance, float time, 
            float mode = 1,
            CollisionTypes collisions = CollisionTypes.Everything,
            Action horizontalCallback = null, Action verticalCallback = null)
        {
            if (distance <= 0 || time <= 0)
                return;
            AddHorizontalForce(direction, distance, time, collisions, horizontalCallback);
            float yGravity = Mathf.Abs(Physics2D.gravity.y) * gravityScale;
            // If mode = 1, the object stays in the air for the whole movement time.
            float verticalForce = time * mode * 0.5f * yGravity;
            AddVerticalForce(verticalForce, verticalCallback);
        }
        public void AddParaboleForce(Transform target, float velocity, float mode = 1,
            CollisionTypes collisions = CollisionTypes.Everything,
            Action horizontalCallback = null, Action verticalCallback = null)
        {
            AddParaboleForce(target.position, velocity, mode, collisions, horizontalCallback, verticalCallback);
        }
        /// <summary>
        /// Here velocity is a speed, so the flight time is the distance divided by it.
        /// </summary>
        public void AddParaboleForce(Vector2 targetPosition, float velocity, float mode = 1,
            CollisionTypes collisions = CollisionTypes.Everything,
            Action horizontalCallback = null, Action verticalCallback = null)
        {
            Vector2 direction = targetPosition - CurrentPosition;
            float distance = direction.magnitude;
            float time = distance / velocity;
            AddParaboleForce(direction.normalized, distance, time, mode, collisions, horizontalCallback, verticalCallback);
        }
        /// <summary>
        /// Traslada el objeto a una posición determinada
        /// </summary>
        /// <param name="position">Posición</param>
        public void TraslateTo(Vector2 position, int level = -1)
        {
            // Forces are cancelled first so that no coroutine moves the object after the jump; a
            // level of -1 keeps the current shadow level.
            CancelAllForces();
            if (level == -1)
                level = ObjectWorldPosition.ShadowLevel;
            transform.position = new Vector2(position.x, position.y + ObjectWorldPosition.EntitySize);
            DesiredPosition = position;
            ObjectWorldPosition.ShadowLevel = ObjectWorldPosition.CurrentLevel = level;
        }

        /// <summary>
        /// Stops both force coroutines without calling their callbacks, zeroes both velocities and
        /// resets the mode and the timer; the vertical speed is left alone, so a jump continues.
        /// </summary>
        public void CancelAllForces()
        {
            if (lastCoroutine != null)
                StopCoroutine(lastCoroutine);
            lastCoroutine = null;
            _lastCallback = null;
            if (_timedVelocityCoroutine != null)
            {
                StopCoroutine(_timedVelocityCoroutine);
                _timedVelocityCoroutine = null;
            }
            SetVelocity(Vector2.zero);
            SetAccumulatedVelocity(Vector2.zero);
            _collisionType = CollisionTypes.Everything;
            _moveDistanceTimer = 0;
        }

        /// <summary>
        /// Reapplies the needed velocity every frame because collision handling can rewrite
        /// Velocity, and ends when FixedUpdate's countdown runs out. The bookkeeping is cleared
        /// before the callback so that the callback can start a new force.
        /// </summary>
        IEnumerator MoveDistanceCoroutine(Vector2 neededVelocity, float time,
            CollisionTypes collisions = CollisionTypes.Everything, Action callback = null)
        {
            _moveDistanceTimer = time;
            while (_moveDistanceTimer > 0)
            {
                if (Velocity != neededVelocity)
                    SetVelocity(neededVelocity, collisions);
                yield return null;
            }
            SetVelocity(Vector2.zero);
            lastCoroutine = null;
            _lastCallback = null;
            if (callback != null)
                callback();
        #endregion
        }

        /// <summary>
        /// Refreshes the corners and then the tile under each corner; both of them feed the
        /// landing, step-up and diagonal checks.
        /// </summary>
        protected virtual void CalculateNextShadowCorners(Bounds bounds)
        {
            _shadowCorners[0] = bounds.min + Vector3.up * _nextShadowBounds.size.y;
            _shadowCorners[1] = bounds.max;
            _shadowCorners[2] = bounds.max - Vector3.up * _nextShadowBounds.size.y;
            _shadowCorners[3] = bounds.min;
            for (int i = 0; i < _surroundingTiles.Length; i++)
            {
                _surroundingTiles[i] = _tileManager.GetTile(_shadowCorners[i]);
            }
        }
    }
}
