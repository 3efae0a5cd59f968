/*
 * Reads a 2D Toolkit tile map into one record per cell. A Tile stores its grid cell, world centre,
 * bounds, four corners and one TileProperty per map layer. TileProperty decodes the tile info:
 * stringVal picks the type, the tens digit of intVal picks the surface subtype, and the units
 * digit together with the flip flags picks the facing. The per-layer getters check the index and
 * throw a UnityException naming the active scene when it is out of range.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using tk2dRuntime.TileMap;

namespace CrossingSouls.TileDev
{
    [System.Serializable]
    public class Tile
    {
        [SerializeField]
        private int _x;

        [SerializeField]
        private int _y;

        [SerializeField]
        private Vector2 _worldPosition;

        [SerializeField]
        private Bounds _bounds;

        [SerializeField]
        private Vector2[] _corners;

        public TileProperty[] TileProperty;

        public Tile(int x, int y, tk2dTileMap map)
        {
            _x = x;
            _y = y;
            // Centre of the cell: the cell index plus half, times the tile size in pixels,
            // converted to units. With a 16-pixel tile, cell (2,0) sits at (40,8) pixels before
            // conversion.
            _worldPosition = new Vector2(Utils.PixelsToUnits(Utils.tileDimension * (x + 0.5f)),
                                         Utils.PixelsToUnits(Utils.tileDimension * (y + 0.5f)));
            // The bounds span exactly one tile around that centre.
            _bounds = new Bounds(WorldPosition, Vector2.one * Utils.PixelsToUnits(Utils.tileDimension));
            // Corners run clockwise from the top-left: top-left, top-right, bottom-right,
            // bottom-left, with y pointing up.
            _corners = new Vector2[4];
            _corners[0] = Bounds.min + Vector3.up * Bounds.size.y;
            _corners[1] = Bounds.max;
            _corners[2] = Bounds.max - Vector3.up * Bounds.size.y;
            _corners[3] = Bounds.min;

            // One property per map layer, so the array index is the layer index the getters below
            // take.
            TileProperty = new TileProperty[map.Layers.Length];
            for (int i = 0; i < map.Layers.Length; i++)
            {
                // Tile info is fetched for every id, but TileProperty ignores it for ids -1 and
                // -2.
                int id = map.GetTile(x, y, i);
                TileProperty[i] = new TileProperty(id, map.GetTileInfoForTileId(id), map.GetTileFlags(x, y, i));
            }
        }

        public int X { get { return _x; } }
        public int Y { get { return _y; } }
        public Vector2 WorldPosition { get { return _worldPosition; } }
        public Bounds Bounds { get { return _bounds; } }
        public Vector2[] Corners { get { return _corners; } }

        public int GetID(int layer)
        {
            // Valid layers run from 0 to the layer count minus one; any other value throws instead
            // of returning.
            if (layer < 0 || layer >= TileProperty.Length)
                throw new UnityException(string.Format("Tile.GetID: parámetro layer debe estar entre \"0 y {0}\" recibido {1} en la escena {2}", TileProperty.Length - 1, layer, SceneManager.GetActiveScene().name));
            return TileProperty[layer].ID;
        }

        public TileType GetTileType(int layer)
        {
            if (layer < 0 || layer >= TileProperty.Length)
                throw new UnityException(string.Format("Tile.GetTileType: parámetro layer debe estar entre \"0 y {0}\" recibido {1} en la escena {2}", TileProperty.Length - 1, layer, SceneManager.GetActiveScene().name));
            try
            {
                return TileProperty[layer].TileType;
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.LogErrorFormat("Tile.GetTileType: layer entre 0 y {0}. valor de layer: {2}, en escena {3}", TileProperty.Length, layer, SceneManager.GetActiveScene().name);
                return TileType.Null;
            }
        }

        public TileSubtype GetTileSubtype(int layer)
        {
            if (layer < 0 || layer >= TileProperty.Length)
                throw new UnityException(string.Format("Tile.GetTileSubtype: parámetro layer debe estar entre \"0 y {0}\" recibido {1} en la escena {2}", TileProperty.Length - 1, layer, SceneManager.GetActiveScene().name));
            return TileProperty[layer].TileSubtype;
        }

        public TileOrientation GetTileOrientation(int layer)
        {
            if (layer < 0 || layer >= TileProperty.Length)
                throw new UnityException(string.Format("Tile.GetTileOrientation: parámetro layer debe estar entre \"0 y {0}\" recibido {1} en la escena {2}", TileProperty.Length - 1, layer, SceneManager.GetActiveScene().name));
            return TileProperty[layer].TileOrientation;
        }

        public override string ToString()
        {
            return string.Format("[Tile: x={0}, y={1}, worldPosition={2}, bounds={3}, corners={4}]", X, Y, WorldPosition, Bounds, Corners);
        }
    }

    /// <summary>
    /// Read-only decoding of one tile on one layer, built once from its id, tile info and flip
    /// flags.
    /// </summary>
    public struct TileProperty
    {
        private int _id;
        private TileType _tileType;
        private TileSubtype _tileSubtype;
        private TileOrientation _tileOrientation;
        private float _floaValue;

        public TileProperty(int id, TileInfo info, tk2dTileFlags flag)
        {
            // Zeroing the whole struct first assigns every field, so the branches below can set
            // only some of them. For ids -1 and -2, the subtype, orientation and float value stay
            // at their defaults.
            this = default(TileProperty);
            _id = id;
            // -1 is read as a gap and -2 as outside, without looking at the tile info.
            if (id == -1) _tileType = TileType.Gap;
            else if (id == -2) _tileType = TileType.Outside;
            else
            {
                _floaValue = info.floatVal;
                _tileType = GetTileType(info);
                _tileSubtype = GetTileSubType(info);
                _tileOrientation = GetTileOrientation(info, flag);
            }
        }

        public int ID { get { return _id; } }
        public TileType TileType { get { return _tileType; } }
        public TileSubtype TileSubtype { get { return _tileSubtype; } }
        public TileOrientation TileOrientation { get { return _tileOrientation; } }
        public float FloatValue { get { return _floaValue; } }

        private TileType GetTileType(TileInfo info)
        {
            // Exact, case-sensitive match on stringVal; any other string, such as "floor", gives
            // TileType.Null.
            switch (info.stringVal)
            {
                case "Floor": return TileType.Floor;
                case "Wall": return TileType.Wall;
                case "Gap": return TileType.Gap;
                case "Harmful": return TileType.Harmful;
                case "Outside": return TileType.Outside;
                case "Climb": return TileType.Climb;
                default: return TileType.Null;
            }
        }

        private TileSubtype GetTileSubType(TileInfo info)
        {
            // Integer division takes the tens digit. intVal 31 gives 3, so a "Floor" tile is
            // Grass, a "Harmful" one is Lava and anything else is Default. Values of 100 and above
            // fall to Default, and negatives above -10 truncate to 0, which gives Platform.
            switch (info.intVal / 10)
            {
                case 0: return TileSubtype.Platform;
                case 1: return info.stringVal == "Floor" ? TileSubtype.Wood : info.stringVal == "Harmful" ? TileSubtype.Void : TileSubtype.Default;
                case 2: return info.stringVal == "Floor" ? TileSubtype.Default : info.stringVal == "Harmful" ? TileSubtype.Water : TileSubtype.Default;
                case 3: return info.stringVal == "Floor" ? TileSubtype.Grass : info.stringVal == "Harmful" ? TileSubtype.Lava : TileSubtype.Default;
                case 4: return TileSubtype.Metal;
                case 5: return TileSubtype.Sand;
                case 6: return TileSubtype.Carpet;
                case 7: return TileSubtype.Climbing_Start;
                case 8: return TileSubtype.Stairs_V;
                case 9: return TileSubtype.Stairs_H;
                default: return TileSubtype.Default;
            }
        }

        private TileOrientation GetTileOrientation(TileInfo info, tk2dTileFlags flag)
        {
            // The units digit only decides whether the tile has a facing at all: 0 means None, and
            // any other digit leaves the choice to the flip flags, so intVal 31 flipped on X gives
            // SW.
            var orientation = info.intVal % 10;
            if (orientation == 0)
                return TileOrientation.None;

            // Only exact flag values match: no flip is SE, FlipX is SW, FlipY is NE and both
            // together are NW; any other combination gives None.
            switch (flag)
            {
                case tk2dTileFlags.FlipX | tk2dTileFlags.FlipY:
                    return TileOrientation.NW;
                case tk2dTileFlags.None:
                    return TileOrientation.SE;
                case tk2dTileFlags.FlipX:
                    return TileOrientation.SW;
                case tk2dTileFlags.FlipY:
                    return TileOrientation.NE;
                default:
                    return TileOrientation.None;
            }
        }
    }

}
