/*
 * Drives a grid of 11 rows of 15 MechaPlaforms, the children of the "Floor" object. ChangedFloorCO
 * walks the rows with a delay and passes each active piece its present-or-destroyed flag from
 * floorPattern. When a character drowns, it picks the nearest piece that is not destroyed and
 * stores it as the active character's last floor tile at level 1.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls.TileDev;

[System.Serializable]
public class MechaPlatformController : MonoBehaviour
{
    [SerializeField]
    private float rowDelay;
    [SerializeField]
    private float floorTimer;
    [SerializeField]
    private MechaFloorPattern floorPattern;
    [SerializeField]
    private bool ActiveFire = true;
    [SerializeField]
    private int debug;

    private TileManager _tileManager;

    private Transform floor;

    private void Start()
    {
        _tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;
        _tileManager.Build();
        floor = GameObject.Find("Floor").transform;
    }

    private void OnEnable()
    {
        CrossingSouls.Player.CharacterDamage.OnCharacterDrown -= UpdateLastFloorTile;
        CrossingSouls.Player.CharacterDamage.OnCharacterDrown += UpdateLastFloorTile;
    }
    private void OnDisable()
    {
        CrossingSouls.Player.CharacterDamage.OnCharacterDrown -= UpdateLastFloorTile;

    }
    /// <summary>
    /// Setting debug to 2 in the inspector starts one floor change; the field is reset every frame,
    /// so each setting fires once.
    /// </summary>
    private void Update()
    {
        if (debug == 2)
        {
            StartCoroutine(ChangedFloorCO());
        }
        debug = 0;
    }
    /// <summary>
    /// Child and pattern index is row*15+column, so row 2, column 4 uses 34. Inactive children are
    /// skipped but keep their index, and a full pass takes at least 11 times rowDelay.
    /// </summary>
    public IEnumerator ChangedFloorCO()
    {
        for (int i = 0; i < 11; i++)
        {
            yield return new WaitForSeconds(rowDelay);
            for (int j = 0; j < 15; j++)
            {
                if (floor.transform.GetChild(i * 15 + j).gameObject.activeInHierarchy)
                {
                    MechaPlaforms mp = floor.transform.GetChild(i * 15 + j).GetComponent(typeof(MechaPlaforms)) as MechaPlaforms;
                    mp.Appear(floorTimer, floorPattern.pattern[i * 15 + j]);
                    mp.ActiveFire = ActiveFire;
                }
            }
        }
    }

    /// <summary>
    /// Compares squared distances. Under the strict comparison the first of equally near pieces
    /// wins, and if every piece is destroyed the last floor tile is left unchanged.
    /// </summary>
    private void UpdateLastFloorTile(Vector2 plapyerPositon)
    {
        Transform nearTile = null;
        float minDistance = float.PositiveInfinity;
        Vector3 playerPos = (Vector3)plapyerPositon;
        foreach (Transform tr in floor)
        {
            if ((tr.GetComponent(typeof(MechaPlaforms)) as MechaPlaforms).Destroyed) { continue; }
            Vector3 dist = tr.position - playerPos;
            float distSqrMag = dist.sqrMagnitude;
            if (distSqrMag < minDistance)
            {
                minDistance = distSqrMag;
                nearTile = tr;
            }
        }

        if (nearTile == null) { return; }
        CrossingSouls.Player.PlayerManager.Instance.ActiveCharacter.Parent.LastFloorTile.tile = _tileManager.GetTile((Vector2)nearTile.position);
        CrossingSouls.Player.PlayerManager.Instance.ActiveCharacter.Parent.LastFloorTile.level = 1;
    }
}

[System.Serializable]
public class MechaFloorPattern
{
    [SerializeField]
    public bool[] pattern = new bool[11 * 15];
}
