/*
 * A serializable set of a fixed number of save slots, plus the index of the last slot saved; a
 * null slot counts as empty.
 */
using System;
using VoxelBusters.RuntimeSerialization;
using UnityEngine;

namespace CrossingSouls.SaveSystem
{
	[Serializable]
	[RuntimeSerializable(saveFields: true, saveBaseClasses: true)]
	public class Save
	{
		[SerializeField]
		private int _lastSlotSaved;
		[SerializeField]
		private Slot[] _slots;

		public Save() { }
		public Save(int slots)
		{
			_slots = new Slot[slots];
		}

		public Slot this[int index]
		{
			get
			{
				// Out-of-range indexes are clamped rather than rejected: with 3 slots, index 5
				// reads slot 2 and -1 reads slot 0.
				index = Mathf.Clamp(index, 0, _slots.Length - 1);

				return _slots[index];
			}
			set
			{
				index = Mathf.Clamp(index, 0, _slots.Length - 1);

				_slots[index] = value;
			}
		}

		public bool HasAnyStartGame()
		{
			for (int i = 0; i < _slots.Length; i++)
			{
				if (_slots[i] != null)
					return true;
			}
			return false;
		}

		public void RemoveSlot(int slotIndex)
		{
			// Not clamped like the indexer, so an out-of-range index throws.
			_slots[slotIndex] = null;
		}

		public int LastSlotSaved { get { return _lastSlotSaved; } set { _lastSlotSaved = value; } }
		/// <summary>
		/// Also unclamped; _lastSlotSaved must be a valid index.
		/// </summary>
		public Slot LasSlotUsed { get { return _slots[_lastSlotSaved]; } }
	}
}
