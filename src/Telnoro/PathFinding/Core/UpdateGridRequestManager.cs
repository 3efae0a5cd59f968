/*
 * Queues grid update requests keyed by a hash and passes them one at a time to the sibling
 * GridMap. The static entry point uses the most recently awakened instance. A request whose hash
 * is already queued replaces that entry in place and keeps its position; otherwise it is appended.
 * Each request is taken from the front, handed to GridMap with its callback, removed, and the next
 * is processed, so the queue empties within the call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telnoro.PathFinding.Core {
    public class UpdateGridRequestManager : MonoBehaviour {
        private GridMap gridMap;

        private bool isProcessing;
        private UpdateGridRequest current;

        private static UpdateGridRequestManager instance;

        List<UpdateGridRequest> requests = new List<UpdateGridRequest>();

        void Awake() {
            instance = this;
            gridMap = GetComponent(typeof(GridMap)) as GridMap;
        }

        public static void RequestUpdateGrid(int hash, Bounds bound, int layer, Action<bool> callback = null) {
            // Before any instance has awoken, requests are dropped and their callbacks are not
            // called.
            if (instance == null) {
                return;
            }

            // Order the request to update:
            int index = instance.requests.FindIndex(x => x.hash == hash);

            // With [A, B] queued, a new request with A's hash gives [A', B].
            if (index > -1) {
                instance.requests[index] = new UpdateGridRequest(hash, bound, layer, callback);
            } else {
                instance.requests.Add(new UpdateGridRequest(hash, bound, layer, callback));
            }

            instance.TryProcessNext();
        }

        void TryProcessNext() {
            // If GridMap requests another update during UpdateGridRequest, the flag makes that
            // nested call only queue it, and the recursive call below picks it up.
            if (!isProcessing && requests.Count > 0) {
                isProcessing = true;
                current = requests[0];
                gridMap.UpdateGridRequest(current.bounds, current.layer, current.callback);
                requests.RemoveAt(0);
                isProcessing = false;
                TryProcessNext();
            }
        }

        public void FinishedProcessingPath(Action<bool> callback) {
            // testing callback receiver is not null
            if (callback != null) {
                callback(true);
            }
        }
    }

    struct UpdateGridRequest {
        public int hash;
        public Bounds bounds;
        public int layer;

        public Action<bool> callback;

        public UpdateGridRequest(int _hash, Bounds _bounds, int _layer, Action<bool> _callback) {
            hash = _hash;
            bounds = _bounds;
            layer = _layer;
            callback = _callback;
        }
    }
}
