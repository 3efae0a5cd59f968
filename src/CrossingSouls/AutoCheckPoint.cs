/*
 * Autosaves once, the first time the active character's interactive area touches this trigger
 * during play. Awake registers the component with SerializedManager so that its used flag is
 * stored with the scene's object data. When the trigger fires, it sets the flag and asks
 * GameManager's SerializedManager to autosave the active scene. Only this trigger and
 * ReadSerializationData change the flag, so a used checkpoint stays inert until loaded data sets
 * it back to false.
 */
using UnityEngine;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls.SaveSystem;
using UnityEngine.SceneManagement;
using CrossingSouls.Player;

namespace CrossingSouls
{
	[RuntimeSerializable(false, false)]
	[RequireComponent(typeof(BoxCollider2D))]
	public class AutoCheckPoint : MonoBehaviour, IRuntimeSerializable
	{
		/// <summary>
		/// Written and read under the key "_isUsed"; once true, canSave always fails.
		/// </summary>
		private bool _isUsed = false;

		[UniqueIdentifier]
		[SerializeField]
		private string _uniqueID;

		public string UniqueID { get { return _uniqueID; } }

		public void WriteSerializationData(RuntimeSerializationInfo _info)
		{
			_info.AddValue("_isUsed", _isUsed);
		}

		public object ReadSerializationData(RuntimeSerializationInfo _info)
		{
			_isUsed = _info.GetValue<bool>("_isUsed");
			return this;
		}

		void Awake()
		{
			SerializedManager.Add(UniqueID, this);
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			if (canSave(other))
			{
				_isUsed = true;
				GameManager.SerializedManager.SaveAutosave(SceneManager.GetActiveScene().name, FindObjectOfType<SceneInfo>());
			}
		}

		private void OnTriggerStay2D(Collider2D other)
		{
			if (canSave(other))
				OnTriggerEnter2D(other);
		}

		/// <summary>
		/// All four checks must pass. The last one accepts only the active character's own
		/// interactive area, not any collider that merely has the Player tag and InteractiveArea
		/// layer.
		/// </summary>
		bool canSave(Collider2D other)
		{
			bool can = true;

			can &= !_isUsed;
			can &= GameManager.State == GameManager.States.Playing;
			can &= Utils.CompareTagAndLayer(other, "Player", "InteractiveArea");
			can &= Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea == other;

			return can;
		}

	}
}
