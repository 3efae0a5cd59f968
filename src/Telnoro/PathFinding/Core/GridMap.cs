/*
 * Builds and maintains a walkability grid for 2D pathfinding. The grid is derived from a tk2d tile
 * map and from physics colliders, and it keeps one walkable bit per layer in each Node. CreateGrid
 * makes every node, marks "Floor" tiles walkable, clears cells that overlap blocking colliders,
 * and then widens the blocked areas by one node. UpdateGridRequest later recomputes only a
 * rectangle of nodes for a single layer inside a coroutine and reports completion to the sibling
 * UpdateGridRequestManager. The getters turn world positions into clamped grid indices, and gizmos
 * draw the result in the editor.
 */
namespace Telnoro.PathFinding.Core
{
    using CrossingSouls;
    using UnityEngine;
    using System;
    using System.Collections;
    using TileDev = CrossingSouls.TileDev;

    [RequireComponent(typeof(UpdateGridRequestManager))]
    [ExecuteInEditMode]
    public class GridMap : MonoBehaviour
    {
        /// <summary>
        /// CreateGrid overwrites tileSize and gridSize from the tile map, so values typed into the
        /// inspector only matter until the grid is built.
        /// </summary>
        [Header("Config")]
        public float tileSize;
        public Vector2 gridSize;

        /// <summary>
        /// Each tk2d tile is split into multiplier by multiplier nodes, and tileSize shrinks to
        /// match.
        /// </summary>
        [Range(1, 4)]
        public int multiplier = 1;
        [Range(1, 1)]
        public int erosionDepth = 1;

        /// <summary>
        /// Physics layers whose colliders can clear a node's walkable bit.
        /// </summary>
        public LayerMask unWalkable;

        [Header("Tk2D TileMap")]
        public tk2dTileMap map;

        [Header("Debug")]
        public bool showGrids;
        public bool showCubes;

        /// <summary>
        /// Bit index of the Node walkability mask that the gizmos display, within the 0 to 31 range
        /// an int mask holds.
        /// </summary>
        [Range(0, 31)]
        public int showGridInLayer;

        /// <summary>
        /// The grid is serialized but hidden, so a grid built in edit mode is saved with the scene
        /// without being shown in the inspector.
        /// </summary>
        [HideInInspector][SerializeField]
        private Node[] _grid;

        /// <summary>
        /// Fetched in Start and required by UpdateGrid to report completion.
        /// </summary>
        private UpdateGridRequestManager _updateGridRequest;

        /// <summary>
        /// Corner nodes of the rectangle last refreshed by UpdateGrid.
        /// </summary>
        private Node min, max;
        private Vector2 updateGridSize;

        /// <summary>
        /// Result buffer for the overlap query, so at most 32 colliders per node are examined.
        /// </summary>
        private Collider2D[] _colliders = new Collider2D[32];
        /// <summary>
        /// Shared eight-slot buffer used by Erosion; FindClosedNode allocates its own array
        /// instead.
        /// </summary>
        private Node[] neigborhoods = new Node[8];
        /// <summary>
        /// Last bounds processed by UpdateGrid, after rounding and expansion, used to skip repeated
        /// requests.
        /// </summary>
        private Bounds b;

        public Node[] grid
        {
            get { return _grid; }
            set { _grid = value; }
        }

        void Start()
        {
            _updateGridRequest = GetComponent(typeof(UpdateGridRequestManager)) as UpdateGridRequestManager;
        }

