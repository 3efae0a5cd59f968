/*
 * Keeps the pathfinding grid in step with a moving collider. Whenever it is not waiting, it
 * requests a recompute of the collider's previous bounds and its current bounds on its
 * ShadowLevel. It then waits for a completion callback before sending the next pair.
 */
namespace Telnoro.PathFinding
{
    using UnityEngine;
    using CrossingSouls;

    [RequireComponent(typeof(Collider2D))]
    public class UpdateGridAgent : MonoBehaviour
    {
        private Bounds oldBounds, newBounds;
        private ObjectWorldPosition _objectWorldPosition;
        private Collider2D _col;
        private bool _processing;

        void Start()
        {
            _col = GetComponent(typeof(Collider2D)) as Collider2D;
            // Falls back to a PlayerWorldPosition in a parent, which the field can hold because it
            // converts to ObjectWorldPosition.
            _objectWorldPosition = transform.GetComponentInParent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            if (this._objectWorldPosition == null)
            {
                this._objectWorldPosition = transform.GetComponentInParent(typeof(PlayerWorldPosition)) as PlayerWorldPosition;
            }
            oldBounds = _col.bounds;
        }

        void Update()
        {
            if (_processing == false)
            {
                newBounds = _col.bounds;

                Core.UpdateGridRequestManager.RequestUpdateGrid(
                            transform.GetHashCode(), oldBounds, _objectWorldPosition.ShadowLevel, OnComplete
                        );

                // The second request uses the hash times 21 as its key, so its key differs from
                // the first request's.
                Core.UpdateGridRequestManager.RequestUpdateGrid(
                            transform.GetHashCode() * 21, newBounds, _objectWorldPosition.ShadowLevel, OnComplete
                        );

                oldBounds = newBounds;
                _processing = true;
            }
        }
        /// <summary>
        /// Either callback clears the flag, so the first completion of the pair allows the next
        /// update.
        /// </summary>
        private void OnComplete(bool finished)
        {
            _processing = false;
        }
    }
}
