/*
 * Keeps the player's two character groups, one for the living realm and one for the Duat realm,
 * and tracks which character is under control. Update polls input to cycle characters or toggle
 * realms, with state checks first. Every change of ActiveCharacter goes through its setter, which
 * calls HandleSwapLogic to decide visibility, freezing and the linked body before notifying
 * listeners and the HUD. Realm changes from RealmManager and deaths from CharacterHealth update
 * the shared fields _currentConectedCharacter, _lastGhost and the two indices. Init must run
 * before SetActive has any effect, and saved state restores the active character from the living
 * group.
 */
using System;
using CrossingSouls.HUD;
using VoxelBusters.RuntimeSerialization;
using UnityEngine;
using CrossingSouls.TileDev;
using Com.LuisPedroFonseca.ProCamera2D;

namespace CrossingSouls.Player
{
	[RuntimeSerializable, Prefab("Characters/Player/PlayerManager", true, true)]
	public class PlayerManager : Singleton<PlayerManager>, IRuntimeSerializable
	{
		/// <summary>
		/// Set to true only at the end of ApplyConfig; until then SetActive does nothing.
		/// </summary>
		private bool _playerConfigured = false;
		/// <summary>
		/// Path Resource/Charaters/Player/{Realm/Characters.{Caharcter}}
		/// </summary>
		private RealmPlayer _livingCharacters;
		public RealmPlayer LivingCharacters => _livingCharacters;

		private RealmPlayer _duatCharacters;
		public RealmPlayer DuatCharacters => _duatCharacters;

		/// <summary>
		/// ApplyConfig writes this field directly, bypassing the setter, so no swap logic, event or
		/// HUD change runs at startup.
		/// </summary>
		private CharacterManager _activeCharacter;
		public CharacterManager ActiveCharacter
		{
			get => _activeCharacter;
			// Acts only on a different, non-null value. HandleSwapLogic may return another
			// character than the one requested, such as the last ghost or the linked living body,
			// so its return value is what gets stored. It runs while _activeCharacter still holds
			// the previous character, which it reads to pick a branch.
			set
			{
				if (_activeCharacter != value)
				{
					// The controller state of the outgoing character is reset only when the new
					// character belongs to the other realm.
					if (_activeCharacter != null && _activeCharacter.Parent.Realm != value.Parent.Realm)
						_activeCharacter.CharacterController.ResetControllerStatus();
					_activeCharacter = HandleSwapLogic(value);
					_activeCharacter.Parent.PlayerWorldPosition.UpdateSpriteTransform(_activeCharacter.transform.Find("Sprite"));
					OnActiveCharacterChanged?.Invoke(_activeCharacter);
					HUDController.PlayersHUD.ChangeHUDCharacter(_activeCharacter);
				}
			}
		}

		public static event Action<CharacterManager> OnActiveCharacterChanged;

		/// <summary>
		/// Both the health component must be enabled and its state must be Alive; Exhausted counts
		/// as not alive here.
		/// </summary>
		public static bool PlayerIsAlive => Instance.ActiveCharacter.CharacterHealth.isActiveAndEnabled &&
			Instance.ActiveCharacter.CharacterHealth.State == CharacterHealth.States.Alive;

		/// <summary>
		/// Gates only the living-cycle input in Update; the event fires only on a real change.
		/// </summary>
		private bool _canSwitchLivings = true;
		public bool CanSwitchLivings
		{
			get => _canSwitchLivings;
			set
			{
				if (_canSwitchLivings != value)
				{
					_canSwitchLivings = value;
					OnCanSwitchChanged?.Invoke(Realms.Living, _canSwitchLivings);
				}
			}
		}

		/// <summary>
		/// When false, pressing the Duat button plays the blocked clip instead of switching.
		/// </summary>
		private bool _canSwitchDuats = true;
		public bool CanSwitchDuats
		{
			get => _canSwitchDuats;
			set
			{
				if (_canSwitchDuats != value)
				{
					_canSwitchDuats = value;
					OnCanSwitchChanged?.Invoke(Realms.Duat, _canSwitchDuats);
				}
			}
		}

