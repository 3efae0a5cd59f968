/*
 * Keeps a lazily filled, row-major grid of Tile objects over a tk2d tile map and converts world
 * positions to cells at 0.64 units per tile. Awake sizes the grid from the map, so no lookup works
 * before it runs; Start then marks the layers to skip meshes and force-builds the map. SetTile
 * edits a cell and marks the manager dirty, and Build applies the pending rebuild once. The static
 * helpers find the scene's TileManager themselves and reuse shared static buffers, so each call
 * overwrites the previous call's results.
 */
using UnityEngine;

namespace CrossingSouls.TileDev
{
    public class TileManager : MonoBehaviour
    {
        /// <summary>
        /// Source tile map. Awake reads its size and Start builds it without a null check, so it
        /// must be assigned before Start. Replacing it through Map after Awake leaves the grid
        /// sized for the old map.
        /// </summary>
        [SerializeField] tk2dTileMap map;
        [Header("Debug")]
        public bool showTiles;
        /// <summary>
        /// Row-major cell cache with index width * y + x; entries stay null until GetTile first
        /// asks for them.
        /// </summary>
        Tile[] tiles;
        /// <summary>
        /// Map width and height in tiles, stored as floats and cast back to int for indexing.
        /// </summary>
        Vector2 tilemapSize;
        /// <summary>
        /// Set by SetTile and cleared by Build, so several edits share one rebuild.
        /// </summary>
        bool _isDirty;

        //COMUNICACION
        public Vector2 mapSize { get { return tilemapSize; } }
        public bool isDirty { get { return _isDirty; } }

        //ESCRITURA
        public tk2dTileMap Map { get { return map; } set { map = value; } }

        void Awake()
        {
            if (map != null)
            {
                tilemapSize = new Vector2(map.width, map.height);
                tiles = new Tile[(int)tilemapSize.x * (int)tilemapSize.y];
            }
        }

        void Start()
        {
            // Runs after Awake: each layer is flagged to skip mesh generation and the render data
            // object is deactivated before a forced build, so the tile data is built for queries
            // while the map's own meshes stay hidden.
            for (int i = 0; i < map.data.Layers.Length; i++)
            {
                map.data.Layers[i].skipMeshGeneration = true;
            }
            map.renderData.SetActive(false);
            map.Build(tk2dTileMap.BuildFlags.ForceBuild);
        }

        public Tile GetTile(int x, int y)
        {
            Tile t;
            // Out-of-range coordinates are clamped to the edge rather than rejected: on a 10x8
            // map, GetTile(12, -3) returns cell (9, 0) at index 9, so a probe past the edge gets
            // the border tile again.
            var _x = (int)Mathf.Clamp(x, 0, tilemapSize.x - 1);
            var _y = (int)Mathf.Clamp(y, 0, tilemapSize.y - 1);
            t = tiles[((int)tilemapSize.x * _y) + _x];
            // Tiles are created on first request and cached, so the same cell always yields the
            // same instance; CheckRayLineTile relies on this identity to detect the map edge.
            if (t == null)
            {
                t = tiles[((int)tilemapSize.x * _y) + _x] = new Tile(_x, _y, map);
            }
            return t;
        }

        public Tile GetTile(Vector2 atPosition)
        {
            // Each tile spans 0.64 world units, which is Utils.TilesToUnits(1): a position of
            // (1.3, 0.7) gives floor(2.03) and floor(1.09), cell (2, 1). Negative positions floor
            // below zero and GetTile clamps them to row or column 0.
            var x = Mathf.FloorToInt(atPosition.x / 0.64f);
            var y = Mathf.FloorToInt(atPosition.y / 0.64f);

            return GetTile(x, y);
        }

