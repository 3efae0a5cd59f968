/*
 * Turns a scene object into a square block, one or two tiles per side, that Big Joe can push or
 * pull across the tile map, and that can fall, drop down gaps and break on harmful tiles or hazard
 * hits. Its footprint lives in TileManager: each placement samples a ring of tiles around the
 * block, caches the IDs it will overwrite, stamps wall and top IDs over its center, raises walls
 * beside it, lifts climbing IDs and rebuilds. Each move or destruction first writes the cached IDs
 * back. Pushes are tweened and gated by a cooldown and by CheckIfCanTranslate, and the tile work
 * is redone when the tween completes. Position and shadow level go through runtime serialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.RuntimeSerialization;
using UnityToolbag;
using CrossingSouls.TileDev;
using CrossingSouls.SaveSystem;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;
using CrossingSouls.Player;
using CrossingSouls.Combat;
using CrossingSouls.UI;
using DG.Tweening;

namespace CrossingSouls.HazardsV2
{
	[RuntimeSerializable(false, false)]
	public class PushableObject : CacheBehaviour, IRuntimeSerializable, IInteractuable
	{
		#region Members
		/// <summary>
		/// Extra layer mask bit ORed with collideWith only when checking the tiles the block moves
		/// into.
		/// </summary>
		private const int BoxBlockLayer = 0x02000000;
		protected const int _wallTileID = 51;
		/// <summary>
		/// Tween duration of one push, in seconds; also passed to the push callback.
		/// </summary>
		protected const float PUSHING_TIME = 0.75f;
		protected const float TIME_BETWEEN_PUSHES = 0.2f;

		/// <summary>
		/// The numeric value is the block's side length in tiles, and every grid size below is
		/// derived from it.
		/// </summary>
		public enum PushableType { Single = 1, Double = 2 }
		/// <summary>
		/// Reference counts for walls raised by CreateWalls, keyed by the tile two rows above the
		/// wall. It is static, so overlapping walls from several blocks are cleared only when the
		/// last one releases them.
		/// </summary>
		protected static Dictionary<Tile, int> _dictionary = new Dictionary<Tile, int>();

		[SerializeField] protected PushableType _type;
		public LayerMask collideWith;

		public PushableType Type { get { return _type; } }

		[SerializeField] protected int _topTyleID;
		public int TopTyleID { get { return _topTyleID; } }

		[SerializeField] protected float _gravity;
		public float Gravity { get { return _gravity; } }

		protected Collider2D _interactiveArea;
		public Collider2D InteractiveArea { get { return _interactiveArea; } }

		protected Action OnPushableDestroy = null;

		#region Vfx
		[SerializeField, Header("Vfx")]
		protected GameObject destroyFxPrefab = null;

		#endregion
		#region Sfx
		[SerializeField, Header("Sfx")]
		protected AudioClip pushAudioClip = null;
		[SerializeField] protected AudioClip destroyAudioClip = null;
		#endregion

		[SerializeField, Header("Debris")]
		protected GameObject[] debris = null;

		/// <summary>
		/// (Type+2)x(Type+2) grid stored row-major as [j*(Type+2)+i], with i the column and j the
		/// row. Rows and columns 1..Type are the block's own tiles and the outer ring is its
		/// neighbours.
		/// </summary>
		protected Tile[] _baseTiles;
		/// <summary>
		/// Tile IDs saved at the shadow level for each center tile before the footprint overwrites
		/// them, indexed [(j-1)*Type+(i-1)].
		/// </summary>
		protected int[] _cachedIds;

		/// <summary>
		/// Climbing-layer IDs saved at each center tile, and below that the ones two rows above it;
		/// RestorePreviousTiles writes both back.
		/// </summary>
		protected int[] _climbingIdsInDown;
		protected int[] _climbingTopCached;
		protected Tile _checkingTile;

		protected int _climbingLayer;


		protected bool _beingPushed = false;
		public bool isGrab = false;

		/// <summary>
		/// Seconds since the last push finished. A new push needs at least TIME_BETWEEN_PUSHES.
		/// </summary>
		protected float _timer;

		protected bool _inAir = false;
		protected float _verticalVelocity = 0;
		protected float _verticalVariation = 0;
		protected ObjectWorldPosition _worldPosition;

		protected TileManager _tileManager;
		protected float _tileSize;

		protected Collider2D _playerInside;
		protected bool _isPlayerInside;

		protected AudioSource _audioSource;
		#endregion


		#region IInteractuable implemetation
		public int priority { get; private set; }
		public bool canInteract { get; set; }
		#endregion

		#region Lifetime methods

		protected virtual void Awake()
		{
			// Registers under UniqueID so saved position and level can be matched back to this
			// instance.
			SerializedManager.Add(UniqueID, this);

			_tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;
			_tileSize = Utils.PixelsToUnits(Utils.tileDimension);
			_worldPosition = (ObjectWorldPosition)GetComponent(typeof(ObjectWorldPosition));
			// Both child objects are looked up by name and must exist.
			_interactiveArea = (Collider2D)transform.Find("InteractiveArea").GetComponent(typeof(Collider2D));
			_audioSource = (AudioSource)transform.Find("SFX").GetComponent(typeof(AudioSource));
			// Starting at the full cooldown lets the first push happen at once.
			_timer = TIME_BETWEEN_PUSHES;
			// Single gives 9 base tiles and 1 cache slot; Double gives 16 base tiles and 4 cache
			// slots.
			_baseTiles = new Tile[(((int)Type) + 2) * (((int)Type) + 2)];
			_cachedIds = new int[((int)Type) * ((int)Type)];
			_climbingIdsInDown = new int[((int)Type) * ((int)Type)];
			_climbingTopCached = new int[((int)Type) * ((int)Type)];
		}

		protected virtual void Start()
		{
			// Initial placement: sample tiles, then stamp wall IDs on rows Y and Y+1 (layers level
			// and level+1) and the top ID on row Y+2 (layer level+2).
			UpdateBaseTilesByShadowLevel();
			UpdateCenterMatrix(0, _wallTileID);
			UpdateCenterMatrix(1, _wallTileID);
			UpdateCenterMatrix(2, TopTyleID);

			CreateWalls();
			UpdateClimbingLayer();

			_tileManager.Build();
		}

		protected virtual void OnEnable()
		{
			// Removing first keeps a second enable from subscribing the handler twice.
			_worldPosition.OnTriggerDisable2D -= OnTriggerDisable2D;
			_worldPosition.OnTriggerDisable2D += OnTriggerDisable2D;
		}
		protected virtual void OnDisable()
		{
			_worldPosition.OnTriggerDisable2D -= OnTriggerDisable2D;
			if (this.canInteract && !GameManager.ApplicationIsQuitting)
			{
				HUDController.ActionNotification.HideNotification(this);
			}
		}

		protected virtual void Update()
		{
			if (GameManager.State == GameManager.States.Playing)
			{
				ApplyGravity();
				// Grab and release are only handled while Big Joe is active, the player is inside
				// the area and no tween is running. Releasing Interact ends the push on every such
				// frame.
				if (_isPlayerInside && PlayerManager.Instance.ActiveCharacter.CharacterName == CharacterNames.BigJoe && !_beingPushed)
				{
					if (canInteract && GameManager.InputDeviceController.PlayerInputProfile.Interact.IsPressed)
					{
						((BigJoeController)PlayerManager.Instance.ActiveCharacter.CharacterController).StartPushingObject(this);
						ToggleNotification(false);
						isGrab = true;
					}
					if (!GameManager.InputDeviceController.PlayerInputProfile.Interact.IsPressed)
					{
						((BigJoeController)PlayerManager.Instance.ActiveCharacter.CharacterController).FinishPushingObject();
						isGrab = false;
					}
				}
				// The cooldown only advances after the tween ends, because MoveDistance resets it
				// to zero while _beingPushed is set.
				if (_timer < TIME_BETWEEN_PUSHES && !_beingPushed)
				{
					_timer += Time.deltaTime;
				}
			}
		}
		#endregion

		#region IInteractuable implementation
		public virtual void OnTriggerEnter2D(Collider2D other)
		{
			if (GameManager.State == GameManager.States.Playing)
			{
				if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
				{
					if (PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
					{
						_isPlayerInside = true;
						this.ToggleNotification(true);
					}
				}
			}
		}
		/// <summary>
		/// Re-runs the enter logic every frame, except while the character is in its Special state,
		/// so the inside flag and prompt follow character changes.
		/// </summary>
		public virtual void OnTriggerStay2D(Collider2D other)
		{
			if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea")
				&& PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other
				&& PlayerManager.Instance.ActiveCharacter.CharacterController.State != CSCharacterController.States.Special)
				OnTriggerEnter2D(other);
		}
		public virtual void OnTriggerExit2D(Collider2D other)
		{
			if (GameManager.State == GameManager.States.Playing)
			{
				if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
				{
					if (PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
					{
						_isPlayerInside = false;
						this.ToggleNotification(false);
					}
				}
			}
		}
		/// <summary>
		/// Raised by ObjectWorldPosition; only reacts when the disabled collider is this block's
		/// interactive area.
		/// </summary>
		private void OnTriggerDisable2D(Collider2D collider)
		{
			if (collider == this.InteractiveArea)
			{
				_isPlayerInside = false;
				this.ToggleNotification(false);
			}
		}

		private void ToggleNotification(bool state)
		{
			if (state)
			{
				// Big Joe outside the Special state gets the plain push prompt. Anyone else gets
				// the overload that also passes Big Joe and the Living realm.
				if (PlayerManager.Instance.ActiveCharacter.CharacterName == CharacterNames.BigJoe && PlayerManager.Instance.ActiveCharacter.CharacterController.State != CSCharacterController.States.Special)
					HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Interact, ActionText.Push);
				else
					HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Interact, ActionText.Push, CharacterNames.BigJoe, Realms.Living);
			}
			else
			{
				HUDController.ActionNotification.HideNotification(this);
			}
		}
		#endregion

		#region IRuntimeSerializable implementation

		/// <summary>
		/// The keys "_position" and "level" must match the ones ReadSerializationData reads.
		/// </summary>
		public void WriteSerializationData(RuntimeSerializationInfo _info)
		{
			_info.AddValue("_position", this.transform.position, false);
			_info.AddValue("level", _worldPosition.ShadowLevel, false);
		}

		public object ReadSerializationData(RuntimeSerializationInfo _info)
		{
			this.transform.position = _info.GetValue<Vector3>("_position");
			_worldPosition.ShadowLevel = _info.GetValue<int>("level");
			return this;
		}

		[UniqueIdentifier, SerializeField]
		private string _uniqueID;
		public string UniqueID { get { return this._uniqueID; } }

		#endregion

		#region Common methods
		/// <summary>
		/// x and y are tile offsets. The move is refused during the cooldown, during a running
		/// push, or while every center tile is a gap. The footprint is cleared before the tween
		/// starts, so the block occupies no tiles while it slides.
		/// </summary>
		public virtual void MoveDistance(int x, int y, ViewingDirections pushViewDirection = ViewingDirections.None, Action<ViewingDirections, float> action = null)
		{
			if (_timer < TIME_BETWEEN_PUSHES || _beingPushed || (IsCenterBaseTilesOfType(TileType.Gap)))
				return;

			// An offset of 2 covers the row Y+2 that the top tile and walls are written to.
			if (!IsOutOfGrid(x, y, _worldPosition.ShadowLevel, 2) && CheckIfCanTranslate(x, y, pushViewDirection))
			{
				_timer = 0;
				RestorePreviousTiles();
				transform.DOMove(new Vector3(transform.position.x + _tileSize * x, transform.position.y + _tileSize * y, transform.position.z), PUSHING_TIME)
						 .SetEase(Ease.InSine)
						 .OnStart(() =>
				 {
					 _beingPushed = true;

					 _audioSource.Stop();
					 _audioSource.clip = pushAudioClip;
					 _audioSource.Play();
					 // Lets the caller, such as the pushing character, sync to the direction and
					 // PUSHING_TIME.
					 if (action != null)
						 action(pushViewDirection, PUSHING_TIME);
				 })
				.OnKill(() => { })
				.OnComplete(() =>
				{
					UpdateBaseTilesByShadowLevel();
					// Landing over an all-gap center drops the block to a lower level instead of
					// stamping a footprint.
					if (!IsCenterBaseTilesOfType(TileType.Gap))
					{
						UpdateCenterMatrix(0, _wallTileID);
						UpdateCenterMatrix(1, _wallTileID);
						UpdateCenterMatrix(2, TopTyleID);

						CreateWalls();
						UpdateClimbingLayer();
					}
					else
					{
						RecalculateShadowPosition();
					}
					_tileManager.Build();
					_beingPushed = false;
				}
				);
			}
		}


		/// <summary>
		/// A zero-distance move reruns the restore-and-stamp cycle at the current spot, under the
		/// same guards, before the cooldown is refilled.
		/// </summary>
		public void ResetStatus()
		{
			_isPlayerInside = false;
			ToggleNotification(false);
			MoveDistance(0, 0);
			_timer = TIME_BETWEEN_PUSHES;
		}

		/// <summary>
		/// Only attackers tagged "Hazard" on the block's current level destroy it.
		/// </summary>
		protected virtual void TakeDamage(AttackInfo attackInfo)
		{
			if (attackInfo.Attacker.tag == "Hazard" && attackInfo.Attacker.CurrentLevel == _worldPosition.CurrentLevel)
				Destroy();
		}

		/// <summary>
		/// Visuals and the interactive area are hidden at once. Removal of the object and the
		/// OnPushableDestroy callback come 0.5 s later.
		/// </summary>
		protected virtual void Destroy()
		{
			Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(destroyFxPrefab, _worldPosition.ShadowTransform.position, _worldPosition.ShadowLevel);
			if (debris != null && debris.Length > 0)
			{
				for (int i = 0; i < debris.Length; i++)
				{
					Instantiate(debris[i], _worldPosition.ShadowTransform.position, _worldPosition.ShadowTransform.rotation);
				}
			}

			if (GameManager.InputDeviceController.PlayerInputProfile.Interact.IsPressed)
			{
				ToggleNotification(false);
				BigJoeController bigJoe = PlayerManager.Instance.ActiveCharacter.CharacterController as BigJoeController;
				if (bigJoe != null) bigJoe.FinishPushingObject();
			}
			transform.Find("Sprite").gameObject.SetActive(false);
			transform.Find("InteractiveArea").gameObject.SetActive(false);
			transform.Find("Shadow").gameObject.SetActive(false);

			// Killing the tween keeps its OnComplete from stamping a footprint at the position it
			// was heading to.
			if (_beingPushed)
				transform.DOKill();
			RestorePreviousTiles();

			DOVirtual.DelayedCall(0.5f, () =>
			{
				if (OnPushableDestroy != null)
					OnPushableDestroy();
				Destroy(gameObject);
			});
		}

		/// <summary>
		/// Picks the Type edge tiles the block moves into and rejects the move if any is a wall, a
		/// harmful tile, or a gap at level 0, or holds a solid collider other than the player. When
		/// pulling, it also checks the tile behind the player.
		/// </summary>
		protected virtual bool CheckIfCanTranslate(int x, int y, ViewingDirections pushViewDirection)
		{
			Tile[] baseTilesPerPlayerPos = new Tile[(int)Type];
			Tile playerTile = _tileManager.GetTile(PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowTransform.position);

			// Pulling means the player faces away from the move, e.g. facing Right while x = -1.
			bool isPulling = ((pushViewDirection == ViewingDirections.None || pushViewDirection == ViewingDirections.Up) && y < 0) ||
							   (pushViewDirection == ViewingDirections.Down && y > 0) ||
							   (pushViewDirection == ViewingDirections.Left && x > 0) ||
							   (pushViewDirection == ViewingDirections.Right && x < 0);

			// Horizontal moves only pick tiles when the view is Left or Right. In any other case
			// the first entry stays null and the method returns true with no checks.
			if (Mathf.Abs(x) == 1)
			{
				if (pushViewDirection == ViewingDirections.Right || pushViewDirection == ViewingDirections.Left)
				{
					for (int i = 1; i <= ((int)Type); i++)
					{
						// Column 0 or column Type+1, rows 1..Type. Single pushed right (x = 1)
						// gives index 2 + 1*3 = 5, the right-middle tile.
						int index = x <= 0 ? 0 + i * ((int)Type + 2) : ((int)Type + 1) + i * ((int)Type + 2);
						baseTilesPerPlayerPos[i - 1] = _baseTiles[index];
					}
				}
			}
			else if (pushViewDirection == ViewingDirections.None || pushViewDirection == ViewingDirections.Up || pushViewDirection == ViewingDirections.Down)
			{
				for (int i = 1; i <= ((int)Type); i++)
				{
					// Row 0 or row Type+1, columns 1..Type. Single pushed up (y = 1) gives index
					// 2*3 + 1 = 7, the top-middle tile.
					int index = y <= 0 ? (0 * ((int)Type + 2)) + i : (((int)Type + 1) * ((int)Type + 2)) + i;
					baseTilesPerPlayerPos[i - 1] = _baseTiles[index];
				}
			}

			if (baseTilesPerPlayerPos[0] != null)
			{
				for (int i = 0; i < baseTilesPerPlayerPos.Length; i++)
				{
					TileManager.DrawTile(baseTilesPerPlayerPos[i], Color.blue, 5f);
				}
				// The tile the player steps into when backing away, one step from the player's own
				// tile.
				Tile beingPushedTo = _tileManager.GetTile(playerTile.X + x, playerTile.Y + y);

				if (isPulling)
				{
					TileType beingPushedToType = beingPushedTo.GetTileType(_worldPosition.ShadowLevel);
					if (beingPushedToType == TileType.Wall || (beingPushedToType == TileType.Gap && _worldPosition.ShadowLevel == 0) || beingPushedToType == TileType.Harmful || beingPushedToType == TileType.Gap)
						return false;
				}

				for (int i = 0; i < baseTilesPerPlayerPos.Length; i++)
				{
					TileType type = baseTilesPerPlayerPos[i].GetTileType(_worldPosition.ShadowLevel);
					if (type == TileType.Wall || (type == TileType.Gap && _worldPosition.ShadowLevel == 0) || type == TileType.Harmful)
						return false;
				}

				// Up to four overlaps are reported. The bounds are shrunk by 0.05 so colliders on
				// neighbouring tiles that only touch the edge are not counted.
				Collider2D[] colliders = new Collider2D[4];
				int amount;
				if (isPulling)
				{
					Bounds bounds = beingPushedTo.Bounds;
					bounds.Expand(-0.05f);
					amount = Physics2D.OverlapAreaNonAlloc(bounds.min, bounds.max, colliders, collideWith);
					if (amount > 0)
					{
						for (int i = 0; i < colliders.Length; i++)
						{
							if (colliders[i] && !colliders[i].isTrigger)
							{
								return false;
							}
						}
					}
				}

				int layerMask = BoxBlockLayer;
				Collider2D playerCollider = PlayerManager.Instance.ActiveCharacter.Parent.Collider;
				for (int i = 0; i < baseTilesPerPlayerPos.Length; i++)
				{
					// All four slots are scanned, not just the first `amount`, so hits left from
					// an earlier query must be cleared.
					Array.Clear(colliders, 0, colliders.Length);
					Bounds bounds = baseTilesPerPlayerPos[i].Bounds;
					bounds.Expand(-0.05f);
					amount = Physics2D.OverlapAreaNonAlloc(bounds.min, bounds.max, colliders, (collideWith.value | layerMask));
					if (amount > 0)
					{
						for (int j = 0; j < colliders.Length; j++)
						{
							if (colliders[j] && colliders[j] != playerCollider && !colliders[j].isTrigger)
							{
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Samples the grid from the block's position, stepping one tile per row and column
		/// starting 0.32 units down-left. For center tiles it also caches the IDs that the
		/// footprint and UpdateClimbingLayer will overwrite.
		/// </summary>
		protected virtual void UpdateBaseTilesByShadowLevel()
		{
			Array.Clear(_cachedIds, 0, ((int)Type) * ((int)Type));
			Array.Clear(_baseTiles, 0, (((int)Type) + 2) * (((int)Type) + 2));
			Array.Clear(_climbingIdsInDown, 0, ((int)Type) * ((int)Type));
			for (int i = 0; i < (int)Type + 2; ++i)
			{
				for (int j = 0; j < (int)Type + 2; ++j)
				{
					Vector2 target = new Vector2(this.transform.position.x + (_tileSize * i - 0.32f), this.transform.position.y + (_tileSize * j - 0.32f));
					Tile tile = _tileManager.GetTile(target);

					_baseTiles[j * ((int)Type + 2) + i] = tile;
					if (i >= 1 && i <= (int)Type && j >= 1 && j <= (int)Type)
					{
						_cachedIds[(j - 1) * ((int)Type) + (i - 1)] = _tileManager.GetTile(tile.X, tile.Y).GetID(_worldPosition.ShadowLevel);
						_climbingIdsInDown[(j - 1) * ((int)Type) + (i - 1)] = _tileManager.GetTile(tile.X, tile.Y).GetID(_tileManager.ClimbingLayer());
						// Caches the climbing ID two rows up, where UpdateClimbingLayer moves the
						// lower one.
						_climbingTopCached[(j - 1) * ((int)Type) + (i - 1)] = _tileManager.GetTile(tile.X, tile.Y + 2).GetID(_tileManager.ClimbingLayer());
					}


				}
			}
		}

		/// <summary>
		/// True only when every center tile has the type at the shadow level; for Double, all four.
		/// </summary>
		protected virtual bool IsCenterBaseTilesOfType(TileType type)
		{
			bool val = true;
			for (int i = 1; i <= (int)Type; ++i)
			{
				for (int j = 1; j <= (int)Type; ++j)
				{
					val &= _baseTiles[j * ((int)Type + 2) + i].GetTileType(_worldPosition.ShadowLevel) == type;
				}
			}
			return val;
		}

		/// <summary>
		/// Checks only the ring tiles shifted by (x, y+offset) against the inclusive range
		/// 0..mapSize.
		/// </summary>
		protected virtual bool IsOutOfGrid(int x, int y, int layer, int offset)
		{

			for (int i = 0; i < (int)Type + 2; ++i)
			{
				for (int j = 0; j < (int)Type + 2; ++j)
				{
					if (i >= 1 && i <= (int)Type && j >= 1 && j <= (int)Type)
						continue;
					Tile tile = _baseTiles[j * ((int)Type + 2) + i];
					if (tile.X + x < 0 || tile.X + x > _tileManager.mapSize.x || tile.Y + y + offset < 0 || tile.Y + y + offset > _tileManager.mapSize.y)
					{
						Debug.LogFormat("Tile {0},{1}", tile.X + x, tile.Y + y + offset);
						return true;
					}
				}
			}
			return false;

		}

		/// <summary>
		/// Writes newID on every center tile, at row Y+offset and layer ShadowLevel+offset. With
		/// ShadowLevel 1 and offset 2, it writes row Y+2 on layer 3. A newID of -1 is used to
		/// clear.
		/// </summary>
		protected virtual void UpdateCenterMatrix(int offset, int newID)
		{
			Tile tile;
			int trueLayer = offset + _worldPosition.ShadowLevel;
			for (int i = 1; i <= (int)Type; ++i)
			{
				for (int j = 1; j <= (int)Type; ++j)
				{
					tile = _baseTiles[j * ((int)Type + 2) + i];
					_tileManager.SetTile(tile.X, tile.Y + offset, trueLayer, newID);
				}
			}
		}

		/// <summary>
		/// Undoes the footprint: cached IDs go back on center tiles, ring tiles get their own IDs
		/// rewritten, stamped rows Y+1 and Y+2 are cleared, and walls are released. It must run
		/// before the grid is resampled, because it relies on the old _baseTiles and caches.
		/// </summary>
		protected virtual void RestorePreviousTiles()
		{
			for (int i = 0; i < (int)Type + 2; ++i)
			{
				for (int j = 0; j < (int)Type + 2; ++j)
				{
					Tile tile = _baseTiles[j * ((int)Type + 2) + i];
					if (i >= 1 && i <= (int)Type && j >= 1 && j <= (int)Type)
					{
						_tileManager.SetTile(tile.X, tile.Y, _worldPosition.ShadowLevel, _cachedIds[(j - 1) * ((int)Type) + (i - 1)]);
						_tileManager.SetTile(tile.X, tile.Y + 2, _tileManager.ClimbingLayer(), _climbingTopCached[(j - 1) * ((int)Type) + (i - 1)]);
						_tileManager.SetTile(tile.X, tile.Y, _tileManager.ClimbingLayer(), _climbingIdsInDown[(j - 1) * ((int)Type) + (i - 1)]);
					}
					else
					{
						_tileManager.SetTile(tile.X, tile.Y, _worldPosition.ShadowLevel, tile.GetID(_worldPosition.ShadowLevel));
					}
				}
			}
			UpdateCenterMatrix(1, -1);
			UpdateCenterMatrix(2, -1);
			RestoreWalls();
			_tileManager.Build();

		}

		/// <summary>
		/// For each grid tile that passes CanPutWall, writes a wall two rows up on layer level+2
		/// and counts it in the shared dictionary.
		/// </summary>
		protected virtual void CreateWalls()
		{
			for (int i = 0; i < (int)Type + 2; ++i)
			{
				for (int j = 0; j < (int)Type + 2; ++j)
				{
					Tile firstTile = _baseTiles[j * ((int)Type + 2) + i];
					if (CanPutWall(firstTile))
					{
						Tile tileHelper = _tileManager.GetTile(firstTile.X, firstTile.Y + 2);
						_tileManager.SetTile(firstTile.X, firstTile.Y + 2, _worldPosition.ShadowLevel + 2, _wallTileID);

						if (_dictionary.ContainsKey(tileHelper))
							_dictionary[tileHelper]++;
						else
							_dictionary.Add(tileHelper, 1);
					}
				}
			}
		}

		/// <summary>
		/// Decrements the count for each grid tile's Y+2 key and clears that wall only when the
		/// count drops from 1.
		/// </summary>
		protected virtual void RestoreWalls()
		{
			for (int i = 0; i < (int)Type + 2; ++i)
			{
				for (int j = 0; j < (int)Type + 2; ++j)
				{
					Tile firstTile = _baseTiles[j * ((int)Type + 2) + i];
					Tile tileHelper = _tileManager.GetTile(firstTile.X, firstTile.Y + 2);
					if (_dictionary.ContainsKey(tileHelper))
					{
						if (_dictionary[tileHelper] == 1)
						{
							_dictionary.Remove(tileHelper);
							_tileManager.SetTile(tileHelper.X, tileHelper.Y, _worldPosition.ShadowLevel + 2, -1);
						}
						else
							_dictionary[tileHelper]--;
					}
				}
			}
		}

		/// <summary>
		/// A wall goes up only on a Wall tile with a Wall or Gap above it at level+1 and a Gap two
		/// rows up at level+2.
		/// </summary>
		protected virtual bool CanPutWall(Tile tile)
		{
			TileType currentTileType = tile.GetTileType(_worldPosition.ShadowLevel);
			bool val = currentTileType == TileType.Wall;
			if (val)
			{
				TileType aboveTileType = _tileManager.GetTile(tile.X, tile.Y + 1).GetTileType(_worldPosition.ShadowLevel + 1);
				TileType twoAboveTileType = _tileManager.GetTile(tile.X, tile.Y + 2).GetTileType(_worldPosition.ShadowLevel + 2);

				val &= (aboveTileType == TileType.Wall || aboveTileType == TileType.Gap) && twoAboveTileType == TileType.Gap;
			}

			return val;
		}

		/// <summary>
		/// Moves each cached climbing ID on a center tile up two rows, to the block's top, and
		/// clears the original. Entries of -1 are left alone.
		/// </summary>
		protected void UpdateClimbingLayer()
		{
			for (int i = 0; i < (int)Type + 2; ++i)
			{
				for (int j = 0; j < (int)Type + 2; ++j)
				{
					if (i >= 1 && i <= (int)Type && j >= 1 && j <= (int)Type)
					{
						Tile tile = _baseTiles[j * ((int)Type + 2) + i];
						if (_climbingIdsInDown[(j - 1) * ((int)Type) + (i - 1)] != -1)
						{
							_tileManager.SetTile(tile.X, tile.Y + 2, _tileManager.ClimbingLayer(), _climbingIdsInDown[(j - 1) * ((int)Type) + (i - 1)]);
							_tileManager.SetTile(tile.X, tile.Y, _tileManager.ClimbingLayer(), -1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts from the lower-left center tile and walks one row and one layer down per step
		/// until a Floor or Harmful tile is found. From ShadowLevel 2 with floor on layer 0,
		/// levelsIn is 2, so the root drops two tiles and ShadowLevel becomes 0. If nothing is
		/// found, nothing changes.
		/// </summary>
		protected virtual void RecalculateShadowPosition()
		{
			Tile tile = _baseTiles[((int)Type + 2) + 1];

			for (int i = _worldPosition.ShadowLevel - 1; i >= 0; --i)
			{
				int levelsIn = _worldPosition.ShadowLevel - i;
				tile = _tileManager.GetTile(tile.X, tile.Y - 1);

				if (tile.GetTileType(i) == TileType.Floor || tile.GetTileType(i) == TileType.Harmful)
				{
					// The sprite keeps its world position while the root moves down.
					Vector3 position = _worldPosition.SpriteTransform.position;
					transform.position += Vector3.down * _tileSize * levelsIn;
					_worldPosition.SpriteTransform.position = position;
					_worldPosition.ShadowLevel -= levelsIn;
					break;
				}
			}
		}

		/// <summary>
		/// Runs while SpriteHeight is above zero and lands once it goes below zero, so a falling
		/// block needs a negative Gravity. With Gravity -10 and dt 0.02, velocity drops by 0.2 and
		/// height by 0.004 in the first frame.
		/// </summary>
		protected virtual void ApplyGravity()
		{
			if (_worldPosition.SpriteHeight > 0)
			{
				// A block that starts falling while grabbed releases Big Joe and freezes his
				// movement until it lands.
				if (isGrab)
				{
					PlayerManager.Instance.ActiveCharacter.CharacterController.MovementForbidden = true;
					((BigJoeController)PlayerManager.Instance.ActiveCharacter.CharacterController).FinishPushingObject();
					_interactiveArea.enabled = false;
					isGrab = false;
				}
				_verticalVelocity += Gravity * Time.deltaTime;
				_verticalVariation = _verticalVelocity * Time.deltaTime;
				_worldPosition.SpriteHeight += _verticalVariation;
			}

			if (_worldPosition.SpriteHeight < 0)
			{
				_worldPosition.SpriteHeight = 0;
				_verticalVelocity = 0;
				_verticalVariation = 0;
				// Landing resets the fall and restores player control, then resamples tiles. If
				// every center tile is harmful the block is destroyed; otherwise the footprint is
				// stamped as in Start.
				_worldPosition.CurrentLevel = _worldPosition.ShadowLevel;
				PlayerManager.Instance.ActiveCharacter.CharacterController.MovementForbidden = false;
				_interactiveArea.enabled = true;
				UpdateBaseTilesByShadowLevel();
				if (IsCenterBaseTilesOfType(TileType.Harmful))
				{
					Destroy();
				}
				else
				{
					UpdateCenterMatrix(0, _wallTileID);
					UpdateCenterMatrix(1, _wallTileID);
					UpdateCenterMatrix(2, TopTyleID);

					CreateWalls();
					UpdateClimbingLayer();
					_tileManager.Build();
				}
			}
		}
		#endregion Common methods
	}
}