		/// <summary>
		/// Required by CanSwitchRealm, so without it no realm toggle goes through.
		/// </summary>
		private bool _hasDuatStone = true;
		public bool HasDuatStone
		{
			get => _hasDuatStone;
			set
			{
				if (_hasDuatStone != value)
				{
					_hasDuatStone = value;
					OnHasDuatStoneChanged?.Invoke(_hasDuatStone);
				}
			}
		}
		public static event Action<bool> OnHasDuatStoneChanged;
		public static event Action<Realms, bool> OnCanSwitchChanged;
		public static event Action OnPlayerManagerDisabled;

		public static event Action OnPlayerManagerEnabled;

		/// <summary>
		/// Cycling only ever adds one to these, and ChangeCharacter passes them through
		/// Utils.Modulo with the list count before indexing.
		/// </summary>
		private int _indexLiving = 0;
		private int _indexDuat = 0;
		/// <summary>
		/// Cleared while a swap or toggle runs and restored right after, so any code that reads it
		/// during that synchronous work sees false.
		/// </summary>
		private bool _swapCharacterLatch = true;

		/// <summary>
		/// The living body left behind while the player controls a Duat character; it is the body
		/// returned to on leaving Duat.
		/// </summary>
		private CharacterManager _currentConectedCharacter = null;
		/// <summary>
		/// The Duat character last shown; reused when re-entering Duat while the Duat group is
		/// still active.
		/// </summary>
		private CharacterManager _lastGhost = null;

		public static event Action<CharacterManager> OnCharacterSwaped;
		public static event Action<CharacterManager> OnBeforeCharacterSwaped;
		public static event Action<CharacterManager> OnAfterCharacterSwapedToDuat;
		public static event Action<CharacterManager> OnAfterCharacterSwapedToAlive;

		/// <summary>
		/// The events are static, so handlers stay registered past this object's life unless
		/// OnDestroy removes them; removing before adding keeps one registration.
		/// </summary>
		private void Awake()
		{
			RealmManager.OnRealmChanged -= RealmChangedHandler;
			RealmManager.OnRealmChanged += RealmChangedHandler;
			CharacterHealth.OnCharacterDeath -= OnCharacterDeath;
			CharacterHealth.OnCharacterDeath += OnCharacterDeath;
		}

		private void OnDestroy()
		{
			RealmManager.OnRealmChanged -= RealmChangedHandler;
			CharacterHealth.OnCharacterDeath -= OnCharacterDeath;
		}

		/// <summary>
		/// Handles three inputs in order: living cycle, Duat character, realm toggle.
		/// </summary>
		private void Update()
		{
			if (_canSwitchLivings && _swapCharacterLatch && GameManager.InputDeviceController.PlayerInputProfile.LivingPlayer.WasPressed && CanSwitchCharacter())
			{
				_swapCharacterLatch = false;
				ActiveCharacter = ChangeNextLivingCharacter();
				_swapCharacterLatch = true;
			}
			// CanSwitchCharacter is also required here, so the Duat button needs another living
			// character with health above zero. From the living realm the realm is toggled first
			// so that HandleSwapLogic, which branches on RealmManager.ActiveRealm, can see Duat
			// when the setter runs.
			if (_swapCharacterLatch && GameManager.InputDeviceController.PlayerInputProfile.DuatPlayer.WasPressed && CanSwitchCharacter())
			{
				if (_canSwitchDuats) {
					_swapCharacterLatch = false;
					if (_duatCharacters.AvailableCharacters.Count > 0 &&
						GameManager.RealmManager.isLivingRealm && CanSwitchRealm()) {
						GameManager.RealmManager.ToggleRealm();
						ActiveCharacter = ChangeCharacter (_duatCharacters.AvailableCharacters, _indexDuat);
					} else
					if (GameManager.RealmManager.isDuatRealm)
						if (_duatCharacters.AvailableCharacters.Count > 0) {
							ActiveCharacter = ChangeNextDuatCharacter();
						}
					_swapCharacterLatch = true;
				} else {
					GameManager.RealmManager.DuatCamera.PlayDuatBloquedClip ();
				}
			}
			// A plain toggle with no character change; RealmChangedHandler handles the rest.
			if (_swapCharacterLatch && GameManager.InputDeviceController.PlayerInputProfile.ToggleDUAT.WasPressed)
			{
                if (CanSwitchRealm()) {
                    _swapCharacterLatch = false;
                    GameManager.RealmManager.ToggleRealm();
                    _swapCharacterLatch = true;
                } else {
                    GameManager.RealmManager.DuatCamera.PlayDuatBloquedClip ();
                }
			}
		}