        public void SetTile(int x, int y, int layer, int id)
        {
            // The ref local writes the new TileProperty straight into the cached tile's per-layer
            // slot, so later GetTile calls see the change without reassigning anything.
            ref TileProperty sourceTileProperty =
                ref GetTile(x, y).TileProperty[layer];
            sourceTileProperty = new TileProperty(id, map.GetTileInfoForTileId(id), map.GetTileFlags(x, y, layer));

            var _layer = Mathf.Clamp(layer, 0, map.Layers.Length - 1);
            map.SetTile(x, y, _layer, id);
            tk2dTileMap.TilemapPrefabInstance tilemapPrefabInstance;
            // Walks backward so RemoveAt does not shift entries still to be visited; every prefab
            // instance spawned for this cell and layer is destroyed along with its list entry.
            for (int i = map.TilePrefabsList.Count - 1; i >= 0; i--)
            {
                tilemapPrefabInstance = map.TilePrefabsList[i];
                if (tilemapPrefabInstance.x == x && tilemapPrefabInstance.y == y && tilemapPrefabInstance.layer == layer)
                {
                    Destroy(map.TilePrefabsList[i].instance);
                    map.TilePrefabsList.RemoveAt(i);
                }
            }
            // The tk2d map is not rebuilt here; call Build after a batch of edits to apply them.
            _isDirty = true;
        }

        public void SetTile(Vector2 atPosition, int layer, int id)
        {
            var x = Mathf.FloorToInt(atPosition.x / 0.64f);
            var y = Mathf.FloorToInt(atPosition.y / 0.64f);
            SetTile(x, y, layer, id);
        }

        public void Build()
        {
            // Does nothing when no SetTile happened since the last build.
            if (isDirty)
            {
                map.Build();
                this._isDirty = false;
            }
        }

        public int ClimbingLayer()
        {
            // Index of the topmost layer, treated as the climbing layer; a map with 4 layers
            // returns 3.
            return this.map.Layers.Length - 1;
        }

