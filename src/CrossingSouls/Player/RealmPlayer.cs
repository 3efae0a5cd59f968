/*
 * Stands for the player within one realm. It holds the CharacterManagers that can be played there,
 * caches the child components they share, and turns stick input into movement and view direction.
 * Each frame it records the last safe floor tile, which Reappear teleports back to. It relays its
 * PlayerWorldPosition level changes as static events. Realm should be set before Init, because
 * each added character is initialized with it. Only the realm and the character list are written
 * for runtime serialization.
 */
namespace CrossingSouls.Player
{
  using VoxelBusters.RuntimeSerialization;
  using System.Collections.Generic;
  using UnityEngine;
  using CrossingSouls.TileDev;

  [RuntimeSerializable(false, false)]
  public class RealmPlayer : MonoBehaviour, IRuntimeSerializable, IRuntimeSerializableActivator
  {
    #region private variables
    /// <summary>
    /// Holds the normalized stick direction set through MovementDirection.
    /// </summary>
    private Vector2 _movementVector;
    private List<CharacterManager> _availableCharacters;
    #endregion


    #region public variables
    // Private components
    public PlayerWorldPosition PlayerWorldPosition { get; private set; }
    public CSRigidbody CSRigidbody { get; private set; }

    // Configuration
    public List<CharacterManager> AvailableCharacters
    {
      get
      {
        return _availableCharacters;
      }
      private set
      {
        _availableCharacters = value;
      }
    }

    // Other settings
    public CharacterManager VisibleCharacter { get; set; }
    public Realms Realm { get; set; }
    public Collider2D InteractiveArea { get; private set; }
    public SpotlightMovement Spotlight { get; private set; }
    public Transform Notification { get; private set; }
    public CircleCollider2D Collider { get; private set; }
    public Vector2 LastViewDirection { get; private set; }
    /// <summary>
    /// The setter stores the normalized value and turns the view only for non-zero input, so the
    /// facing is kept once the stick is released.
    /// </summary>
    public Vector2 MovementDirection
    {
      get
      {
        return _movementVector;
      }
      set
      {
        _movementVector = value.normalized;

        if (value != Vector2.zero)
          LastViewDirection = _movementVector;

        if(GameManager.InputDeviceController.DeviceType == InputProfileController.DeviceTypeEnum.KeyboardMouse)
        {
          // With keyboard and mouse, aiming or attacking faces the cursor instead; this needs
          // VisibleCharacter to be set.
          if(VisibleCharacter.CharacterCombat.State == CharacterCombat.States.Aiming || VisibleCharacter.CharacterCombat.State == CharacterCombat.States.Attacking)
          {
            Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

            LastViewDirection = (mouseWorldPosition - PlayerWorldPosition.CurrentPosition).normalized;
          }
        }
      }
    }
    public LastFloorTile LastFloorTile { get; set; }
    #endregion

    // Events
    public delegate void WorldPositionDelegate(int newLevel);
    /// <summary>
    /// Static events, so subscribers hear level changes from every RealmPlayer instance.
    /// </summary>
    public static event WorldPositionDelegate OnPlayerCurrentLevelChanged;
    public static event WorldPositionDelegate OnPlayerShadowLevelChanged;

    /// <summary>
    /// Relays the PlayerWorldPosition event to the static event, if anything is subscribed.
    /// </summary>
    private void ShadowLevelChangedHandler(int newLevel)
    {
      if (OnPlayerShadowLevelChanged != null)
        OnPlayerShadowLevelChanged(newLevel);
    }

    private void CurrentLevelChangedHandler(int newLevel)
    {
      if (OnPlayerCurrentLevelChanged != null)
        OnPlayerCurrentLevelChanged(newLevel);
    }