		/// <summary>
		/// All conditions must hold: grounded or resting, combat idle, damage normal, health Alive
		/// or Exhausted, and at least one other living character with health left.
		/// </summary>
		private bool CanSwitchCharacter()
		{
			bool ret = true;
			ret &= ActiveCharacter != null;
			ret &= GameManager.State == GameManager.States.Playing;
			ret &= (ActiveCharacter.CharacterController.State == CSCharacterController.States.Grounded ||
					ActiveCharacter.CharacterController.State == CSCharacterController.States.Resting);
			ret &= ActiveCharacter.CharacterCombat.State == CharacterCombat.States.Idle;
			ret &= ActiveCharacter.CharacterDamage.State == CharacterDamage.States.Normal;
			ret &= (ActiveCharacter.CharacterHealth.State == CharacterHealth.States.Alive ||
					ActiveCharacter.CharacterHealth.State == CharacterHealth.States.Exhausted);
			ret &= HasMoreAliveCharacters(ActiveCharacter);
			return ret;
		}

		/// <summary>
		/// Skips only the current character's slot. Example: living list A, B, C, current B, A at 0
		/// health and C at 10 gives true. If current is not in the living list, IndexOf gives -1
		/// and every living character is checked.
		/// </summary>
		private bool HasMoreAliveCharacters(CharacterManager current)
		{
			bool value = false;
			int indexOf = LivingCharacters.AvailableCharacters.IndexOf(current);
			for (int i = 0; i < LivingCharacters.AvailableCharacters.Count; i++)
			{
				if (i == indexOf) continue;
				if (LivingCharacters.AvailableCharacters[i].CharacterHealth.CurrentHealth > 0)
				{
					value = true;
					break;
				}
			}
			return value;
		}

		/// <summary>
		/// Stricter on health than CanSwitchCharacter (Exhausted is refused) and adds the Duat
		/// stone and RealmManager.canSwitchRealm, but has no check on other living characters.
		/// </summary>
		private bool CanSwitchRealm()
		{
			bool ret = true;
			ret &= GameManager.RealmManager.canSwitchRealm;
			ret &= HasDuatStone;
			ret &= GameManager.State == GameManager.States.Playing;
			ret &= ActiveCharacter != null;
            ret &= (ActiveCharacter.CharacterController.State == CSCharacterController.States.Grounded ||
                    ActiveCharacter.CharacterController.State == CSCharacterController.States.Resting);
            ret &= ActiveCharacter.CharacterCombat.State == CharacterCombat.States.Idle;
			ret &= ActiveCharacter.CharacterHealth.State == CharacterHealth.States.Alive;
			ret &= ActiveCharacter.CharacterDamage.State == CharacterDamage.States.Normal;
			return ret;
		}

		/// <summary> Retorna un valor tipo bool si el activeCharacter esta del Realms.Duat.</summary>
		public static bool IsActiveCharacterFromDuat() { return Instance.ActiveCharacter.Parent.Realm == Realms.Duat; }
		/// <summary> Retorna un valor tipo bool si el activeCharacter esta del Realms.Living.</summary>
		public static bool IsActiveCharacterFromAlive() { return Instance.ActiveCharacter.Parent.Realm == Realms.Living; }
		/// <summary> Retorna el Realm de activeCharacter </summary>
		public static Realms ActiveCharacterRealm() { return Instance.ActiveCharacter.Parent.Realm; }
        /// <summary>
        /// Any realm other than Living maps to the Duat group; GetCharacterManager follows the same
        /// rule.
        /// </summary>
        public static RealmPlayer GetRealmPlayer(Realms realm) { return (realm == Realms.Living) ? Instance.LivingCharacters : Instance.DuatCharacters; }
        public static CharacterManager GetCharacterManager(Realms realm, CharacterNames name)
        {
	        return (realm == Realms.Living) ? Instance.LivingCharacters.GetCharacter(name) : Instance.DuatCharacters.GetCharacter(name);
        }

