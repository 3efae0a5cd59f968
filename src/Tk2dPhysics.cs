/*
 * Line-of-sight and random-destination helpers over the tile grid. SignOfView combines a Physics2D
 * linecast with a sampled walk across tk2d tiles on one layer, and a view counts as clear only if
 * both report clear. GetRandomTile gathers the ring of cells at a given tile distance around a
 * position and picks a random Floor tile from it.
 */
using CrossingSouls.TileDev;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Tk2dPhysics {
    /// <summary>
    /// The &amp;&amp; short-circuits, so the tile walk runs only when the linecast found no solid
    /// collider.
    /// </summary>
    public static bool SignOfView(this TileManager tileManager, Vector2 start, Vector2 end, int layer, LayerMask unWalkeableLayer, string stringValues) {
        return CheckColliders2D(start, end, unWalkeableLayer) && CheckTk2dTiles(tileManager, start, end, layer, stringValues);
    }

    /// <summary>
    /// Check if there is no wall in the view
    /// </summary>
    /// <returns>
    /// if there is no obstacle return true, if it has obstacle in the view, return false 
    /// </returns>
    public static bool CheckTk2dTiles(TileManager tileManager, Vector2 start, Vector2 end, int layer, string stringValues) {
        bool clearPath = true;

        if (tileManager == null) {
            Debug.LogWarningFormat("TileManager is not define in Scene {0}", SceneManager.GetActiveScene().name);
            clearPath = false;
        } else {
            // traceLenght is the Manhattan length |dx| + |dy| and the per-unit steps are divided
            // by it, so each 0.32 advance (half a 0.64 tile) covers 0.32 of |x| + |y| combined.
            // From (0, 0) to (1.28, 0), samples at 0, 0.32, 0.64 and 0.96 fall in columns 0, 0, 1
            // and 1.
            float xOffset = end.x - start.x,
                  yOffset = end.y - start.y,
              traceLenght = Mathf.Abs(xOffset) + Mathf.Abs(yOffset),
               xTraceDist = xOffset / traceLenght,
               yTraceDist = yOffset / traceLenght;

            int xCoord, yCoord, id;
            for (float currentTraceLenght = 0; currentTraceLenght <= traceLenght; currentTraceLenght += 0.32f) {
                xCoord = Mathf.FloorToInt((start.x + xTraceDist * currentTraceLenght) / 0.64f);
                yCoord = Mathf.FloorToInt((start.y + yTraceDist * currentTraceLenght) / 0.64f);

                Tile t = tileManager.GetTile(xCoord, yCoord);

                // Cells whose ID on the layer is -1 are skipped; otherwise a cell blocks when its
                // TileType name appears anywhere in stringValues as a substring, so one string can
                // list several type names. The walk continues after a blocking cell; the result
                // only records that one was found.
                id = t.GetID(layer);
                if (id != -1) {
                    if (stringValues.IndexOf(t.GetTileType(layer).ToString()) != -1) {
                        clearPath = false;
                    }
                }
            }
        }

        return clearPath;
    }

    /// <summary>
    /// Check if there is no 2D obstacle in the view
    /// </summary>
    /// <returns>
    /// if there is no obstacle return true, if it has obstacle in the view, return false 
    /// </returns>
    private static bool CheckColliders2D(Vector2 start, Vector2 end, LayerMask unWalkeableLayer) {
        // Only the first hit is checked, and a trigger hit counts as clear.
        RaycastHit2D hit = Physics2D.Linecast(start, end, unWalkeableLayer.value);
        if (hit.collider != null && !hit.collider.isTrigger) {
            return false;
        }

        return true;
    }

    public static Tile GetRandomTile(Vector2 position, float distance, int level) {
        int postiveX = 0;
        int negativeX = 0;
        int positiveY = 0;
        int negativeY = 0;

        List<Tile> possibleMovement = new List<Tile>();

        Tile rndTile = null;

        TileManager tm = Object.FindObjectOfType(typeof(TileManager)) as TileManager;
        if (tm != null) {
            // Square bounds are the tile under position plus or minus distance, truncated to int
            // and clamped to 0..mapSize; GetTile clamps again to mapSize - 1 when the cells are
            // fetched.
            postiveX = (int)Mathf.Clamp((tm.GetTile(position).X + distance), 0, tm.mapSize.x);
            negativeX = (int)Mathf.Clamp((tm.GetTile(position).X - distance), 0, tm.mapSize.x);

            positiveY = (int)Mathf.Clamp((tm.GetTile(position).Y + distance), 0, tm.mapSize.y);
            negativeY = (int)Mathf.Clamp((tm.GetTile(position).Y - distance), 0, tm.mapSize.y);

            // Edge columns add every row and inner columns only the top and bottom rows, giving
            // the square's outline. For a tile at (5, 5) and distance 2 the bounds are 3..7, so
            // columns 3 and 7 add five tiles each and columns 4 to 6 add two each, 16 in all.
            for (int i = negativeX; i <= postiveX; i++) {
                if (i == negativeX || i == postiveX) {
                    for (int k = negativeY; k <= positiveY; k++) {
                        possibleMovement.Add(tm.GetTile(i, k));
                    }
                } else {
                    possibleMovement.Add(tm.GetTile(i, negativeY));
                    possibleMovement.Add(tm.GetTile(i, positiveY));
                }
            }
        }

        // Non-Floor tiles are dropped before a uniform pick; the result is null when no
        // TileManager exists or no Floor tile remains.
        if (possibleMovement.Count > 0) {
            possibleMovement.RemoveAll(e => !isValidTile(e, level));
            if (possibleMovement.Count > 0)
                rndTile = possibleMovement[Random.Range(0, possibleMovement.Count)];
        }

        return rndTile;
    }

    static bool isValidTile(Tile tile, int layer) { return tile.GetTileType(layer) == TileType.Floor; }
}
