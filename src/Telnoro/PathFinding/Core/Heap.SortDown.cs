namespace Telnoro.PathFinding.Core
{
    public partial class Heap<T>
    {
        // Moves the item down towards the leaves while a child has a higher priority than it,
        // so that the first item is always the one of highest priority.
        void SortDown(T item)
        {
            while (true)
            {
                int childIndexLeft = item.heapIndex * 2 + 1;
                int childIndexRight = item.heapIndex * 2 + 2;

                if (childIndexLeft >= this._count)
                {
                    return;
                }

                int swapIndex = childIndexLeft;
                if (childIndexRight < this._count && this.items[childIndexLeft].CompareTo(this.items[childIndexRight]) < 0)
                {
                    swapIndex = childIndexRight;
                }

                if (item.CompareTo(this.items[swapIndex]) < 0)
                {
                    SwapItems(item, this.items[swapIndex]);
                }
                else
                {
                    return;
                }
            }
        }
    }
}