        /// <summary>
        /// The two blocks are evaluated one after the other. The first applies when the active
        /// character is living or the dead one is the linked body: it returns from Duat if needed,
        /// resets every character's health, plays Reappear on the active character and moves it to
        /// the dead character's last floor tile. The second runs if the active character is then
        /// from Duat and gives the dead character half health before toggling back.
        /// </summary>
        public void CharacterHasDead(CharacterManager character, Action action = null)
		{
			if (IsActiveCharacterFromAlive() || character == _currentConectedCharacter)
			{
				if (character == _currentConectedCharacter)
				{
					GameManager.RealmManager.ToggleRealm();//Regresa el Alma hacia el cuerpo principal.
				}
				_livingCharacters.AvailableCharacters.ForEach(x => x.CharacterHealth.ResetHealthStatus());
				_duatCharacters.AvailableCharacters.ForEach(x => x.CharacterHealth.ResetHealthStatus());

                ActiveCharacter.CharacterAnimation.Animator.SetTrigger("Reappear");

                var floorTile = character.Parent.LastFloorTile;
                MovePlayerAndCameraTo(floorTile.tile.WorldPosition, floorTile.level);
			}

			if (IsActiveCharacterFromDuat())
			{
				character.CharacterHealth.UpdateHealth(50f / 100f);
				GameManager.RealmManager.ToggleRealm();//Regresa el Alma hacia el cuerpo principal.
			}
		}

		/// <summary>
		/// Teleports the active character's group through its rigidbody, snaps the camera to the
		/// sprite and adds the sprite as a camera target.
		/// </summary>
		public static void MovePlayerAndCameraTo(Vector2 pos, int level)
		{
            Instance.ActiveCharacter.Parent.CSRigidbody.TraslateTo(pos,level);
            ProCamera2D.Instance.MoveCameraInstantlyToPosition(Instance.ActiveCharacter.Parent.PlayerWorldPosition.SpriteTransform.position);
            ProCamera2D.Instance.AddCameraTarget(Instance.ActiveCharacter.Parent.PlayerWorldPosition.SpriteTransform, 1f, 1f, 0f);
        }

		/// <summary>
		/// Oculta el Personaje del Plano Duat o Fantasma.
		/// </summary>
		public void HideDuatCharacter()
		{
			// Acts only when living characters remain and a ghost is shown; it unfreezes and hides
			// the ghost, hides the Duat group and resets the Duat index.
			if (LivingCharacters.AvailableCharacters.Count > 0 && _lastGhost != null)
			{
				_lastGhost.Freeze(false);
				_lastGhost.gameObject.SetActive(false);
				DuatCharacters.gameObject.SetActive(false);
				DuatCharacters.VisibleCharacter = null;
				_lastGhost = null;
				_indexDuat = 0;
				HUDController.PlayersHUD.Repaint(this);
				HUDController.PlayersHUD.DuatModule.Hide();
			}
		}

		/// <summary>
		/// No effect before Init has finished or when the state is unchanged; the events fire after
		/// the object's active state has changed.
		/// </summary>
		public static void SetActive(bool state)
		{
			if (Instance._playerConfigured && Instance.gameObject.activeInHierarchy != state)
			{
				Instance.gameObject.SetActive(state);
				if (state)
					OnPlayerManagerEnabled?.Invoke();
				else
					OnPlayerManagerDisabled?.Invoke();
			}
		}

		/// <summary>
		/// Enum.Parse throws ArgumentException on an unknown name, and ArgumentNullException, a
		/// subclass, on null, so both are logged and the method returns. The skill is looked up as
		/// a public field on the character's runtime type and must accept a bool.
		/// </summary>
		public void SetCharacterSkills(string realm, string name, string skill, bool newValue)
		{
			CharacterManager character;
			CharacterNames aName;
			Realms aRealm;

			try
			{
				aName = (CharacterNames) Enum.Parse(typeof(CharacterNames), name);
				aRealm = (Realms)Enum.Parse(typeof(Realms), realm);
			}
			catch (ArgumentException e)
			{
				Debug.LogErrorFormat("PlayerManager Error (0x00003): The CharacterName or the Realm parse is null, the original strings was: Realm: {0}, CharacterName: {1}", realm, name);
				return;
			}

			if (aRealm == Realms.Living) character = _livingCharacters.GetCharacter(aName);
			else character = _duatCharacters.GetCharacter(aName);

			if (character != null)
			{
				var prop = character.GetType().GetField(skill);
				if (prop != null)
				{
					prop.SetValue(character, newValue);
				}
				else
				{
					Debug.LogErrorFormat("PlayerManager Error (0x00005): No se encontro la propiedad {0}, asegurese que es [canAttack, canComboAttack, canSpecialAttack, canSpecialMove]", skill);
				}
			}
			else
			{
				Debug.LogErrorFormat("PlayerManager Error (0x00004): CharacterManager es null, debido que no se encontro en el RealmPlayer de {0}", aRealm);
			}
		}

