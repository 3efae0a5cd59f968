/*
 * Array-backed binary heap in which each item stores its own heapIndex. Add and SortItemUp can
 * therefore move an item upward, and Contains can check its slot without searching. The children
 * of slot i sit at 2i+1 and 2i+2, and its parent is at (i-1)/2. The item that ranks highest by
 * CompareTo is kept at slot 0.
 */
namespace Telnoro.PathFinding.Core
{
    using System;

    public partial class Heap<T> where T : IHeapItem<T>
    {
        T[] items;
        int _count;
        T firstItem;

        public Heap()
        {
            this.items = new T[0];
            this._count = 0;
        }

        public Heap(int _maxHeapSize)
        {
            this.items = new T[_maxHeapSize];
            this._count = 0;
        }

        public int Count
        {
            get { return _count; }
        }

        public void Clear()
        {
            Array.Clear(this.items, 0, this.items.Length);
            this._count = 0;
        }

        /// <summary>
        /// The array is never grown, so the heap must be constructed with room for every item
        /// added.
        /// </summary>
        public void Add(T item)
        {
            item.heapIndex = _count;
            this.items[_count] = item;
            SortUp(item);
            _count++;
        }

        /// <summary>
        /// The last item is moved into the root slot and then passed to SortDown to restore heap
        /// order.
        /// </summary>
        public T RemoveFirst()
        {
            this.firstItem = this.items[0];
            this._count--;
            this.items[0] = this.items[this._count];
            this.items[0].heapIndex = 0;
            SortDown(this.items[0]);
            return this.firstItem;
        }

        public void SortItemUp(T item)
        {
            SortUp(item);
        }

        public bool Contains(T item)
        {
            // The item is matched at its recorded slot, so an item that was never added, or has
            // been removed, can compare against a stale slot.
            return Equals(this.items[item.heapIndex], item);
        }

        void SortUp(T item)
        {
            // At the root, (0 - 1) / 2 truncates to 0, so the item is compared with itself.
            // CompareTo returns 0, which ends the loop.
            int parentIndex = (item.heapIndex - 1) / 2;
            while (true)
            {
                T parentItem = this.items[parentIndex];

                // A positive CompareTo means the item outranks its parent and must rise.
                if (item.CompareTo(parentItem) > 0)
                {
                    SwapItems(item, parentItem);
                }
                else
                {
                    break;
                }
                parentIndex = (item.heapIndex - 1) / 2;
            }
        }

        void SwapItems(T itemA, T itemB)
        {
            this.items[itemA.heapIndex] = itemB;
            this.items[itemB.heapIndex] = itemA;
            int itemAIndex = itemA.heapIndex;
            itemA.heapIndex = itemB.heapIndex;
            itemB.heapIndex = itemAIndex;
        }
    }
}
