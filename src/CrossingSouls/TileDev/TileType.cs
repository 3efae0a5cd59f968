using System;

namespace CrossingSouls.TileDev
{
    /// <summary>
    /// What a tile is on one level of the map. One bit each: Floor | Harmful (36) are the tiles one can land on.
    /// The names are parsed from the tile map's tile data.
    /// </summary>
    [Flags]
    public enum TileType
    {
        Null = 0,
        Wall = 1,
        Gap = 2,
        Floor = 4,
        Outside = 8,
        Climb = 16,
        Harmful = 32
    }

    /// <summary>
    /// The material of a tile (intVal / 10 of its tile data, see Tile). The floor materials come first, in the
    /// order ActorAudio counts them.
    /// </summary>
    public enum TileSubtype
    {
        Wood,
        Default,
        Grass,
        Metal,
        Sand,
        Carpet,
        Platform,
        Void,
        Water,
        Lava,
        Climbing_Start,
        Stairs_V,
        Stairs_H,
        NonTraversable,
        Empty
    }

    /// <summary>
    /// The slope of a diagonal tile.
    /// </summary>
    public enum TileOrientation
    {
        None,
        NW,
        NE,
        SE,
        SW
    }
}
