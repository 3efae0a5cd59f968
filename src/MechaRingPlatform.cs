/*
 * Collects every tile in a band five tiles wide along the edges of the sprite's bounds. Setting
 * destroy starts a flash sequence, after which those tiles are set to void at the configured
 * level. The grid is then rebuilt and the object destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrossingSouls.TileDev;

[RequireComponent(typeof(SpriteRenderer))]
public class MechaRingPlatform : MonoBehaviour
{
    public const int VoidTileID = -1;

    [SerializeField]
    private int level;
    [SerializeField]
    private float destructionTime;
    public bool destroy;

    private TileManager _tileManager;
    private SpriteRenderer _sprite;
    private List<Tile> _tiles;
    private Material _material;


    private void Awake()
    {
        _tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;
        _sprite = GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
        _material = _sprite.material;
        // The tiles under the bounds' corners give an inclusive cell range.
        Tile tileMax = _tileManager.GetTile(_sprite.bounds.max);
        Tile tileMin = _tileManager.GetTile(_sprite.bounds.min);
        int xMin = tileMin.X;
        int xMax = tileMax.X;
        int yMin = tileMin.Y;
        int yMax = tileMax.Y;

        _tiles = new List<Tile>();
        for (int i = xMin; i <= xMax; i++)
        {
            for (int j = yMin; j <= yMax; j++)
            {
                // Keeps cells within five tiles of any edge; bounds spanning x 0 to 19 keep
                // columns 0 to 4 and 15 to 19.
                if ((i < xMin + 5 || i > xMax - 5) || (j < yMin + 5 || j > yMax - 5))
                {
                    TileManager.DrawTile(_tileManager.GetTile(i, j), Color.white, 10f);
                    _tiles.Add(_tileManager.GetTile(i, j));
                }
            }
        }
    }
    private void OnDestroy()
    {
        if (_material != null)
        {
            Destroy(_material);
        }
    }

    /// <summary>
    /// The waits sum to destructionTime (0.35+0.35+0.15+0.15), with five flashes in all.
    /// </summary>
    public IEnumerator DestroyRing()
    {
        Utils.Flash(_material, this);
        yield return new WaitForSeconds(destructionTime * 0.35f);
        Utils.Flash(_material, this);
        yield return new WaitForSeconds(destructionTime * 0.35f);
        Utils.Flash(_material, this);
        yield return new WaitForSeconds(destructionTime * 0.15f);
        Utils.Flash(_material, this);
        yield return new WaitForSeconds(destructionTime * 0.15f);
        Utils.Flash(_material, this);

        for (int i = 0; i < _tiles.Count; i++)
        {
            _tileManager.SetTile(_tiles[i].X, _tiles[i].Y, level, VoidTileID);
        }
        _tileManager.Build();

        Destroy(gameObject);
    }
    /// <summary>
    /// The flag is cleared after the coroutine starts, so each time it is set starts exactly one
    /// destruction.
    /// </summary>
    private void Update()
    {
        if (destroy)
        {
            StartCoroutine(DestroyRing());
            destroy = false;
        }
    }
}
