using UnityEngine;
using CinemaDirector;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.GUI;
using CrossingSouls.HUD;
using CrossingSouls;

namespace CinemaDirector
{
	/// <summary>
	/// This event allows the cutscene to add an item to the inventory.
	/// </summary>
	[CutsceneItemAttribute("CrossingSouls/Inventory", "AddItem", CutsceneItemGenre.GlobalItem)]
	public class AddItem : CinemaGlobalEvent
	{

		/// <summary>
		/// The item to add.
		/// </summary>
		public Item item;
    public bool usePopup;

		/// <summary>
		/// Add the item.
		/// </summary>
		public override void Trigger ()
		{
      if (item == null) return;
      if (GUIController.InventaryController.AddItem(item,1))
      {
        if (usePopup)
        {
					this.Cutscene.Pause();
					GUIController.PopupNotification.OnHide = (bool goToInv) =>
					{
						if (!goToInv)
						{
							this.Cutscene.Play();
						}
						else
						{
							GUIController.InventaryController.OnHide = () =>
							{
								this.Cutscene.Play();
							};
						}
					};
          GUIController.PopupNotification.Show(item);
        }
        else
        {
          HUDController.EventNotification.ShowNotification(item.normalIcon, i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, item.nameCode));
        }
      }
		}
	}
}
