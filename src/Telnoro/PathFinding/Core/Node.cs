/*
 * A grid cell for the pathfinder. It stores its grid coordinates, its world-space corner and
 * centre, and a per-layer walkability bitmask that is serialized with the grid. It also holds the
 * A* search state (costs, parent and heap index), which is not serialized. It acts as its own heap
 * item, and equality and hashing are based on the centre position.
 */
namespace Telnoro.PathFinding.Core
{
    using System;
    using UnityEngine;

    [Serializable]
    public class Node : IHeapItem<Node>
    {
        [SerializeField]
        private int _gridX;
        [SerializeField]
        private int _gridY;
        /// <summary>
        /// Bit n set means walkable on layer n.
        /// </summary>
        [SerializeField]
        private int _isWalkable;
        [SerializeField]
        private Vector2 _worldPosition;
        [SerializeField]
        private Vector2 _center;

        /// <summary>
        /// These search costs are rewritten for each search, and fCost is always derived from gCost
        /// plus hCost by the setters.
        /// </summary>
        private int _gCost;
        private int _hCost;
        private int _fCost;

        public Node(int _gridX, int _gridY, float _tileSize)
        {
            this.gridX = _gridX;
            this.gridY = _gridY;
            this.isWalkable = 0;
            // Example: cell (3, 2) with tileSize 0.16 has its corner at (0.48, 0.32) and its
            // centre at (0.56, 0.40).
            this.worldPosition = new Vector2(_gridX, _gridY) * _tileSize;
            this.center = this.worldPosition + Vector2.one * _tileSize * .5f;
        }

        #region getter && setters
        public int gridX
        {
            get { return _gridX; }
            private set { _gridX = value; }
        }

        public int gridY
        {
            get { return _gridY; }
            private set { _gridY = value; }
        }

        public int isWalkable
        {
            get { return _isWalkable; }
            private set { _isWalkable = value; }
        }

        public Vector2 worldPosition
        {
            get { return _worldPosition; }
            private set { _worldPosition = value; }
        }

        public Vector2 center
        {
            get { return _center; }
            private set { _center = value; }
        }

        public int gCost
        {
            get { return _gCost; }
            set { this._gCost = value; this._fCost = this._gCost + this._hCost; }
        }

        public int hCost
        {
            get { return _hCost; }
            set { this._hCost = value; this._fCost = _gCost + _hCost; }
        }

        public Node parent { get; set; }
        #endregion

        #region masks
        public bool GetIsWalkable(int layer)
        {
            // The layer must be from 0 to 31 for the shift to pick a bit within the int.
            return (this.isWalkable & (1 << layer)) > 0;
        }

        public void SetIsWalkable(int layer, bool value)
        {
            if (value)
            {
                this.isWalkable |= (1 << layer);
            }
            else
            {
                this.isWalkable &= ~(1 << layer);
            }
        }
        #endregion

        #region common methods
        public override string ToString()
        {
            return string.Format("gridX={0}, gridY={1}, isWalkable={2}, worldPosition={3}, center={4}, gCost={5}, hCost={6}, fCost={7}, parent={8}, heapIndex={9}", gridX, gridY, isWalkable, worldPosition, center, this._gCost, this._hCost, this._fCost, parent, heapIndex);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Node comp = obj as Node;
            if (comp == null)
                return false;

            // Two nodes are equal when their centres are equal, which makes Heap.Contains and the
            // hash code depend on position only.
            return comp.center == this.center;
        }
        public override int GetHashCode()
        {
            return 21 * this.center.GetHashCode();
        }
        #endregion
        #region Heap
        /// <summary>
        /// The comparison is inverted so that a lower fCost, with ties broken by a lower hCost,
        /// ranks higher and rises to the top of Heap.
        /// </summary>
        public int CompareTo(Node other)
        {
            int compare = this._fCost.CompareTo(other._fCost);
            if (compare == 0)
            {
                compare = this._hCost.CompareTo(other._hCost);
            }
            return -compare;
        }

        public int heapIndex
        { get; set; }
        #endregion
    }
}
