/*
 * Marks out the tile grid cells under this sprite and, on request, breaks that floor away. In
 * Awake it collects every tile from the bottom-left to the top-right of the sprite bounds. Destroy
 * starts a coroutine that flashes the material and fires the "Break" and "Destroy" animator
 * triggers. It then sets each collected tile on the chosen level to VoidTileID and rebuilds the
 * tile manager once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CrossingSouls.Player;
using CrossingSouls.TileDev;

public class DestroyFloor : MonoBehaviour {
	
	[SerializeField] int level;
	[SerializeField] float destructionTime;

	public const int VoidTileID = -1;
	public const int WallTileID = 51;

	TileManager _tileManager;
	SpriteRenderer _sprite;
	List<Tile> _tiles;
	Material _material;
	Animator _animator;

	void Awake()
	{
		_tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;
		_animator = GetComponent(typeof(Animator)) as Animator;
		_sprite = GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
		_material = _sprite.material;
		// The corners are moved half a tile (0.32) inward so that the bounds edges land inside the
		// edge tiles rather than in their neighbours.
		int initX = _tileManager.GetTile(_sprite.bounds.min + new Vector3(0.32f, 0.32f)).X;
		int endX = _tileManager.GetTile(_sprite.bounds.max - new Vector3(0.32f, 0.32f)).X;
		int initY = _tileManager.GetTile(_sprite.bounds.min + new Vector3(0.32f, 0.32f)).Y;
		int endY = _tileManager.GetTile(_sprite.bounds.max - new Vector3(0.32f, 0.32f)).Y;
		_tiles = new List<Tile>();
		for (int x = initX; x <= endX; x++) {
			for (int y = initY; y <= endY; y++) {
				TileManager.DrawTile(_tileManager.GetTile(x, y), Color.white, 10);
				_tiles.Add(_tileManager.GetTile(x,y));
			}
		}
	}
    
    public void Destroy () {
		StartCoroutine (DestroyFloorCO());
    }
	
	IEnumerator DestroyFloorCO () {
        _animator.SetTrigger("Break");
        Utils.Flash(_material, this);
		// The four waits add up to exactly destructionTime (0.35 + 0.35 + 0.15 + 0.15). With 2 s,
		// the waits are 0.7, 0.7, 0.3 and 0.3 s, with five flashes in all.
		yield return new WaitForSeconds (destructionTime * 0.35f);
		Utils.Flash(_material, this);
		yield return new WaitForSeconds (destructionTime * 0.35f);
		Utils.Flash(_material, this);
		yield return new WaitForSeconds (destructionTime * 0.15f);
		Utils.Flash(_material, this);
		yield return new WaitForSeconds (destructionTime * 0.15f);
		Utils.Flash(_material, this);
        _animator.SetTrigger("Destroy");
        _tiles.ForEach(t => {
            _tileManager.SetTile(t.X, t.Y, level, VoidTileID);
        });
        // The rebuild runs once, after every tile has been changed.
        _tileManager.Build();
	}

	/// <summary>
	/// Scans from startLevel down to 0 and returns the first level whose tile-type flags are all
	/// contained in type. It returns 0 when no level matches.
	/// </summary>
	int NearTileOfType(TileType type, Vector2 tilePos, int startLevel) {
		Tile tile = _tileManager.GetTile(tilePos);
		for (int levelIndex = startLevel; levelIndex >= 0; levelIndex--) {
			TileType stackedTypes = type & tile.TileProperty [levelIndex].TileType;
			if (stackedTypes == tile.TileProperty [levelIndex].TileType) {
				return levelIndex;
			}
		}
		return 0;
	}
}
