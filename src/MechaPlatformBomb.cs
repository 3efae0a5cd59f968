/*
 * Drops bombs on the floor platforms nearest the target. At init it creates a pool of ten bombs.
 * On execute it keeps the children of mechaFloor that are not destroyed and sorts them by distance
 * to the target. It then puts a bomb on the tile under each of the closest ones, holding its
 * gravity for warningTime, and succeeds.
 */
using System.Collections.Generic;

using UnityEngine;
using NodeCanvas.Framework;
using CrossingSouls.Entity.Enemies;
using CrossingSouls;
using CrossingSouls.TileDev;

public class MechaPlatformBomb : ActionTask
{
    public BBParameter<Transform> mechaFloor;
    public BBParameter<Transform> target;
    public BBParameter<GameObject> bomb;
    public BBParameter<int> bombNumber = 6;
    public BBParameter<float> warningTime;
    TileManager _tileManager;

    protected override string OnInit()
    {

        if (bomb.value != null)
            PrefabPoolingManager.Instance.CreatePool(bomb.value, 10, false);

        _tileManager = Object.FindObjectOfType(typeof(TileManager)) as TileManager;
        return base.OnInit();
    }

    protected override void OnExecute()
    {
        base.OnExecute();

        Vector3 playerPositon = target.value.position;
        List<GameObject> floors = new List<GameObject>();
        foreach (Transform floor in mechaFloor.value)
        {
            // Every direct child of mechaFloor must carry a MechaPlaforms component; otherwise
            // GetComponent returns null and reading Destroyed throws.
            if (!(floor.gameObject.GetComponent(typeof(MechaPlaforms)) as MechaPlaforms).Destroyed)
            {
                floors.Add(floor.gameObject);
            }
        }

        floors.Sort((c1, c2) => Vector3.Distance(playerPositon, c1.transform.position).CompareTo(Vector3.Distance(playerPositon, c2.transform.position)));


        // Capped by both counts: with bombNumber 6 and four intact platforms, four bombs drop.
        for (int i = 0; i < bombNumber.value && i < floors.Count; i++)
        {
            TileManager.DrawTile(_tileManager.GetTile(floors[i].transform.position), Color.cyan, 2f);
            DroppableProjectile _localBomb = DroppableProjectile.Instantiate(bomb.value, _tileManager.GetTile(floors[i].transform.position).WorldPosition, 1, null);
            _localBomb.PauseGravity(warningTime.value);
        }





        EndAction();
    }
}