        #region GridCreation
        /// <summary>
        /// Example: a 40 by 30 map with 0.32 tiles and multiplier 2 gives an 80 by 60 grid of 4800
        /// nodes with tileSize 0.16.
        /// </summary>
        public void CreateGrid()
        {
            gridSize = new Vector2(map.width, map.height) * multiplier;
            tileSize = map.data.tileSize.x / multiplier;

            // Nodes are stored row-major, so node (i, j) sits at gridSize.x * j + i.
            grid = new Node[(int)gridSize.x * (int)gridSize.y];
            int[] originalValue = new int[grid.Length];
            for (int i = 0; i < gridSize.x; i++)
            {
                for (int j = 0; j < gridSize.y; j++)
                {
                    grid[(int)gridSize.x * j + i] = new Node(i, j, tileSize);
                    // The tile check runs first because it can set bits as well as clear them,
                    // while the collider check only clears them.
                    CheckTk2DTile(grid[(int)gridSize.x * j + i], map.data.NumLayers);
                    CheckWithRayCast2D(grid[(int)gridSize.x * j + i], map.data.NumLayers);
                    // Walkability is captured before erosion so that cells blocked by erosion do
                    // not spread the blocking further.
                    originalValue[(int)gridSize.x * j + i] = grid[(int)gridSize.x * j + i].isWalkable;
                }
            }

            // Erosion runs only after every node exists, because it writes into neighbours.
            for (int i = 0; i < grid.Length; i++)
            {
                Erosion(grid[i], originalValue[i], map.data.NumLayers);
            }
        }
        /// <summary>
        /// When no grid exists, no coroutine starts and the callback is never invoked.
        /// </summary>
        public void UpdateGridRequest(Bounds bounds, int layer, Action<bool> callback = null)
        {
            if (this.grid != null)
                StartCoroutine(UpdateGrid(bounds, layer, callback));
        }
        /// <summary>
        /// When the bounds equal the last processed bounds, no nodes are recomputed, but completion
        /// is still reported after one frame.
        /// </summary>
        private IEnumerator UpdateGrid(Bounds bounds, int layer, Action<bool> callback)
        {
            if (this.grid != null && this.b != bounds)
            {
                this.b = bounds;
                // The size is rounded to whole tiles with a minimum of one. Example: with tileSize
                // 0.16, a width of 0.5 gives round(3.125) = 3, so the width becomes 0.48.
                this.b.size = new Vector3(
                    Mathf.Clamp(Mathf.Round(b.size.x / tileSize), 1, float.PositiveInfinity) * tileSize,
                    Mathf.Clamp(Mathf.Round(b.size.y / tileSize), 1, float.PositiveInfinity) * tileSize);

                // Expand adds the amount to the total size, half on each side. In the example with
                // multiplier 2, 0.48 grows by 0.32 to 0.80.
                this.b.Expand(tileSize * multiplier);
                TileDev.TileManager.DrawTile(new Bounds(b.center, Vector3.one * .02f), Color.black, 30);
                TileDev.TileManager.DrawTile(this.b, Color.blue, 30);

                // Insetting the corner by 0.04 keeps a corner that lies exactly on a cell border
                // inside the rectangle. GetNode clamps, so bounds outside the map resolve to edge
                // nodes.
                this.min = GetNode(this.b.min + Vector3.one * .04f);
                TileDev.TileManager.DrawTile(new Bounds(b.min, Vector3.one * .02f), Color.black, 30);
                TileDev.TileManager.DrawTile(new Bounds(min.center, Vector3.one * .32f), Color.cyan, 30);


                this.max = GetNode(this.b.max - Vector3.one * .04f);
                TileDev.TileManager.DrawTile(new Bounds(b.max, Vector3.one * .02f), Color.black, 30);
                TileDev.TileManager.DrawTile(new Bounds(max.center, Vector3.one * .32f), Color.cyan, 30);

                // The span is inclusive of both corners. For example, min x 3 and max x 7 give 5
                // columns.
                updateGridSize = new Vector2((max.gridX - min.gridX + 1), (max.gridY - min.gridY + 1));

                for (int i = 0; i < updateGridSize.x; i++)
                {
                    for (int j = 0; j < updateGridSize.y; j++)
                    {
                        Node tempNode = GetNode(min.gridX + i, min.gridY + j);
                        TileDev.TileManager.DrawTile(new Bounds(tempNode.center, Vector2.one * .16f), Color.grey, 30);

                        // Only the requested layer is recomputed, and erosion is not reapplied
                        // here.
                        CheckTk2DTileInLayer(tempNode, layer);
                        CheckWithRayCast2DInLayer(tempNode, layer);
                    }
                }
            }
            // Completion is delayed by one frame before it is reported with the caller's callback.
            yield return null;
            _updateGridRequest.FinishedProcessingPath(callback);
        }


