/*
 * Keeps a climbing Chris on the wall. HandleNextClimbingTiles hands each neighbour tile in the
 * input direction, with the grab zone moved one frame ahead, to these handlers. On the climbing
 * layer, the hero may move into a Climb tile, a Gap (CheckIfShouldFall then drops him) or a
 * Climbing_Start tile (the ledge pull-up or the floor he started from). Any other tile, or no tile
 * at all, stops that axis of the velocity once the moved grab zone would reach into it.
 */
using UnityEngine;

namespace CrossingSouls.Player
{
    public partial class ChrisController
    {
        protected void HandleVerticalCollision(TileDev.Tile tile, Bounds grabZone, ref Vector2 velocity)
        {
            if (BlocksClimbing(tile, grabZone))
            {
                velocity.y = 0.0f;
            }
        }

        protected void HandleHorizontalCollision(TileDev.Tile tile, Bounds grabZone, ref Vector2 velocity)
        {
            if (BlocksClimbing(tile, grabZone))
            {
                velocity.x = 0.0f;
            }
        }

        private bool BlocksClimbing(TileDev.Tile tile, Bounds grabZone)
        {
            if (tile == null)
            {
                return true;
            }

            int layer = _tileManager.ClimbingLayer();
            TileDev.TileType tileType = tile.GetTileType(layer);
            bool climbable = tileType == TileDev.TileType.Climb
                || tileType == TileDev.TileType.Gap
                || tile.GetTileSubtype(layer) == TileDev.TileSubtype.Climbing_Start;

            return !climbable && grabZone.Intersects(tile.Bounds);
        }
    }
}
