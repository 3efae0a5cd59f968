/// <summary>
/// Where an entity looks. None is below the cardinal directions, which index the hitbox areas of a melee attack.
/// </summary>
public enum ViewingDirections
{
    None = -1,
    Up,
    Down,
    Left,
    Right,
    UpLeft,
    UpRight,
    DownLeft,
    DownRight
}

/// <summary>
/// The four diagonal facings of a three-quarter view NPC.
/// </summary>
public enum ViewingDirections3_4
{
    None = -1,
    UpLeft,
    UpRight,
    DownLeft,
    DownRight
}