		/// <summary>
		/// Agrega o Quita un personaje a la lista de diponibles.
		/// <para>Se agrega para poder seleccionarlo, y se quita para irlo bloqueando conforme avanzas la historia.</para>
		/// </summary>
		/// <param name="name"> Nombre del personaje a agregar </param>
		public void AddAvailableCharacter(string realm, string name)
		{
			CharacterNames aName;
			Realms aRealm;

			try
			{
				aName = (CharacterNames) Enum.Parse(typeof(CharacterNames), name);
				aRealm = (Realms)Enum.Parse(typeof(Realms), realm);
			}
			catch (ArgumentException e)
			{
				Debug.LogErrorFormat("PlayerManager Error (0x00002): The CharacterName or the Realm parse is null, the original strings was: Realm: {0}, CharacterName: {1}", realm, name);
				return;
			}
			
			// On the living side the index is recomputed only when something was added, from the
			// active character's position; a Duat active character gives -1. A character added to
			// Duat is first removed from the living list, so it never sits in both.
			if (aRealm == Realms.Living)
			{
				if (_livingCharacters.AddAvailableCharacter(new CharacterConfig(aName, true, true, true)))
				{
					_indexLiving = _livingCharacters.AvailableCharacters.IndexOf(ActiveCharacter);
				}
			}
			else
			{
				RemoveAvailableCharacter("Living", name);
				_duatCharacters.AddAvailableCharacter(new CharacterConfig(aName, true, true, true));
			}
			HUDController.PlayersHUD.Repaint(this);
		}

		/// <summary>
		/// Quita un personaje a la lista de diponibles
		/// </summary>
		/// <param name="name"> Nombre del personaje a quitar </param>
		public void RemoveAvailableCharacter(string realm, string name)
		{
			CharacterNames aName;
			Realms aRealm;

			try
			{
				aName = (CharacterNames) Enum.Parse(typeof(CharacterNames), name);
				aRealm = (Realms)Enum.Parse(typeof(Realms), realm);
			}
			catch (ArgumentException e)
			{
				Debug.LogErrorFormat("PlayerManager Error (0x00003): The CharacterName or the Realm parse is null, the original strings was: Realm: {0}, CharacterName: {1}", realm, name);
				return;
			}
			
			// Emptying the living list also disables the living group's object. Removal from Duat
			// ignores the result.
			if (aRealm == Realms.Living)
			{
				if (_livingCharacters.RemoveAvailableCharacter(aName))
				{
					_indexLiving = _livingCharacters.AvailableCharacters.IndexOf(ActiveCharacter);
					if (_livingCharacters.AvailableCharacters.Count == 0)
					{
						_livingCharacters.gameObject.SetActive(false);//No crear corrutinas enormos en OnDisable, mejor movimos al Mundo de Duat
					}
				}
			}
			else
			{
				_duatCharacters.RemoveAvailableCharacter(aName);
			}
			HUDController.PlayersHUD.Repaint(this);
		}

		/// <summary>
		/// Resets every available character in both groups, regardless of realm or state.
		/// </summary>
		public void RestoreAllCharactersHealth()
		{
			foreach(CharacterManager character in LivingCharacters.AvailableCharacters)
			{
				character.CharacterHealth.ResetHealthStatus();
			}
			foreach(CharacterManager character in DuatCharacters.AvailableCharacters)
			{
				character.CharacterHealth.ResetHealthStatus();
			}
		}

