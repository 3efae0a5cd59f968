/*
 * A pressure plate that accepts only a pushable object's interactive area. It needs the game to be
 * playing, and the area's bounds center must match the center of the plate's InteractiveArea child
 * on x and y.
 */
using UnityEngine;
using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.HazardsV2
{
    [RuntimeSerializable]
    public class PushableObjectPressurePlate : PressurePlates
    {
        Collider2D _interactiveArea;
        /// <summary>
        /// Found on first access from the child named InteractiveArea and cached after that.
        /// </summary>
        public Collider2D InteractiveArea
        {
            get
            {
                if (_interactiveArea == null)
                {
                    _interactiveArea = transform.Find("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;
                }

                return _interactiveArea;
            }
        }

        protected override bool CanActive(Collider2D other)
        {
            var condition = true;

            condition &= GameManager.State == GameManager.States.Playing;
            condition &= Utils.CompareTagAndLayer(other, "Pushable", "InteractiveArea");
            condition &= IsPushableObjectInTheCenter(other);

            return condition;
        }
        bool IsPushableObjectInTheCenter(Collider2D other)
        {
            Vector3 thisCenter = InteractiveArea.bounds.center;
            Vector3 pushableCenter = other.bounds.center;

            // Mathf.Approximately allows only float rounding error, and z is ignored. So centers
            // (2,3) and (2,3) pass, while (2,3) and (2.1,3) fail.
            return Mathf.Approximately(thisCenter.x, pushableCenter.x) && Mathf.Approximately(thisCenter.y, pushableCenter.y);
        }
    }
}