        private void CheckTk2DTile(Node n, int numLayers)
        {
            for (int i = 0; i < numLayers; i++)
            {
                CheckTk2DTileInLayer(n, i);
            }
        }
        /// <summary>
        /// Dividing by multiplier maps each sub-node back to its source tile. With multiplier 2,
        /// node (5, 3) reads tile (2, 1). A negative id is an empty cell, which leaves the node
        /// unwalkable.
        /// </summary>
        private void CheckTk2DTileInLayer(Node n, int layer)
        {
            int idTile = map.GetTile(n.gridX / multiplier, n.gridY / multiplier, layer);
            n.SetIsWalkable(layer, (idTile >= 0 && map.GetTileInfoForTileId(idTile).stringVal == "Floor") ? true : false);
        }

        private void CheckWithRayCast2D(Node n, int numLayers)
        {
            for (int i = 0; i < numLayers; i++)
            {
                CheckWithRayCast2DInLayer(n, i);
            }
        }
        /// <summary>
        /// The query rectangle is inset 0.04 from each node edge, so colliders that only touch a
        /// border do not block the node.
        /// </summary>
        private void CheckWithRayCast2DInLayer(Node n, int layer)
        {
            int length = Physics2D.OverlapAreaNonAlloc(n.worldPosition + Vector2.one * .04f,
                                                        n.worldPosition + Vector2.one * (tileSize - .04f),
                                                        this._colliders,
                                                        unWalkable.value);
            if (length == 0)
                return;
            for (int i = 0; i < length; i++)
            {
                // Trigger colliders never block a node.
                if (this._colliders[i] != null && this._colliders[i].isTrigger == false)
                {
                    try
                    {
                        // A collider blocks the node only when its parent ObjectWorldPosition is
                        // on the same level as the layer being checked. Without that component,
                        // the cast yields null, and the resulting exception is caught and logged.
                        if ((this._colliders[i].transform.GetComponentInParent(typeof(ObjectWorldPosition)) as ObjectWorldPosition).CurrentLevel == layer)
                            n.SetIsWalkable(layer, false);

                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Grid.CheckWithRayCast2D: Found collider2D (" + _colliders[i].transform.name + ") but without ObjectWorldPosition Component in his parent\n" + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// For each layer where the node was originally unwalkable, all eight neighbours are made
        /// unwalkable in that layer, which grows blocked regions by one node.
        /// </summary>
        private void Erosion(Node current, int originalValue, int numLayers)
        {
            int length = GetNeigborhoods(current, ref neigborhoods);
            if (length == 0)
                return;

            for (int i = 0; i < numLayers; i++)
            {
                // The layer's bit is tested in the snapshot, not in the live mask.
                if ((originalValue & (1 << i)) == 0)
                {
                    for (int j = 0; j < length; j++)
                    {
                        if (neigborhoods[j] == null)
                            continue;
                        neigborhoods[j].SetIsWalkable(i, false);
                    }
                }
            }
        }
        #endregion
        #region getters

        /// <summary>
        /// Fills the eight slots column by column, from x-1 to x+1 and within each from y-1 to y+1,
        /// skipping the centre. It returns the array length rather than the number of real
        /// neighbours, so callers must skip null slots.
        /// </summary>
        public int GetNeigborhoods(Node n, ref Node[] nodes)
        {
            int idx = 0;
            int x = n.gridX;
            int y = n.gridY;
            int gridSizeX = (int)this.gridSize.x;
            int gridSizeY = (int)this.gridSize.y;

            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (i == 0 && j == 0)
                        continue;
                    // Neighbours outside the grid are stored as null.
                    nodes[idx] = (x + i < 0 || x + i >= gridSizeX || y + j < 0 || y + j >= gridSizeY) ?
                        null : _grid[gridSizeX * (y + j) + (x + i)];
                    idx++;
                }
            }
            return nodes.Length;
        }

        /// <summary>
        /// No clamping is done here, so indices must already be inside the grid.
        /// </summary>
        private Node GetNodeNotSecure(int x, int y)
        {
            return _grid[(int)gridSize.x * y + x];
        }

        /// <summary>
        /// Coordinates are clamped to the grid, so any input returns an edge node instead of
        /// failing.
        /// </summary>
        public Node GetNode(int x, int y)
        {
            int clampedX = (int)Mathf.Clamp((float)x, 0, gridSize.x - 1);
            int clampedY = (int)Mathf.Clamp((float)y, 0, gridSize.y - 1);

            return grid[(int)gridSize.x * clampedY + clampedX];
        }

        /// <summary>
        /// Example: with tileSize 0.16, position (0.5, 0.1) floors to cell (3, 0).
        /// </summary>
        public Node GetNode(Vector2 atPosition)
        {
            int x = Mathf.FloorToInt(atPosition.x / tileSize);
            int y = Mathf.FloorToInt(atPosition.y / tileSize);
            return GetNode(x, y);
        }

        /// <summary>
        /// Returns the node under the position if it is walkable in the layer. Otherwise it returns
        /// the first walkable neighbour in GetNeigborhoods order, and if there is none it falls
        /// back to the original blocked node.
        /// </summary>
        public Node FindClosedNode(Vector2 from, int layer)
        {
            Node currentNode = GetNode(from);
            if (currentNode.GetIsWalkable(layer))
                return currentNode;

            Node[] nodes = new Node[8];
            int length = GetNeigborhoods(currentNode, ref nodes);
            for (int i = 0; i < length; i++)
            {
                if (nodes[i] == null)
                    continue;
                if (nodes[i].GetIsWalkable(layer))
                    return nodes[i];
            }
            return currentNode;
        }

        /// <summary>
        /// Stores the clamped node in n and reports whether it is walkable in the layer.
        /// </summary>
        private bool checkNode(ref Node n, int x, int y, int layer)
        {
            n = GetNode(x, y);
            return n.GetIsWalkable(layer);
        }
        #endregion

        /// <summary>
        /// Draws only the layer selected by showGridInLayer, and only once the grid has nodes.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (this.showCubes || this.showGrids)
                if (grid != null && grid.Length > 0)
                    for (int i = 0; i < gridSize.x; i++)
                    {
                        for (int j = 0; j < gridSize.y; j++)
                        {
                            if (showCubes)
                            {
                                ShowCubes(i, j, showGridInLayer);
                            }
                            if (showGrids)
                            {
                                ShowGrids(i, j, showGridInLayer);
                            }
                        }
                    }
        }

        /// <summary>
        /// Walkable cells are drawn translucent green and blocked cells translucent red, each
        /// slightly smaller than a tile so the cells stay distinct.
        /// </summary>
        private void ShowCubes(int i, int j, int layer)
        {
            if (GetNode(i, j) == null)
                return;
            Gizmos.color =
                GetNode(i, j) != null ?
                (GetNode(i, j).GetIsWalkable(layer) ? new Color(0, 0.8f, 0f, .5f) : new Color(0.8f, 0, 0f, .5f))
                        : new Color(.8f, .8f, .8f, .5f);
            Gizmos.DrawCube(GetNode(i, j).center,
            Vector3.one * (tileSize - 0.01f));
        }

        /// <summary>
        /// Draws a line from each walkable node to each walkable in-bounds neighbour, including
        /// diagonals.
        /// </summary>
        private void ShowGrids(int i, int j, int layer)
        {
            if (!GetNode(i, j).GetIsWalkable(layer))
                return;

            Vector2 current = GetNode(i, j).center;
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    if (x + i >= 0 && x + i < gridSize.x && y + j >= 0 && y + j < gridSize.y)
                    {
                        if (x == 0 && y == 0 || !GetNode(i + x, j + y).GetIsWalkable(layer))
                        {
                            continue;
                        }

                        Vector2 neigborhood = GetNode(i + x, j + y).center;
                        Debug.DrawLine(current, neigborhood, Color.green);
                    }
                }
            }
        }
    }
}
