/*
 * Asks Tk2dPhysics.GetRandomTile for a tile within distance of the target on the given level. It
 * writes that tile's world position to randomPosition and succeeds. When no tile comes back it
 * fails and leaves randomPosition unchanged.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    [Description("Randomize position arround target")]
    [Category("✫ Crossing Souls/Utility")]
    public class RandomPositionArroundTarget : ActionTask
    {
        public BBParameter<Transform> targetPosition;
        public BBParameter<float> distance;
        public BBParameter<int> level;

        public BBParameter<Vector3> randomPosition;



        protected override void OnExecute()
        {
            CrossingSouls.TileDev.Tile randomTile = Tk2dPhysics.GetRandomTile(targetPosition.value.position, distance.value, level.value);
            if (randomTile != null)
            {
                // Debug highlight of the chosen tile's bounds.
                CrossingSouls.TileDev.TileManager.DrawTile(randomTile.Bounds, Color.green, 10);
                randomPosition.value = randomTile.WorldPosition;
                EndAction(true);
            }
            else
            {
                EndAction(false);
            }



        }


    }
}
