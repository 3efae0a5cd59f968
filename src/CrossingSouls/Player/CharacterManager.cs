/*
 * Sets up a character and links the components under it: Init applies an optional config, gives
 * the sprite its own material flagged for the Duat realm, finds each child component at a fixed
 * path and initializes them in turn. Other code reaches health, damage, movement, combat,
 * animation, effects and audio through the properties set here. For save data, CreateInstance
 * finds the existing character under its realm player by name and re-runs Init.
 * ReadSerializationData then restores ability flags, speed, health and, for listed controllers,
 * the animator.
 */
using CrossingSouls.TileDev;
using System;
using UnityEngine;
using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.Player
{
	[RuntimeSerializable(false, false)]
	public class CharacterManager : MonoBehaviour, IComparable<CharacterManager>, IRuntimeSerializable, IRuntimeSerializableActivator
	{
		[SerializeField] private CharacterNames name;
		
				
		public RealmPlayer Parent { get; private set; }

		public CharacterHealth CharacterHealth { get; private set; }

		public CharacterDamage CharacterDamage { get; private set; }

		public CSCharacterController CharacterController { get; private set; }

		public CharacterCombat CharacterCombat { get; private set; }

		public CharacterAnimation CharacterAnimation { get; private set; }

		public CharacterFXs CharacterFXs { get; private set; }
		
		public CharacterAudio CharacterAudio { get; private set; }
		
		public CharacterNames CharacterName
		{
			get { return name; }
		}

		public string UniqueID { get; private set; }

		private Material _characterMaterial;
		
		public bool canAttack, canSpecialMove, canEvade;

		/// <summary>
		/// Can run more than once; a null config leaves the ability flags as they were.
		/// </summary>
		public void Init(Realms realm, CharacterConfig config = null)
		{
			if(config != null)
			{
				canAttack = config.canAttack;
				canSpecialMove = config.canSpecialMove;
				canEvade = config.canEvade;
			}

			// A material made by an earlier call is destroyed before a new one replaces it.
			if(_characterMaterial != null)
				Destroy(_characterMaterial);
			var characterMaterial = new Material(Shader.Find("CrossingSouls/Players/Player Default-Diffuse"));
			_characterMaterial = characterMaterial;
			// The shader gets 1 for Duat and 0 for any other realm.
			characterMaterial.SetFloat("IsDuat", realm == Realms.Duat ? 1 : 0);
			var spriteRenderer = transform.Find("Sprite").GetComponent<SpriteRenderer>();
			spriteRenderer.sharedMaterial = characterMaterial;

			LinkComponents();
			InitComponents();

			// Built after LinkComponents has set Parent, giving a realm-name key such as "Duat-"
			// plus the character name.
			UniqueID = Parent.Realm.ToString() + "-" + CharacterName.ToString();
		}

		private void LinkComponents()
		{
			// Health, damage, controller and combat live on fixed child paths, so renaming those
			// children breaks linking.
			Parent = (RealmPlayer)transform.parent.GetComponent(typeof(RealmPlayer));
			CharacterAnimation = (CharacterAnimation)GetComponent(typeof (CharacterAnimation));
			CharacterAudio = (CharacterAudio) GetComponent(typeof(CharacterAudio));
			CharacterFXs = (CharacterFXs) GetComponent(typeof (CharacterFXs));
			CharacterHealth = (CharacterHealth)transform.Find("Health").GetComponent(typeof(CharacterHealth));
			CharacterDamage = (CharacterDamage) transform.Find("Health/DamageArea").GetComponent(typeof (CharacterDamage));
			CharacterController = (CSCharacterController)transform.Find("Controller").GetComponent(typeof(CSCharacterController));
			CharacterCombat = (CharacterCombat)transform.Find("Combat").GetComponent(typeof(CharacterCombat));
		}
		
		private void InitComponents()
		{
			CharacterAnimation.Init();
			CharacterAudio.Init();
			CharacterFXs.Init();
			CharacterHealth.Init();
			CharacterDamage.Init();
			CharacterController.Init();
			CharacterCombat.Init();
		}

		public void Freeze(bool value)
		{
			// Idle is set before the animation component is disabled so the frozen character shows
			// the idle pose; unfreezing leaves Idle as set.
			if(value)
				CharacterAnimation.animator.SetBool("Idle", true);
			
			CharacterController.MovementForbidden = value;
			CharacterAnimation.enabled = !value;
		}
		
		public void ResetCharacterStatus()
		{
			CharacterController.ResetControllerStatus();
			CharacterCombat.ResetCombatStatus();
			CharacterDamage.ResetDamageStatus();
		}
		
		public int CompareTo(CharacterManager other)
		{
			// A null other sorts first; otherwise characters order by their name enum value.
			if (other == null)
				return 1;
			return CharacterName.CompareTo(other.CharacterName);
		}
		
		//----------------------------
		//  Serialization
		//----------------------------
		public const string MaterialName = "CrossingSouls/Players/Player Default-Diffuse";

		/// <summary>
		/// Only controllers named here are reloaded on restore, e.g. "Charlie Old AOC" loads from
		/// "Characters/Player/SpecialAnimators/Charlie Old AOC"; any other name keeps the current
		/// controller.
		/// </summary>
		private static readonly string[] _specialAnimators = {"BigJoe Dying AOC", "Charlie Old AOC", "DeadCharlie AOC"};

		public static object CreateInstance(RuntimeSerializationInfo _info)
		{
			// The realm and name keys must match those written by WriteSerializationData; the
			// character is found, not created, so it must already exist under that realm player.
			var realm = _info.GetValue<Realms>("_realm", rebuildObjectReference: true);
			var name = _info.GetValue<CharacterNames>("_name", rebuildObjectReference: true);
			var character = (CharacterManager)PlayerManager.GetRealmPlayer(realm).transform.FindChild(name.ToString()).GetComponent(typeof(CharacterManager));
			character.Init(realm, null);
			return character;
		}

		public void WriteSerializationData(RuntimeSerializationInfo _info)
		{
			_info.AddValue<Realms>("_realm", Parent.Realm, rebuildObjectReference:true);
			_info.AddValue<CharacterNames>("_name", CharacterName, rebuildObjectReference:true);
			_info.AddValue<bool>("_canAttack", canAttack);
			_info.AddValue<bool>("_canSpecialMove", canSpecialMove);
			_info.AddValue<bool>("_canEvade", canEvade);
			_info.AddValue<float>("_movementSpeed", CharacterController.movementSpeed);
			_info.AddValue<float>("_health", CharacterHealth.CurrentHealth);
			_info.AddValue<string>("_runtimeAnimatorController", CharacterAnimation.Animator.runtimeAnimatorController.name);
		}

		public object ReadSerializationData(RuntimeSerializationInfo _info)
		{
			canAttack = _info.GetValue<bool>("_canAttack");
			canSpecialMove = _info.GetValue<bool>("_canSpecialMove");
			canEvade = _info.GetValue<bool>("_canEvade");
			CharacterController.movementSpeed = _info.GetValue<float>("_movementSpeed");
			// Goes through SetCurrentHealth, so health listeners fire and the state machine can
			// revive or kill the character.
			CharacterHealth.SetCurrentHealth(_info.GetValue<float>("_health"));
			string animatorController = _info.GetValue<string>("_runtimeAnimatorController");
			if(Array.IndexOf(_specialAnimators, animatorController) != -1)
				CharacterAnimation.Animator.runtimeAnimatorController =
					Resources.Load<RuntimeAnimatorController>("Characters/Player/SpecialAnimators/" +
															  animatorController);
			return this;
		}
		//-----------------------------
		
		
	}
}
