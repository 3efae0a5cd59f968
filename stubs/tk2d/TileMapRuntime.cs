// Stand-in for 2D Toolkit (tk2dRuntime.TileMap): tile info, layer settings and the cells of a layer.
namespace tk2dRuntime.TileMap
{
    // What the map's author attached to a tile id.
    [System.Serializable]
    public class TileInfo
    {
        public string stringVal = "";
        public int intVal = 0;
        public float floatVal = 0f;
    }

    // A layer's settings in the map data.
    [System.Serializable]
    public class LayerInfo
    {
        public string name = "";
        public bool skipMeshGeneration = false;
    }

    // A layer's cells: a tile id (-1 empty) and its flags per cell.
    [System.Serializable]
    public class Layer
    {
        const int TileMask = 0x00ffffff;
        const int FlagMask = unchecked((int)0xff000000);

        public int width;
        public int height;
        int[] tiles;

        public Layer(int width, int height)
        {
            this.width = width;
            this.height = height;
            tiles = new int[width * height];
            for (int i = 0; i < tiles.Length; i++) tiles[i] = -1;
        }

        bool Inside(int x, int y) { return x >= 0 && y >= 0 && x < width && y < height; }

        public int GetRawTile(int x, int y) { return Inside(x, y) ? tiles[y * width + x] : -1; }
        public void SetRawTile(int x, int y, int rawTile) { if (Inside(x, y)) tiles[y * width + x] = rawTile; }

        public int GetTile(int x, int y)
        {
            int raw = GetRawTile(x, y);
            return raw == -1 ? -1 : raw & TileMask;
        }

        // Setting a tile clears its flags.
        public void SetTile(int x, int y, int tile) { SetRawTile(x, y, tile < 0 ? -1 : tile & TileMask); }

        public tk2dTileFlags GetTileFlags(int x, int y)
        {
            int raw = GetRawTile(x, y);
            return raw == -1 ? tk2dTileFlags.None : (tk2dTileFlags)(raw & FlagMask);
        }

        public void SetTileFlags(int x, int y, tk2dTileFlags flags)
        {
            int raw = GetRawTile(x, y);
            if (raw == -1) return;
            SetRawTile(x, y, (raw & TileMask) | ((int)flags & FlagMask));
        }
    }
}
