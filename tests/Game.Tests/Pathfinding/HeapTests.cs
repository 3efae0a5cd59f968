/*
 * Fills Heap<Node> with nodes of set g and h costs, then drains it to check that nodes come out
 * ordered by g + h, with ties going to the lower h.
 */
using System.Collections.Generic;
using Telnoro.PathFinding.Core;
using Xunit;

public class HeapTests
{
    [Fact]
    public void NodesComeBackLowestCostFirstThenLowestHeuristic()
    {
        // As (g+h, h) pairs these become (10,1) (7,4) (7,0) (5,2) (17,5) (2,1) (6,3) (13,8); (7,0)
        // must come out before (7,4).
        var costs = new[] { (9, 1), (3, 4), (7, 0), (3, 2), (12, 5), (1, 1), (3, 3), (5, 8) };
        var heap = new Heap<Node>(costs.Length);
        for (int i = 0; i < costs.Length; i++)
        {
            var node = new Node(i, 0, 1f);
            node.gCost = costs[i].Item1;
            node.hCost = costs[i].Item2;
            heap.Add(node);
        }

        var order = new List<(int, int)>();
        while (heap.Count > 0)
        {
            Node node = heap.RemoveFirst();
            order.Add((node.gCost + node.hCost, node.hCost));
        }

        var expected = new List<(int, int)>(order);
        // A ValueTuple list sorts by its first item, then its second, which gives the expected
        // cost-then-heuristic order.
        expected.Sort();
        Assert.Equal(expected, order);
        // The count check shows no node was lost or repeated while draining.
        Assert.Equal(costs.Length, order.Count);
    }
}
