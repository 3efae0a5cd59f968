/*
 * Exposes this object's ObjectWorldPosition, fetched from the same GameObject on first access and
 * cached after that, along with a settable flag marking it as not targetable.
 */
using CrossingSouls;
using UnityEngine;

[RequireComponent(typeof(ObjectWorldPosition))]
public class TargetObject : MonoBehaviour, ITargetable
{
    public event System.Action<ObjectWorldPosition> UpdateStatus;
    private ObjectWorldPosition _worldPosition;

    public ObjectWorldPosition WorldPosition
    {
        get{
            if(_worldPosition == null)
                _worldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            return _worldPosition;
        }
    }

    public bool UnableToTarget
    {
        get;
        set;
    }
}
