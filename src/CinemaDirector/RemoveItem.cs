using UnityEngine;
using CinemaDirector;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.HUD;
using CrossingSouls.GUI;
using CrossingSouls;

namespace CinemaDirector
{
	/// <summary>
	/// This event allows the cutscene to remove an item from the inventory.
	/// </summary>
	[CutsceneItemAttribute("CrossingSouls/Inventory", "Remove Item", CutsceneItemGenre.GlobalItem)]
	public class RemoveItem : CinemaGlobalEvent
	{

		/// <summary>
		/// The item to remove.
		/// </summary>
		public Item item;

		/// <summary>
		/// Remove the item.
		/// </summary>
		public override void Trigger ()
		{
      if (item == null) return;

			(
				GUIController.InventaryController.GetSlot<ItemSlot>((int)item.itemPosition.tab, item.itemPosition.slotIndex)
			)
			.RemoveItem(1);
		}
	}
}
