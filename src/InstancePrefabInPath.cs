/*
 * Sets the enemy moving along its rounded view direction, then asks the path service for a route
 * from its position to the target. The callback snaps every path point to the centre of its tile
 * and drops repeated tiles. It then extends the route past its end, tile by tile, toward the first
 * wall tile that a ray finds in the final heading. A coroutine zeroes the velocity, takes one
 * pooled prefab per distinct tile with a wait between each, and only then ends the action
 * successfully. tileSize and the TileManager found in OnInit are shared by both stages.
 */
using NodeCanvas.Framework;
using UnityEngine;
using System.Collections.Generic;
using CrossingSouls.Entity.Enemies;
using CrossingSouls;
using CrossingSouls.TileDev;
using Telnoro.PathFinding.Core;
using System.Collections;
using ParadoxNotion.Design;

[Category("GameObject")]
public class InstancePrefabInPath : ActionTask<EnemyManager>
{
    public BBParameter<Transform> target;
    public BBParameter<GameObject> prefab;
    public BBParameter<float> tileSize;
    public BBParameter<float> timeBetweenInstance;
    Vector2 viewDirecction;
    TileManager _tileManager;

    protected override string OnInit()
    {
        _tileManager = Object.FindObjectOfType(typeof(TileManager)) as TileManager;
        // The target is copied to the controller only here, at initialisation.
        agent.EnemyController.Target = target.value;

        return base.OnInit();
    }

    protected override void OnExecute()
    {
        base.OnExecute();
        // Each axis is rounded to -1, 0 or 1, so a view direction of (0.7, 0.4) becomes (1, 0).
        // That vector is the velocity while the path request is pending.
        viewDirecction = new Vector2(Mathf.Round(agent.EnemyController.ViewDirection.x), Mathf.Round(agent.EnemyController.ViewDirection.y));
        agent.EnemyController.CSRigidbody.SetVelocity(viewDirecction, CSRigidbody.CollisionTypes.Everything);

        // The task's hash code serves as the request id, and the result arrives later in
        // RequestPathCallBack.
        PathRequestManager.RequestPath(GetHashCode(), agent.ObjectWorldPosition.CurrentPosition, target.value.position, agent.ObjectWorldPosition.CurrentLevel, RequestPathCallBack);
    }

    IEnumerator InstanciatePrefabs(List<Vector2> path)
    {
        agent.EnemyController.CSRigidbody.SetVelocity(Vector2.zero, CSRigidbody.CollisionTypes.Everything);
        List<Vector2> usedPositions = new List<Vector2>();
        // Starts at index 1, so the first entry of the list is never spawned on. Repeated tiles
        // are checked again here because the extension points were added without snapping.
        for (int i = 1; i < path.Count; i++)
        {
            int _x = Mathf.FloorToInt(path[i].x / tileSize.value) ;
            int _y = Mathf.FloorToInt(path[i].y / tileSize.value) ;


            // Same snapping as in the callback: with tileSize 0.32 and x 1.0, floor(1.0 / 0.32) is
            // 3, and (0.32 / 0.04) * 3.5 gives 28 before Utils.PixelsToUnits.
            Vector2 prefabPosition = new Vector2(Utils.PixelsToUnits((tileSize.value / 0.04f) * (_x + 0.5f)), Utils.PixelsToUnits((tileSize.value / 0.04f) * (_y + 0.5f)));
            if (!usedPositions.Contains(prefabPosition))
            {
                usedPositions.Add(prefabPosition);
                PrefabPoolingManager.Instance.GetPooledPrefab(prefab.value, prefabPosition, agent.ObjectWorldPosition.CurrentLevel);
                // The wait follows only a real spawn, so skipped duplicates cost no time.
                yield return new WaitForSeconds(timeBetweenInstance.value);
               
            }
        }


        EndAction(true);
    }

    public void RequestPathCallBack(Vector2[] path, bool success)
    {

        // Only the length is checked; with an empty path nothing is spawned, the velocity is
        // zeroed and the action ends unsuccessfully.
        if (path.Length > 0)
        {
            List<Vector2> pathFromPosition = new List<Vector2>();

            List<Vector2> usedPositions = new List<Vector2>();
            for (int i = 0; i < path.Length; i++)
            {
                int _x = Mathf.FloorToInt(path[i].x / tileSize.value) ;
                int _y = Mathf.FloorToInt(path[i].y / tileSize.value) ;


                Vector2 prefabPosition = new Vector2(Utils.PixelsToUnits((tileSize.value / 0.04f) * (_x + 0.5f)), Utils.PixelsToUnits((tileSize.value / 0.04f) * (_y + 0.5f)));
                if (!usedPositions.Contains(prefabPosition))
                {
                    usedPositions.Add(prefabPosition);
                    pathFromPosition.Add(prefabPosition);

                }

            }
            Vector2 finalDirecction = Vector2.zero;
            // The final heading comes from the last two distinct tiles; with a single tile it
            // falls back to the line from the enemy to the target.
            if (pathFromPosition.Count > 1)
            {
                Vector2 direcction = pathFromPosition[pathFromPosition.Count - 1] - pathFromPosition[pathFromPosition.Count - 2];
                finalDirecction = direcction.normalized;
            }
            else
            {
                finalDirecction = (target.value.position.ToVector2() - agent.ObjectWorldPosition.CurrentPosition).normalized;
            }

            // The ray starts at the last raw path point and steps along the heading, rounded per
            // axis, until it meets a wall tile on the shadow level.
            Tile tileTarget = TileManager.CheckRayLineTile(path[path.Length - 1], new Vector2(Mathf.Round(finalDirecction.x), Mathf.Round(finalDirecction.y)), TileType.Wall, agent.EnemyController.ObjectWorldPosition.ShadowLevel);
            TileManager.DrawTile(tileTarget, Color.red, 5);
            finalDirecction = tileTarget.WorldPosition - pathFromPosition[pathFromPosition.Count - 1];

            // Counts the whole tiles between the last snapped point and that wall: a gap of 1.0
            // with tileSize 0.32 gives 3 extra points.
            int _distance = (int)(finalDirecction.magnitude / tileSize.value);

            Vector2 positionToCatch = pathFromPosition[pathFromPosition.Count - 1];
            for (int i = 0; i < _distance; i++)
            {
                positionToCatch = positionToCatch + (finalDirecction.normalized * tileSize.value);
                TileManager.DrawTile(_tileManager.GetTile(positionToCatch), Color.red, 1.0f);
                pathFromPosition.Add(positionToCatch);



            }


            StartCoroutine(InstanciatePrefabs(pathFromPosition));


        }
        else
        {
            agent.EnemyController.CSRigidbody.SetVelocity(Vector2.zero, CSRigidbody.CollisionTypes.Everything);
            EndAction(false);
        }
    }
}