		/// <summary>
		/// Selecciona el personaje indicado
		/// </summary>
		public void SelectCharacter(Realms realm, CharacterNames character)
		{
			// A living character is always applied; a Duat character only while the realm is Duat,
			// otherwise it is ignored silently. The index is synced before the setter so later
			// cycling continues from it. The error is logged only when no character was found.
			CharacterManager ret = null;
			switch (realm)
			{
				case Realms.Living:
					ret = _livingCharacters.AvailableCharacters.Find(t => t.CharacterName == character);
					if (ret != null)
					{
						_indexLiving = _livingCharacters.AvailableCharacters.IndexOf(ret);
						ActiveCharacter = ret;
					}
					break;
				case Realms.Duat:
					ret = _duatCharacters.AvailableCharacters.Find(t => t.CharacterName == character);
					if (ret != null && GameManager.RealmManager.isDuatRealm)
					{
						_indexDuat = _duatCharacters.AvailableCharacters.IndexOf(ret);
						ActiveCharacter = ret;
					}
					break;
			}
			if (ret == null)
			{
				Debug.LogError("PlayerManager.SelectCharacter: Has intentado selecionar a un Character que no existe aun.");
			}
		}

		/// <summary>
		/// The stored index is incremented and used at once. Example: index 1 with two characters
		/// becomes 2, and Utils.Modulo is applied to it before indexing.
		/// </summary>
		private CharacterManager ChangeNextLivingCharacter()
		{
			return ChangeCharacter(_livingCharacters.AvailableCharacters, _indexLiving = _indexLiving + 1);
		}

		private CharacterManager ChangeNextDuatCharacter()
		{
			return ChangeCharacter(_duatCharacters.AvailableCharacters, _indexDuat = _indexDuat + 1);
		}

		/// <summary>
		/// The Duat callers check that the list is not empty before calling.
		/// </summary>
		private CharacterManager ChangeCharacter(System.Collections.Generic.List<CharacterManager> characters, int index)
		{
			int mod = Utils.Modulo(index, characters.Count);
			var ret = characters[mod];
			return ret;
		}

		private CharacterManager HandleSwapLogic(CharacterManager value)
		{
			// In the living realm this is a plain swap. In Duat the branch depends on the outgoing
			// character's realm and the target's realm.
			var aRealm = GameManager.RealmManager.ActiveRealm;
			switch (aRealm)
			{
				case Realms.Living:
				{
					ChangeCurrentCharacter(value);
					LivingCharacters.VisibleCharacter = value;
				}
					break;
				case Realms.Duat:
				{
					switch (ActiveCharacter.Parent.Realm)
					{
						case Realms.Living:
						{
							// Entering Duat from a living body: if the Duat group is hidden it is
							// placed on a valid tile around the living player (only while
							// Playing), shown, and the first Duat character is used whatever was
							// requested; otherwise the last ghost is resumed.
							if (IsCharacterFrom(value, Realms.Duat))
							{
								var wRealm = _duatCharacters.gameObject.activeInHierarchy;
								if (!wRealm)
								{
									if (GameManager.State == GameManager.States.Playing)
									{
										var playerWP = _livingCharacters.PlayerWorldPosition;
										var posicion = TileManager.SelectValidTileArroundOf(playerWP.CurrentPosition, playerWP.ShadowLevel, (int)_livingCharacters.CSRigidbody.collisionLayer).WorldPosition;
										_duatCharacters.CSRigidbody.TraslateTo(posicion, _livingCharacters.PlayerWorldPosition.ShadowLevel);
									}
									_duatCharacters.gameObject.SetActive(true);
									_indexDuat = 0;
									value = ChangeCharacter(_duatCharacters.AvailableCharacters, _indexDuat);
									_lastGhost = value;
									value.gameObject.SetActive(true);
									value.Freeze(false);
								} 
								else 
								{
									value = _lastGhost;
									value.Freeze(false);
									_indexDuat = _duatCharacters.AvailableCharacters.IndexOf(value);
								}
								// The living body stays frozen in place and is recorded as the
								// linked body the ghost returns to.
								ActiveCharacter.Freeze(true);
								_currentConectedCharacter = ActiveCharacter;
								DuatCharacters.VisibleCharacter = value;
							}
							else
							{
								// A living character picked while the realm is Duat but the active
								// one is still living becomes the new linked body.
								ChangeCurrentCharacter(value);
								_currentConectedCharacter = value;
								LivingCharacters.VisibleCharacter = value;
							}
						}
							break;
						case Realms.Duat:
						{
							if (IsCharacterFrom(value, Realms.Duat))
							{
								ChangeCurrentCharacter(value);
								_lastGhost = value;
								DuatCharacters.VisibleCharacter = value;
							}
							else
							{
								// Leaving a ghost for the living side always returns the linked
								// body, not the requested value; the ghost is frozen and kept as
								// _lastGhost.
								ActiveCharacter.Freeze(true);
								_lastGhost = ActiveCharacter;
								value = _currentConectedCharacter;
								value.Freeze(false);
								_indexLiving = _livingCharacters.AvailableCharacters.IndexOf(value);
								LivingCharacters.VisibleCharacter = value;
							}
						}
							break;
					}
				}
					break;
			}
			return value;
		}

