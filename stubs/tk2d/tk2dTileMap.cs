// Stand-in for 2D Toolkit (tk2d): the tile map, a grid of tile ids per layer with tile info, filled by the host or a test.
using System.Collections.Generic;
using UnityEngine;
using tk2dRuntime.TileMap;

[System.Flags]
public enum tk2dTileFlags
{
    None = 0x00000000,
    FlipX = 0x01000000,
    FlipY = 0x02000000,
    Rot90 = 0x04000000
}

// The map's data asset: tile size, layer settings, tile info by tile id.
[System.Serializable]
public class tk2dTileMapData
{
    public Vector3 tileSize = new Vector3(1f, 1f, 1f);
    public LayerInfo[] tileMapLayers = new LayerInfo[0];
    public TileInfo[] tileInfo = new TileInfo[0];

    public LayerInfo[] Layers { get { return tileMapLayers; } }
    public int NumLayers { get { return tileMapLayers.Length; } }

    // Null when the id has no info.
    public TileInfo GetTileInfoForSprite(int tileId)
    {
        if (tileInfo == null || tileId < 0 || tileId >= tileInfo.Length) return null;
        return tileInfo[tileId];
    }
}

public class tk2dTileMap : MonoBehaviour
{
    public enum BuildFlags
    {
        Default = 0,
        EditMode = 1,
        ForceBuild = 2
    }

    [System.Serializable]
    public class TilemapPrefabInstance
    {
        public int x;
        public int y;
        public int layer;
        public GameObject instance;
    }

    public int width = 128;
    public int height = 128;
    public tk2dTileMapData data = new tk2dTileMapData();
    public GameObject renderData;
    public Layer[] Layers = new Layer[0];
    public List<TilemapPrefabInstance> TilePrefabsList = new List<TilemapPrefabInstance>();

    // Not a tk2d API: sets the size and the number of layers (every cell empty), gives the map its render data
    // object when it has none, and keeps the layer settings of data in step.
    public void Create(int width, int height, int numLayers)
    {
        this.width = width;
        this.height = height;
        Layers = new Layer[numLayers];
        LayerInfo[] infos = new LayerInfo[numLayers];
        for (int i = 0; i < numLayers; i++)
        {
            Layers[i] = new Layer(width, height);
            infos[i] = i < data.tileMapLayers.Length ? data.tileMapLayers[i] : new LayerInfo();
        }
        data.tileMapLayers = infos;
        if (renderData == null)
        {
            renderData = new GameObject(name + " render data");
            renderData.transform.parent = transform;
        }
    }

    // Meshes and colliders are the engine's part: building renders nothing.
    public void Build() { Build(BuildFlags.Default); }
    public void Build(BuildFlags buildFlags) { }

    // The tile id at a cell, -1 when the cell is empty or outside the map.
    public int GetTile(int x, int y, int layer)
    {
        if (layer < 0 || layer >= Layers.Length) return -1;
        return Layers[layer].GetTile(x, y);
    }

    public tk2dTileFlags GetTileFlags(int x, int y, int layer)
    {
        if (layer < 0 || layer >= Layers.Length) return tk2dTileFlags.None;
        return Layers[layer].GetTileFlags(x, y);
    }

    public void SetTile(int x, int y, int layer, int tile)
    {
        if (layer < 0 || layer >= Layers.Length) return;
        Layers[layer].SetTile(x, y, tile);
    }

    public void SetTileFlags(int x, int y, int layer, tk2dTileFlags flags)
    {
        if (layer < 0 || layer >= Layers.Length) return;
        Layers[layer].SetTileFlags(x, y, flags);
    }

    public void ClearTile(int x, int y, int layer) { SetTile(x, y, layer, -1); }

    public TileInfo GetTileInfoForTileId(int tileId) { return data.GetTileInfoForSprite(tileId); }
}
