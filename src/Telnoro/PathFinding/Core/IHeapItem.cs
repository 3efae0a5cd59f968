namespace Telnoro.PathFinding.Core
{
    using System;

    // An item a Heap<T> can hold: it keeps its own place in the heap, and CompareTo gives a positive result
    // when this item has the higher priority (comes out of the heap first).
    public interface IHeapItem<T> : IComparable<T>
    {
        int heapIndex { get; set; }
    }
}
