using System;
using UnityEngine;

/// <summary>
/// One ranged attack of an enemy: the behaviour template (EnemyShooting clones it in Awake) and the
/// point its shots leave from. The list index is the shoot type.
/// </summary>
[Serializable]
public class ShootBehaviour
{
    public EnemyShootingBehaviour behaviour;
    public Transform firePoint;
}