        /// <summary>
        /// Collects the up-to-eight cells around t, column by column from (-1, -1) to (1, 1),
        /// skipping t and any off-map cell. Found tiles are packed from index 0 and the remaining
        /// slots stay null, so a corner tile yields three tiles and five nulls; callers pass an
        /// 8-slot buffer and must skip nulls.
        /// </summary>
        public void GetNeighborhoodNonAlloc(Tile t, Tile[] tileArray)
        {
            System.Array.Resize(ref tileArray, 8);
            System.Array.Clear(tileArray, 0, tileArray.Length);
            var count = 0;
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (i == 0 && j == 0)
                        continue;

                    if (t.X + i >= 0 && t.X + i < this.mapSize.x
                        && t.Y + j >= 0 && t.Y + j < this.mapSize.y)
                    {
                        tileArray[count] = this.GetTile(t.X + i, t.Y + j);
                        count++;
                    }
                }
            }
        }

        public static Tile[] GetExternalNeighborhoods(Tile t, TileManager tm)
        {
            // A 5x5 block minus its inner 3x3 leaves the 16 cells at ring distance 2; off-map
            // cells are omitted and the trailing slots stay null.
            Tile[] neighborhood = new Tile[16];
            int count = 0;
            for (int ii = -2; ii <= 2; ii++)
            {
                for (int jj = -2; jj <= 2; jj++)
                {
                    if (ii >= -1 && ii <= 1 && jj >= -1 && jj <= 1)
                        continue;

                    if (t.X + ii >= 0 && t.X + ii < tm.mapSize.x
                        && t.Y + jj >= 0 && t.Y + jj < tm.mapSize.y)
                    {
                        neighborhood[count] = tm.GetTile(t.X + ii, t.Y + jj);
                        count++;
                    }
                }
            }
            return neighborhood;
        }

        public static void DrawTile(Tile tile, Color color, float seconds = default(float))
        {
            if (tile == null)
                return;

            DrawTile(tile.Bounds, color, seconds);
        }

        public static void DrawTile(Bounds bounds, Color color, float seconds = default(float))
        {
            // Corners run top-right, bottom-right, bottom-left, top-left, so the four lines trace
            // the outline; with seconds left at 0 the lines last a single frame.
            var p1 = bounds.max.ToVector2();
            var p2 = new Vector2(p1.x, p1.y - bounds.size.y);
            var p3 = bounds.min.ToVector2();
            var p4 = new Vector2(p3.x, p3.y + bounds.size.y);

            Debug.DrawLine(p1, p2, color, seconds);
            Debug.DrawLine(p2, p3, color, seconds);
            Debug.DrawLine(p3, p4, color, seconds);
            Debug.DrawLine(p4, p1, color, seconds);
        }

        /// <summary>
        /// Shared overlap buffer: at most 32 colliders are seen per query, and each call overwrites
        /// the previous results.
        /// </summary>
        static Collider2D[] _colliders = new Collider2D[32];
        /// <summary>
        /// Returns true only when a non-trigger collider overlapping the tile's bounds, filtered by
        /// layerMask, has an ObjectWorldPosition on itself or a parent whose CurrentLevel equals
        /// layer. Triggers are ignored; colliders lacking that component are logged and skipped.
        /// </summary>
        public static bool IsColliderOverTileNonAlloc(Tile t, int layer, int layerMask)
        {
            int size = Physics2D.OverlapAreaNonAlloc(
                t.Bounds.min, t.Bounds.max, _colliders, layerMask);

            if (size == 0)
                return false;

            for (int i = 0; i < size; i++)
            {
                if (_colliders[i] != null && !_colliders[i].isTrigger)
                {
                    var objectWorldPosition = _colliders[i].transform.GetComponentInParent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
                    if (objectWorldPosition != null)
                    {
                        if (objectWorldPosition.CurrentLevel == layer)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        Debug.LogError("TileManager.IsColliderOverTileNonAlloc: Found collider2D (" + _colliders[i].transform.name + ") but without ObjectWorldPosition Component in his parent");
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Eight-slot buffer reused by SelectValidTileArroundOf.
        /// </summary>
        static Tile[] _neighborhood = new Tile[8];

        /// <summary>
        /// Steps from the tile under start by (int)dir.x and (int)dir.y cells until it reaches a
        /// tile whose type on layer equals ignore, and returns that tile. Because GetTile clamps, a
        /// step past the map edge returns the same instance and the walk stops there; a dir that
        /// truncates to zero, such as (0.5, 0), stops at the first step.
        /// </summary>
        public static Tile CheckRayLineTile(Vector2 start, Vector2 dir, TileType ignore, int layer)
        {
            TileManager _tm = FindObjectOfType(typeof(TileManager)) as TileManager;
            Tile next = _tm.GetTile(start);
            while (next.GetTileType(layer) != ignore)
            {
                if (next.GetTileType(layer) != ignore)
                {
                    Tile after = _tm.GetTile(next.X + (int)dir.x, next.Y + (int)dir.y);
                    if (after == next)
                        return next;
                    next = after;
                }
                else
                {
                    return next;
                }
            }
            return next;
        }

        #region Auxiliars

        /// <summary>
        /// Returns a random neighbour that is Floor on level and has no blocking collider there, or
        /// the original tile when none qualifies.
        /// </summary>
        public static Tile SelectValidTileArroundOf(Tile tile, int level, int layerMask)
        {
            TileManager tm = GameObject.FindObjectOfType<TileManager>();
            System.Array.Clear(_neighborhood, 0, _neighborhood.Length);
            tm.GetNeighborhoodNonAlloc(tile, _neighborhood);
            // Shuffling moves the null slots too, hence the null test in the loop.
            _neighborhood.Shuffle();
            foreach (Tile item in _neighborhood)
            {
                if (item != null && item.GetTileType(level) == TileType.Floor && !IsColliderOverTileNonAlloc(item, level, layerMask))
                {
                    return item;
                }
            }
            return tile;
        }

        public static Tile SelectValidTileArroundOf(Vector2 atPosition, int level, int layerMask)
        {
            TileManager tm = GameObject.FindObjectOfType<TileManager>();
            Tile tile = tm.GetTile(atPosition);
            return SelectValidTileArroundOf(tile, level, layerMask);
        }
        #endregion

        void OnDrawGizmosSelected()
        {
            if (showTiles)
            {
                if (tiles == null)
                {
                    return;
                }

                // Only tiles already created through GetTile are drawn, so the overlay shows which
                // cells have been queried.
                for (int i = 0; i < tiles.Length; i++)
                {
                    if (tiles[i] != null)
                    {
                        DrawTile(tiles[i], Color.cyan);
                    }
                }
            }
        }
    }
}
