/*
 * Base class for platforms that overlay their tiles on the TileManager grid. In Awake it finds the
 * nearest floor-or-harmful level below the platform and caches the original tile IDs of the
 * covered cells in four arrays. It also turns gap cells on the border into walls where the level
 * below is a wall. Derived classes call InitPlatform to stamp floor and walls and RestoreTiles to
 * write the cached IDs back. While enabled it forwards realm and active-character events to
 * abstract handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using CrossingSouls.TileDev;
using CrossingSouls.Player;

namespace CrossingSouls.HazardsV2
{
    public abstract class Platform : MonoBehaviour
    {
        /// <summary>
        /// World position of the bottom-left covered tile: a _3x3 at (0,0) gives (0,0) -
        /// (0.64,0.64) + (0.32,0.32) = (-0.32,-0.32).
        /// </summary>
        private Vector2 _leftCorner { get { return (Vector2)transform.position - Vector2.one * ((int)size - 1) * 0.32f + Vector2.one * ((int)size % 2) * 0.32f; } }
        
        public const int VoidTileID = -1;
        public const int WallTileID = 51;

        public enum FloorTileType : int
        {
            Wood = 47,
            Default = 41,
            Grass = 53,
            Metal = 52,
            Sand = 58,
            Carpet = 59,
        }
        public enum Sizes : int
        {
            _2x2 = 2,
            _3x3 = 3,
            _4x4 = 4
        }

        [SerializeField]
        private FloorTileType floorType;
        [SerializeField]
        protected Sizes size;

        /// <summary>
        /// Four size*size arrays indexed size*row+column, holding in order the platform-level ID,
        /// the lower-level ID at y-depth, the climbing-layer ID at the platform cell and the
        /// climbing-layer ID at y-depth.
        /// </summary>
        protected List <int[] > _tileCached;
        protected TileManager _tileManager;
        protected ObjectWorldPosition _objectWorldPosition;
        /// <summary>
        /// Level index returned by NearTileOfType; depth calculations subtract it from ShadowLevel.
        /// </summary>
        private int _nearFloorHarmfulTile;

        protected virtual void Awake()
        {
            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;

            _tileCached = new List<int[]>() 
            {
                new int[(int) size * (int) size],
                new int[(int) size * (int) size],
                new int[(int) size * (int) size],
                new int[(int) size * (int) size]
            };
            // Has to be found before CacheTilesInformation, which derives its depth from it.
            _nearFloorHarmfulTile = NearTileOfType(TileType.Floor | TileType.Harmful, transform.position, _objectWorldPosition.ShadowLevel);
            CacheTilesInformation();
        }
        protected virtual void Start()
        { }
        protected virtual void OnDestroy()
        { }
        protected virtual void OnEnable()
        {
            PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChangedHandler;
            PlayerManager.OnActiveCharacterChanged += OnActiveCharacterChangedHandler;
            RealmManager.OnRealmChanged -= OnRealmChangeHandler;
            RealmManager.OnRealmChanged += OnRealmChangeHandler;

            // Applies the current realm immediately, so a platform enabled mid-game does not wait
            // for the next realm change.
            if (GameManager.IsAwake)
            {
                OnRealmChangeHandler(GameManager.RealmManager.ActiveRealm);
            }
        }
        protected virtual void OnDisable()
        {
            PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChangedHandler;
            RealmManager.OnRealmChanged -= OnRealmChangeHandler;
        }
        private void CacheTilesInformation()
        {
            // Each level down is read one tile lower in y, so ShadowLevel 2 over level 0 gives
            // depth 2, and the lower cell sits two rows below.
            int depth = _objectWorldPosition.ShadowLevel - _nearFloorHarmfulTile;
            // Scans a ring one tile wider than the platform; the one-tile offset below puts i=0
            // and j=0 on the outer border.
            for (int i = 0; i < (int)size + 2; i++)
                for (int j = 0; j < (int)size + 2; j++)
                {
                    Vector2 tilePos = _leftCorner + Vector2.right * 0.64f * i + Vector2.up * 0.64f * j - Vector2.one * 0.64f;
                    int x = Mathf.FloorToInt(tilePos.x / 0.64f);
                    int y = Mathf.FloorToInt(tilePos.y / 0.64f);
                    if (i >= 1 && i <= (int)size && j >= 1 && j <= (int)size)//Ignore Borders
                    {
                        // Subtracting one from i and j maps the inner cells onto array indices 0
                        // to size*size-1.
                        _tileCached[0][(int)size * (j - 1) + (i - 1)] = _tileManager.GetTile(x, y).GetID(_objectWorldPosition.ShadowLevel);
                        _tileCached[1][(int)size * (j - 1) + (i - 1)] = _tileManager.GetTile(x, y - depth).GetID(_nearFloorHarmfulTile);
                        _tileCached[2][(int)size * (j - 1) + (i - 1)] = _tileManager.GetTile(x, y).GetID(_tileManager.ClimbingLayer());
                        _tileCached[3][(int)size * (j - 1) + (i - 1)] = _tileManager.GetTile(x, y - depth).GetID(_tileManager.ClimbingLayer());
                    }
                    else if (_tileManager.GetTile(x, y - depth).GetTileType(_nearFloorHarmfulTile) == TileType.Wall && _tileManager.GetTile(x, y).GetTileType(_objectWorldPosition.ShadowLevel) == TileType.Gap)
                    {
                        // These border writes are not kept in the cache, so RestoreTiles does not
                        // undo them.
                        _tileManager.SetTile(x, y, _objectWorldPosition.ShadowLevel, WallTileID);
                    }
                }
        }
        protected void InitPlatform()
        {
            int depth = _objectWorldPosition.ShadowLevel - _nearFloorHarmfulTile;
            for (int i = 0; i < (int)size; i++)
                for (int j = 0; j < (int)size; j++)
                {
                    Vector2 tilePos = _leftCorner + Vector2.right * 0.64f * i + Vector2.up * 0.64f * j;
                    int x = Mathf.FloorToInt(tilePos.x / 0.64f);
                    int y = Mathf.FloorToInt(tilePos.y / 0.64f);

                    _tileManager.SetTile(x, y, _objectWorldPosition.ShadowLevel, (int)floorType);
                    _tileManager.SetTile(x, y - depth, _nearFloorHarmfulTile, WallTileID);

                    // Moves the climbing-layer ID cached from the lower cell up to the platform
                    // cell, and the next line empties the lower cell.
                    _tileManager.SetTile(x, y, _tileManager.ClimbingLayer(), _tileCached[3][(int)size * j + i]);
                    _tileManager.SetTile(x, y - depth, _tileManager.ClimbingLayer(), VoidTileID);
                }
            // The grid is rebuilt once, after all cells are written.
            _tileManager.Build();
        }
        /// <summary>
        /// Writes all four cached IDs back to the cells InitPlatform changed, then rebuilds once.
        /// </summary>
        protected void RestoreTiles()
        {
            int depth = _objectWorldPosition.ShadowLevel - _nearFloorHarmfulTile;
            for (int i = 0; i < (int)size; i++)
                for (int j = 0; j < (int)size; j++)
                {
                    Vector2 tilePos = _leftCorner + Vector2.right * 0.64f * i + Vector2.up * 0.64f * j;
                    int x = Mathf.FloorToInt(tilePos.x / 0.64f);
                    int y = Mathf.FloorToInt(tilePos.y / 0.64f);

                    _tileManager.SetTile(x, y, _objectWorldPosition.ShadowLevel, _tileCached[0][(int)size * j + i]);
                    _tileManager.SetTile(x, y - depth, _nearFloorHarmfulTile, _tileCached[1][(int)size * j + i]);
                    _tileManager.SetTile(x, y, _tileManager.ClimbingLayer(), _tileCached[2][(int)size * j + i]);
                    _tileManager.SetTile(x, y - depth, _tileManager.ClimbingLayer(), _tileCached[3][(int)size * j + i]);

                }
            _tileManager.Build();
        }
        /// <summary>
        /// Walks from startLevel down to level 0, moving one tile down in y per level. It returns
        /// the first level whose tile type bits all fall inside type; for example, a Floor tile at
        /// level 1 with type Floor|Harmful returns 1. If no level matches, it returns 0.
        /// </summary>
        private int NearTileOfType(TileType type, Vector2 tilePos, int startLevel)
        {
            Tile originTile = _tileManager.GetTile(tilePos);
            for (int i = startLevel; i >= 0; i--)
            {
                int depth = startLevel - i;
                Tile t = _tileManager.GetTile(originTile.X, originTile.Y - depth);
                TileType bt = type & t.TileProperty[i].TileType;
                if (bt == t.TileProperty[i].TileType)
                {
                    return i;
                }
            }
            return 0;
        }
        protected abstract void OnRealmChangeHandler(Realms newRealm);
        protected abstract void OnActiveCharacterChangedHandler(CharacterManager newCharacter);
    }
}