		private bool IsCharacterFrom(CharacterManager character, Realms realm) { return character.Parent.Realm == realm; }

		/// <summary>
		/// The outgoing character is unfrozen as well as hidden so it is not still frozen when
		/// shown again.
		/// </summary>
		private void ChangeCurrentCharacter(CharacterManager ret)
		{
			if (_activeCharacter != null)
			{
				_activeCharacter.gameObject.SetActive(false);
				_activeCharacter.Freeze(false);
			}
			ret.gameObject.SetActive(true);
			ret.Freeze(false);
		}

		/// <summary>
		/// Unity's bool conversion treats a null or destroyed config as false; then only an error
		/// is logged and the manager stays unconfigured.
		/// </summary>
		public void Init(PlayerManagerConfig config)
		{
			UniqueID = gameObject.name;
			if (config)
			{
				ApplyConfig(config);
			}
			else
			{
				Debug.LogError("PlayerManager.Init: PlayerManagerConfig es nulo");
			}
		}

		/// <summary>
		/// The manager disables itself first and is shown only by a later SetActive(true). Flags
		/// are written to fields, so no change events fire. Existing groups are reused by hiding
		/// their characters and reinitializing; otherwise each is instantiated from the same
		/// resource and given its realm. config.livingCharacters must have at least one entry,
		/// since its first becomes the active character.
		/// </summary>
		private void ApplyConfig(PlayerManagerConfig config)
		{
			gameObject.SetActive(false);
			_indexDuat = _indexLiving = 0;
			_currentConectedCharacter = _lastGhost = null;
			transform.position = new Vector3(-10, -10, 0);
			_hasDuatStone = config.hasDuatStone;
			_canSwitchLivings = config.canSwitch;
			if (_livingCharacters != null)
			{
				_livingCharacters.AvailableCharacters.ForEach(x => x.gameObject.SetActive(false));
				_livingCharacters.Init(config.livingCharacters);
			}
			else
			{
				_livingCharacters = Instantiate(Resources.Load("Characters/Player/Characters", typeof(RealmPlayer))) as RealmPlayer;
				_livingCharacters.Realm = Realms.Living;
				_livingCharacters.gameObject.name = "LivingCharacter";
				_livingCharacters.gameObject.transform.SetParent(transform);
				_livingCharacters.transform.localPosition = Vector3.zero;
				_livingCharacters.Init(config.livingCharacters);
			}

			if (_duatCharacters != null)
			{
				_duatCharacters.AvailableCharacters.ForEach(x => x.gameObject.SetActive(false));
				_duatCharacters.Init(config.duatCharacters);
			}
			else
			{
				_duatCharacters = Instantiate(Resources.Load("Characters/Player/Characters", typeof(RealmPlayer))) as RealmPlayer;
				_duatCharacters.Realm = Realms.Duat;
				_duatCharacters.gameObject.name = "DuatCharacters";
				_duatCharacters.gameObject.transform.SetParent(transform);
				_duatCharacters.transform.localPosition = Vector3.zero;
				_duatCharacters.Init(config.duatCharacters);
			}

			_activeCharacter = _livingCharacters.GetCharacter(config.livingCharacters[0].name);
			_activeCharacter.Parent.PlayerWorldPosition.UpdateSpriteTransform(_activeCharacter.transform.Find("Sprite"));
			_activeCharacter.gameObject.SetActive(true);
			_livingCharacters.VisibleCharacter = _activeCharacter;
			_livingCharacters.gameObject.SetActive(true);

			HUDController.PlayersHUD.Init(this);

			_playerConfigured = true;
		}

