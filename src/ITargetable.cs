using System;
using CrossingSouls;

/// <summary>
/// Something the target radar can lock on to.
/// </summary>
public interface ITargetable
{
    event Action<ObjectWorldPosition> UpdateStatus;
    ObjectWorldPosition WorldPosition { get; }
    bool UnableToTarget { get; set; }
}
