/*
 * Checks TileManager on a test map. The tests cover how tiles set on the tk2d map read back per
 * layer as types, subtypes and orientations, how SetTile rewrites a cell and drops its prefabs,
 * how a ray walks tiles to the first wall or the map edge, and how a free neighbouring floor tile
 * is chosen.
 */
using CrossingSouls;
using CrossingSouls.TileDev;
using UnityEngine;
using Xunit;
using static Tests.Hero.HeroWorld;

namespace Tests.Hero
{
    public class TileTests : EngineTest
    {
        [Fact]
        public void TileManagerDecodesTheMapIntoTiles()
        {
            var tm = Map();
            // Water, a flipped wall and a climbing start go on layers 0, 0 and 2. One frame lets
            // the manager read the map before the asserts.
            tm.Map.SetTile(3, 2, 0, Water);
            tm.Map.SetTile(4, 2, 0, Wall);
            tm.Map.Layers[0].SetTileFlags(4, 2, tk2dTileFlags.FlipX);
            tm.Map.SetTile(5, 2, 2, ClimbStart);
            Engine.Frame();

            Tile water = tm.GetTile(Cell(3, 2));
            Assert.Equal((3, 2), (water.X, water.Y));
            Assert.Equal(TileType.Harmful, water.GetTileType(0));
            Assert.Equal(TileSubtype.Water, water.GetTileSubtype(0));
            Assert.Equal(TileType.Gap, water.GetTileType(1));          // empty cell
            Assert.Equal(TileSubtype.Wood, tm.GetTile(0, 0).GetTileSubtype(0));
            Assert.Equal(TileSubtype.Climbing_Start, tm.GetTile(5, 2).GetTileSubtype(tm.ClimbingLayer()));
            Assert.Equal(TileOrientation.None, tm.GetTile(4, 2).GetTileOrientation(0)); // units digit 0: no facing
            Assert.Same(tm.GetTile(11, 11), tm.GetTile(40, 99));       // clamped to the map
            // Asking for layer 3 throws, while layers 0 to 2 answer. Layer 0 also skips mesh
            // generation, and the map's render data is inactive.
            Assert.Throws<UnityException>(() => water.GetTileType(3));
            Assert.True(tm.Map.data.Layers[0].skipMeshGeneration);
            Assert.False(tm.Map.renderData.activeSelf);
        }

        [Fact]
        public void SetTileRewritesTheTileAndDropsEveryPrefabOnIt()
        {
            var tm = Map();
            Engine.Frame();
            // Two prefab instances are registered on cell (1, 1), layer 0, so SetTile has to
            // remove both.
            for (int i = 0; i < 2; i++)
                tm.Map.TilePrefabsList.Add(new tk2dTileMap.TilemapPrefabInstance { x = 1, y = 1, layer = 0, instance = new GameObject("prefab" + i) });

            tm.SetTile(Cell(1, 1), 0, Wall);

            Assert.Equal(TileType.Wall, tm.GetTile(1, 1).GetTileType(0));
            Assert.Equal(Wall, tm.Map.GetTile(1, 1, 0));
            Assert.Empty(tm.Map.TilePrefabsList);
            // SetTile marks the manager dirty, and Build clears the flag.
            Assert.True(tm.isDirty);
            tm.Build();
            Assert.False(tm.isDirty);
        }

        [Fact]
        public void RayLineStopsAtTheFirstWallOrAtTheMapEdge()
        {
            var tm = Map();
            tm.Map.SetTile(6, 3, 0, Wall);
            Engine.Frame();

            // A ray from (1, 3) going right stops at the wall in column 6. Going left it meets no
            // wall and stops at column 0, the map edge.
            Tile hit = TileManager.CheckRayLineTile(Cell(1, 3), Vector2.right, TileType.Wall, 0);
            Assert.Equal(6, hit.X);
            Tile edge = TileManager.CheckRayLineTile(Cell(1, 3), Vector2.left, TileType.Wall, 0);
            Assert.Equal(0, edge.X);
        }

        [Fact]
        public void ValidTileAroundIsAFreeFloorNeighbour()
        {
            var tm = Map();
            // Walls fill the 3 by 3 block from (3, 3) to (5, 5), centre included, except (5, 5),
            // which is left as the only floor neighbour of (4, 4).
            for (int x = 3; x <= 5; x++)
                for (int y = 3; y <= 5; y++)
                    if (x != 5 || y != 5) tm.Map.SetTile(x, y, 0, Wall);
            Engine.Frame();

            Tile t = TileManager.SelectValidTileArroundOf(Cell(4, 4), 0, ~0);
            Assert.Equal((5, 5), (t.X, t.Y));
        }
    }
}