		/// <summary>
		/// Entering Duat records the active character as the linked body. Returning to living
		/// restores it through the setter if a ghost was active, then unfreezes and hides the ghost
		/// and the Duat group and clears all Duat tracking.
		/// </summary>
		private void RealmChangedHandler(Realms newRealm)
		{
			switch (newRealm)
			{
				case Realms.Duat:
				{
					_currentConectedCharacter = ActiveCharacter;
				}
					break;
				case Realms.Living:
				{
					if (IsCharacterFrom(ActiveCharacter, Realms.Duat))
					{
						ActiveCharacter = _currentConectedCharacter;
						ActiveCharacter.Freeze(false);
						_lastGhost.Freeze(false);
						_lastGhost.gameObject.SetActive(false);
						DuatCharacters.gameObject.SetActive(false);
					}
					else
					{
						if (_lastGhost != null)
						{
							_lastGhost.Freeze(false);
							_lastGhost.gameObject.SetActive(false);
							DuatCharacters.gameObject.SetActive(false);
						}
					}
					_lastGhost = null;
					_currentConectedCharacter = null;
					DuatCharacters.VisibleCharacter = null;
					_indexDuat = 0;
				}
					break;
			}
			HUDController.PlayersHUD.Repaint(this);
		}

		/// <summary>
		/// Only Duat deaths are handled: the ghost gets half health and the realm toggles back.
		/// </summary>
		private void OnCharacterDeath(CharacterManager character)
		{
			if (character.Parent.Realm == Realms.Duat)
			{
				character.CharacterHealth.UpdateHealth(50f / 100f);
				GameManager.RealmManager.ToggleRealm();//Regresa el Alma hacia el cuerpo principal.
			}
		}

		#region IRuntimeSerializable Methods

		/// <summary>
		/// When the active character is from Duat, the linked body's name is saved instead, so
		/// loading always resumes on the living side.
		/// </summary>
		public void WriteSerializationData(RuntimeSerializationInfo _info)
		{
			_info.AddValue<RealmPlayer>("_livingCharacters", _livingCharacters);
			_info.AddValue<RealmPlayer>("_duatCharacters", _duatCharacters);
			//Soporta en caso de cerrar whila en Duat y la combinacion de isActiveCharacterFromDuat sin _currentConectedCharacter null.
			_info.AddValue<CharacterNames>("_activeCharacter", (!IsActiveCharacterFromDuat()) ? ActiveCharacter.CharacterName : _currentConectedCharacter.CharacterName);
			_info.AddValue<bool>("_canSwitchLivings", _canSwitchLivings);
			_info.AddValue<bool>("_canSwitchDuats", _canSwitchDuats);
			_info.AddValue<bool>("_hasDuatStone", _hasDuatStone);
		}

		/// <summary>
		/// The HUD is initialized before ActiveCharacter is set because the setter calls the HUD.
		/// The flags go through their setters, so change events fire when loaded values differ.
		/// </summary>
		public object ReadSerializationData(RuntimeSerializationInfo _info)
		{
			_livingCharacters = _info.GetValue<RealmPlayer>("_livingCharacters");
			_duatCharacters = _info.GetValue<RealmPlayer>("_duatCharacters");
			CanSwitchLivings = _info.GetValue<bool>("_canSwitchLivings");
			CanSwitchDuats = _info.GetValue<bool>("_canSwitchDuats");
			HasDuatStone = _info.GetValue<bool>("_hasDuatStone");
			HUDController.PlayersHUD.Init(this);
			ActiveCharacter = _livingCharacters.GetCharacter(_info.GetValue<CharacterNames>("_activeCharacter"));
			_indexLiving = _livingCharacters.AvailableCharacters.IndexOf(ActiveCharacter);
			return this;
		}
		#endregion

		/// <summary>
		/// Set from the game object's name in Init.
		/// </summary>
		public string UniqueID { get; private set; }
	}
}
