using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telnoro.PathFinding.Core {
    /// <summary>
    /// Finds paths over the grid map using an A* search.
    /// </summary>
    [RequireComponent(typeof(PathRequestManager))]
    [RequireComponent(typeof(GridMap))]
    [RequireComponent(typeof(UpdateGridRequestManager))]
    public class Pathfinder2D : MonoBehaviour {
        public bool debug;

        private GridMap gridMap;
        private PathRequestManager pathRequestManager;

        private Heap<Node> openSet;
        private HashSet<Node> closedSet;
        private Node[] neighbours = new Node[8];

        private void Awake() {
            gridMap = GetComponent(typeof(GridMap)) as GridMap;
            pathRequestManager = GetComponent(typeof(PathRequestManager)) as PathRequestManager;

            openSet = new Heap<Node>(gridMap.grid.Length);
            closedSet = new HashSet<Node>();
        }

        /// <summary>
        /// Creates the pathfinding request.
        /// </summary>
        /// <param name="pathRequest"></param>
        public void FindPathRequest(PathRequest pathRequest) {
            StartCoroutine(FindPath(pathRequest));
        }

        /// <summary>
        /// Calculates the path.
        /// </summary>
        /// <returns>The path.</returns>
        /// <param name="pathRequest">Path request.</param>
        private IEnumerator FindPath(PathRequest pathRequest) {
            bool success = false;
            Vector2[] waypoints = new Vector2[] { };

            Array.Clear(neighbours, 0, neighbours.Length);

            Node startNode = gridMap.FindClosedNode(pathRequest.startPos, pathRequest.layer);
            Node endNode = gridMap.FindClosedNode(pathRequest.endPos, pathRequest.layer);

            if (startNode.Equals(endNode)) {
                if (debug) {
                    Debug.LogWarning("Pathfinder2D: Start Node and End Node are the sames, ignored request of new pathfinder.");
                }
                pathRequestManager.FinishedProcessingPath(waypoints, success);
                yield break;
            }

            if (!startNode.GetIsWalkable(pathRequest.layer)) {
                if (debug) {
                    Debug.LogWarning("Pathfinder2D: Start Node startnode is not walkeable, ignored request of new pathfinder.");
                }
                pathRequestManager.FinishedProcessingPath(waypoints, success);
                yield break;
            }

            if (!endNode.GetIsWalkable(pathRequest.layer)) {
                if (debug) {
                    Debug.LogWarning("Pathfinder2D: End Node is not walkeable, ignored request of new pathfinder.");
                }
                pathRequestManager.FinishedProcessingPath(waypoints, success);
                yield break;
            }

            try {
                openSet.Clear();
                closedSet.Clear();

                openSet.Add(startNode);

                while (openSet.Count > 0) {
                    Node currentNode = openSet.RemoveFirst();

                    closedSet.Add(currentNode);

                    if (currentNode == endNode) {
                        success = true;
                        break;
                    }

                    int newMovementCostToNeigbour;
                    int numberNeighbours = gridMap.GetNeigborhoods(currentNode, ref neighbours);

                    for (int i = 0; i < numberNeighbours; i++) {
                        Node node = neighbours[i];

                        if (node == null) {
                            continue;
                        }

                        if (!node.GetIsWalkable(pathRequest.layer) || closedSet.Contains(node)) {
                            continue;
                        }

                        newMovementCostToNeigbour = currentNode.gCost + GetManhattanDistance(currentNode, node);

                        if (newMovementCostToNeigbour < node.gCost || !openSet.Contains(node)) {
                            node.gCost = newMovementCostToNeigbour;
                            node.hCost = GetManhattanDistance(node, endNode);
                            node.parent = currentNode;

                            if (!openSet.Contains(node)) {
                                openSet.Add(node);
                            } else {
                                openSet.SortItemUp(node);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                Debug.LogError("Pathfinder2D: Fatal error :( something gone really bad" + ex.StackTrace);
            }

            yield return null;

            if (success) {
                waypoints = RetracePath(startNode, endNode, pathRequest.startPos, pathRequest.endPos);
            }

            pathRequestManager.FinishedProcessingPath(waypoints, success);
        }

        /// <summary>
        /// This method retrace the path from the target node to the start node
        /// adding the nodes to a list of Vector2 to move the caller
        /// </summary>
        /// <param name="start"> Start node used in FindPath</param>
        /// <param name="end"> End node used in FindPath</param>
        /// <returns> A list with the path</returns>
        Vector2[] RetracePath(Node start, Node end, Vector2 startPos, Vector2 endPos) {
            List<Node> path = new List<Node>();
            Node currentNode = end;

            while (currentNode != start) {
                path.Add(currentNode);
                currentNode = currentNode.parent;
            }

            Vector2[] waypoints = SimplyfyPath(path, startPos, endPos);

            Array.Reverse(waypoints);
            return waypoints;
        }

        /// <summary>
        /// Converts the list of nodes into the list of their center positions
        /// </summary>
        /// <param name="path">List of nodes from the pathfinding</param>
        /// <param name="startPos">Realworld start position </param>
        /// <param name="endPos">Realworld end position</param>
        /// <returns>The array with the final castings required</returns>
        Vector2[] SimplyfyPath(List<Node> path, Vector2 startPos, Vector2 endPos) {
            List<Vector2> waypoints = new List<Vector2>();
            foreach (Node crt in path) {
                waypoints.Add(crt.center);
            }

            return waypoints.ToArray();
        }

        /// <summary>
        /// Get Manhattan distance between two nodes
        /// </summary>
        /// <param name="a"> First node in the calculus</param>
        /// <param name="b"> Second node in the calculus</param>
        /// <returns></returns>
        int GetManhattanDistance(Node a, Node b) {
            int x = a.gridX - b.gridX;
            x = (x >= 0) ? x : x * -1;

            int y = a.gridY - b.gridY;
            y = (y >= 0) ? y : y * -1;

            return x + y;
        }
    }
}