    public void Init(List<CharacterConfig> characterConfigList)
    {
      // UniqueID is set even when the config list is null and Init returns early.
      UniqueID = gameObject.name;

      if (characterConfigList == null)
        return;

      // Private components
      PlayerWorldPosition = GetComponent(typeof(PlayerWorldPosition)) as PlayerWorldPosition;
      CSRigidbody = GetComponent(typeof(CSRigidbody)) as CSRigidbody;

      // Expects children named InteractiveArea (with a Notification child) and Spotlight, and a
      // Collider under the shadow transform.
      InteractiveArea = transform.Find("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;
      Notification = InteractiveArea.transform.Find("Notification");
      Spotlight = transform.Find("Spotlight").GetComponent(typeof(SpotlightMovement)) as SpotlightMovement;
      Collider = PlayerWorldPosition.ShadowTransform.Find("Collider").GetComponent(typeof(CircleCollider2D)) as CircleCollider2D;

      // A new player faces down until input or a setter changes it.
      LastViewDirection = Vector2.down;

      LastFloorTile = new LastFloorTile();

      InitCharacters(characterConfigList);

      // Assign events
      PlayerWorldPosition.OnObjectCurrentLevelChanged -= CurrentLevelChangedHandler;
      PlayerWorldPosition.OnObjectCurrentLevelChanged += CurrentLevelChangedHandler;

      PlayerWorldPosition.OnObjectShadowLevelChanged -= ShadowLevelChangedHandler;
      PlayerWorldPosition.OnObjectShadowLevelChanged += ShadowLevelChangedHandler;
    }

    void InitCharacters(List<CharacterConfig> characterConfigList)
    {
      // Replaces any earlier list, so calling Init again starts from no characters.
      AvailableCharacters = new List<CharacterManager>();

      foreach (CharacterConfig characterConfig in characterConfigList)
        AddAvailableCharacter(characterConfig);
    }

    void Update()
    {
      // Movement input is read only while the visible character can act.
      if (CanUpdateMovementVector())
      {
        MovementDirection = GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Vector;
        UpdateLastFloorTile();

        if (MovementDirection != Vector2.zero)
        {
          // Keep notification position
          Vector3 notificationPosition = Notification.position;

          // Rotate interactive area
          float angle = Mathf.Atan2(MovementDirection.normalized.y, MovementDirection.normalized.x) * Mathf.Rad2Deg - 90;
          InteractiveArea.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

          // Mantain notification position but keep same rotation
          Notification.position = notificationPosition;
          Notification.rotation = Quaternion.identity;
        }
      }
    }

    // Public methods
    public bool AddAvailableCharacter(CharacterConfig config)
    {
      // Get character gameobject
      CharacterManager characterManager = transform.FindChild(config.name.ToString()).GetComponent(typeof(CharacterManager)) as CharacterManager;

      // If there is any character, instantiate it
      if (characterManager != null && !AvailableCharacters.Contains(characterManager))
      {
        // The character is found among the children by its config name; one that is already listed
        // is not added again and returns false.
        AvailableCharacters.Add(characterManager);
        characterManager.Init(Realm, config);
        // Sort after every change keeps the list in CharacterManager's own order.
        AvailableCharacters.Sort();

        return true;
      }

      return false;
    }

    public bool RemoveAvailableCharacter(CharacterNames name)
    {
      // Removes every match and reports whether any was removed.
      int removedCharacters = AvailableCharacters.RemoveAll(x => x.CharacterName == name);

      AvailableCharacters.Sort();

      return removedCharacters > 0 ? true : false;
    }

    public CharacterManager GetCharacter(CharacterNames name)
    {
      // Returns null when no character has that name.
      return AvailableCharacters.Find(x => x.CharacterName == name);
    }

    public bool PlayerWantsToMove()
    {
      return MovementDirection != Vector2.zero;
    }

    public void SetLastViewDirection(ViewingDirections direction)
    {
      SetLastViewDirection(Utils.GetViewingDirectionVector(direction));
    }

    public void SetLastViewDirection(Vector2 newViewDirection)
    {
      // Normalized, so any length of input gives a unit facing.
      LastViewDirection = newViewDirection.normalized;
    }

    public void Reappear()
    {
      // In the Duat realm with no safe tile yet, the spot comes from a valid tile around the
      // living characters' last floor tile, on their level.
      if (LastFloorTile.tile == null && Realm == Realms.Duat)
      {
        int soulLevel = Singleton<PlayerManager>.Instance.LivingCharacters.LastFloorTile.level;
        LastFloorTile.tile = TileManager.SelectValidTileArroundOf(Singleton<PlayerManager>.Instance.LivingCharacters.LastFloorTile.tile, soulLevel, CSRigidbody.collisionLayer.value);
        LastFloorTile.level = soulLevel;
      }

      // Teleport player to a safe location
      CSRigidbody.TraslateTo(LastFloorTile.tile.WorldPosition, LastFloorTile.level);
      // The shadow renderer is switched back on after the teleport.
      VisibleCharacter.Parent.PlayerWorldPosition.ShadowRenderer.enabled = true;

      // Blink player
      Utils.Blink(VisibleCharacter.Parent.PlayerWorldPosition.SpriteRenderer, 7, 0.1f, () =>
      {
        // A destroyed VisibleCharacter tests false, so invulnerability is cleared only if it still
        // exists when blinking ends.
        if (VisibleCharacter)
          VisibleCharacter.CharacterDamage.SetInvulnerability(false);
      });
    }
    #region private

    bool CanUpdateMovementVector()
    {
      // Movement needs a visible character that is alive, in its normal damage state and allowed
      // to move, during Playing.
      return VisibleCharacter != null && GameManager.State == GameManager.States.Playing &&
        VisibleCharacter.CharacterHealth.State == CharacterHealth.States.Alive && VisibleCharacter.CharacterDamage.State == CharacterDamage.States.Normal &&
        !VisibleCharacter.CharacterController.MovementForbidden;
    }

    void UpdateLastFloorTile()
    {
      if (CSRigidbody.CurrentTile != null)
      {
        // Calculate player reappear location
        TileType playerCurrentTileType = CSRigidbody.CurrentTile.GetTileType(PlayerWorldPosition.ShadowLevel);
        TileSubtype playerCurrentTileSubtype = CSRigidbody.CurrentTile.GetTileSubtype(PlayerWorldPosition.ShadowLevel);

        // A tile counts as safe only if it is a grounded, non-platform floor tile reached while
        // alive and undamaged.
        bool playerReappearCondition = true;
        playerReappearCondition &= VisibleCharacter != null;
        playerReappearCondition &= playerCurrentTileType == TileType.Floor;
        playerReappearCondition &= playerCurrentTileSubtype != TileSubtype.Platform;
        playerReappearCondition &= VisibleCharacter.CharacterController.State == CSCharacterController.States.Grounded;
        playerReappearCondition &= VisibleCharacter.CharacterHealth.State == CharacterHealth.States.Alive;
        playerReappearCondition &= VisibleCharacter.CharacterDamage.State == CharacterDamage.States.Normal;

        if (playerReappearCondition)
        {
          LastFloorTile.tile = CSRigidbody.CurrentTile;
          // The shadow level is stored, which Reappear later passes to TraslateTo.
          LastFloorTile.level = PlayerWorldPosition.ShadowLevel;
        }
      }
    }
    #endregion


    // Serialization methods
    public string UniqueID { get; private set; }

    /// <summary>
    /// Reuses the realm's existing player rather than making one; Init with an empty list caches
    /// components and clears characters before ReadSerializationData fills them in.
    /// </summary>
    public static object CreateInstance(RuntimeSerializationInfo _info)
    {
      RealmPlayer realmPlayer = PlayerManager.GetRealmPlayer(_info.GetValue<Realms>("_realm", true));

      realmPlayer.Init(new List<CharacterConfig>());

      return realmPlayer;
    }

    public void WriteSerializationData(RuntimeSerializationInfo _info)
    {
      _info.AddValue("_realm", Realm, true);
      // The realm key is what CreateInstance reads back to find the player.
      _info.AddValue("_availableCharacters", _availableCharacters, false);
    }

    public object ReadSerializationData(RuntimeSerializationInfo _info)
    {
      // The character list is replaced as stored, without the Init and Sort that
      // AddAvailableCharacter performs.
      _availableCharacters = _info.GetValue<List<CharacterManager>>("_availableCharacters", false);

      return this;
    }
  }


  #region accesory classes
  public class LastFloorTile
  {
    public Tile tile;
    public int level;

    public LastFloorTile()
    {
      tile = null;
      // A null tile with level -1 means no safe spot has been recorded yet.
      level = -1;
    }

    public LastFloorTile(Tile tile, int level)
    {
      this.tile = tile;
      this.level = level;
    }
  }
  #endregion
}
