/*
 * Turns a patch of ground into a dug hole when a bomb explodes on one of the four tiles around it.
 * It swaps in a random dug sprite, plays particles and a sound, spawns pooled debris and fires a
 * configurable event. The four tiles are found and the debris pool is created at Start. The dug
 * flag and sprite index are saved, so on load a dug zone gets its sprite back and fires its event
 * again without the effects.
 */
using System;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.SaveSystem;
using CrossingSouls.TileDev;
using UnityEngine;
using UnityEngine.Events;
using VoxelBusters.RuntimeSerialization;

[RuntimeSerializable]
public class DiggingZone : MonoBehaviour, IRuntimeSerializable
{
	[UniqueIdentifier]
	[SerializeField]
	private string _uniqueID;

	public Sprite[] diggedChunk;
	public AudioClip onDigging;
	[Space(20)]
	public UnityEvent unityEvent;
	[Space(20)]
	public Debris[] debris;
	
	private TileManager _tileManager;
	private SpriteRenderer _spriteRenderer;
	private AudioSource _audioSource;
	private ParticleSystem _particleSystem;
	private bool isDigged;
	private int _chunkIndex;
	private Tile _explosionTile;
	private Tile[] _surrondingTiles = new Tile[4];

	private void Awake() 
	{
		SerializedManager.Add(UniqueID, this);

		_spriteRenderer = transform.Find("Sprite").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
		_audioSource = transform.Find("SFX").GetComponent(typeof(AudioSource)) as AudioSource;
		_particleSystem = transform.Find("VFX").GetComponent(typeof(ParticleSystem)) as ParticleSystem;
		_tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;
	}

	private void Start() 
	{
		CachedSurrondingTiles();
		CreatePool(3);	
	}

	/// <summary>
	/// Only the first hit from an attacker tagged Bomb counts, and only if the bomb's position maps
	/// to one of the cached tiles.
	/// </summary>
	private void TakeDamage(AttackInfo attackInfo)
	{
		if (isDigged)
			return;

		if (attackInfo.Attacker.tag != "Bomb")
			return;

		_explosionTile = _tileManager.GetTile(attackInfo.Attacker.CurrentPosition);

		TileManager.DrawTile(_explosionTile, Color.red, 5f);

		if(Array.Exists(_surrondingTiles, (x) => x == _explosionTile))
		{
			isDigged = true;

			// The index is kept so the same sprite can be restored from save data.
			_chunkIndex = UnityEngine.Random.Range(0, diggedChunk.Length);

			_spriteRenderer.sprite = diggedChunk[_chunkIndex];
			_particleSystem.Play();

			_audioSource.Stop(); 
			_audioSource.clip = onDigging;
			_audioSource.Play();

			InstantiateDebris();

			unityEvent.Invoke();
		}
	}

	private void InstantiateDebris() 
	{
		_particleSystem.Play();

		for (int i = 0; i < debris.Length; i++)
		{
			Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(debris[i].gameObject, transform.position, 0);
		}
	}

	private void CreatePool(int num)
	{
		foreach (var debri in debris)
		{
			Singleton<PrefabPoolingManager>.Instance.CreatePool
				(
					debri.gameObject,
					num,
					false
				);
		}
	}

	private void CachedSurrondingTiles() 
	{
		// Tiles are 0.64 units wide, so stepping half a tile down-left and then one tile in each
		// direction samples the 2x2 block around the zone. For example, a zone at (1.0, 1.0)
		// samples points from (0.68, 0.68) to (1.32, 1.32), which gives tiles (1,1), (2,1), (1,2)
		// and (2,2).
		Vector2 squareCenter = transform.position - Vector3.one * 0.32f;
		Vector2 temp;
		int x, y;

		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				temp = new Vector2(squareCenter.x + 0.64f * i, squareCenter.y + 0.64f * j);

				x = Mathf.FloorToInt(temp.x / 0.64f);
				y = Mathf.FloorToInt(temp.y / 0.64f);
					
				TileManager.DrawTile(_tileManager.GetTile(x, y), Color.blue, 5f);
				// Stored row by row: index 0 is bottom-left, 1 bottom-right, 2 top-left and 3
				// top-right.
				_surrondingTiles[j * 2 + i] = _tileManager.GetTile(x, y);
			}
		}	
	}

	#region IRuntimeSerializable Implementation
	public string UniqueID { get { return _uniqueID; } }

	public void WriteSerializationData (RuntimeSerializationInfo _info)
	{
		_info.AddValue <bool> ("_isDigged", isDigged);
		_info.AddValue <int> ("_chunkIndex", _chunkIndex);
	}
	
	public object ReadSerializationData (RuntimeSerializationInfo _info)
	{
		isDigged = _info.GetValue <bool> ("_isDigged");
		_chunkIndex = _info.GetValue <int> ("_chunkIndex");

		if(isDigged)
		{
			_spriteRenderer.sprite = diggedChunk[_chunkIndex];
			unityEvent.Invoke();
		}
		
		return this;
	}
	#endregion
}
