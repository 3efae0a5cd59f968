/*
 * Serializes path requests so that Pathfinder2D handles one at a time. Requests queue in a list,
 * and index 0 is the one being processed while isProcessing is set. A new request from a caller
 * that is already queued replaces that caller's waiting entry. Completion invokes the callback of
 * the current request, removes it, and starts the next one.
 */
namespace Telnoro.PathFinding.Core
{
    using UnityEngine;
    using System.Collections.Generic;
    using System;

    public class PathRequestManager : MonoBehaviour
    {
        List<PathRequest> requests = new List<PathRequest>();
        Pathfinder2D pathfinder2D;
        bool isProcessing;
        PathRequest current;

        /// <summary>
        /// Set in Awake, so RequestPath can only be called after this component has awoken.
        /// </summary>
        static PathRequestManager instance;

        void Awake()
        {
            instance = this;
            this.pathfinder2D = this.GetComponent(typeof(Pathfinder2D)) as Pathfinder2D;
        }

        public static void RequestPath(int hash, Vector2 startPos, Vector2 endPos, int layer, Action<Vector2[], bool> callback)
        {

            // While a request is in flight, the search starts at index 1 so the running request is
            // never replaced.
            int index = instance.requests.FindIndex(instance.isProcessing ? 1 : 0, x => x.hash == hash);
            if (index > -1)
            {
                instance.requests[index] = new PathRequest(hash, startPos, endPos, layer, callback);
            }
            else
            {
                instance.requests.Add(new PathRequest(hash, startPos, endPos, layer, callback));
            }
            instance.TryProcessNext();
        }

        void TryProcessNext()
        {
            if (!isProcessing && requests.Count > 0)
            {
                isProcessing = true;
                current = requests[0];
                this.pathfinder2D.FindPathRequest(current);
            }
        }

        /// <summary>
        /// Must be called exactly once per started request, because it always removes index 0
        /// before starting the next request.
        /// </summary>
        public void FinishedProcessingPath(Vector2[] path, bool success)
        {
            current.callback(path, success);
            requests.RemoveAt(0);
            isProcessing = false;
            TryProcessNext();
        }
    }
    public struct PathRequest
    {
        public int hash;
        public Vector2 startPos;
        public Vector2 endPos;
        public int layer;
        public Action<Vector2[], bool> callback;

        public PathRequest(int _hash, Vector2 _startPos, Vector2 _endPos, int _layer, Action<Vector2[], bool> _callback)
        {
            hash = _hash;
            startPos = _startPos;
            endPos = _endPos;
            layer = _layer;
            callback = _callback;
        }
    }
}
