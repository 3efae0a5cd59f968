using System;
using CrossingSouls;

/// <summary>
/// Something that can be destroyed; OnDestroy tells where it was.
/// </summary>
public interface IDestructible
{
    event Action<ObjectWorldPosition> OnDestroy;
    void Destroy();
}
