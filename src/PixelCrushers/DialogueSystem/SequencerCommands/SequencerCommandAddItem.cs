/*
 * Sequencer command that loads an Item asset from Resources by path (parameter 0) and adds one to
 * the inventory. It then announces the item with a popup or with a HUD notice that carries the
 * localized item name.
 */
using UnityEngine;
using CrossingSouls;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.HUD;


namespace PixelCrushers.DialogueSystem.SequencerCommands
{
	/// <summary>
	/// Add an item
	/// </summary>
	public class SequencerCommandAddItem : SequencerCommand
	{
        private Item item;

		public void Start()
		{ 
			var itemPath = GetParameter(0, string.Empty);
			// True chooses the popup; the default false uses the HUD notice.
			var popupNotification = GetParameterAsBool(1, false);

			item = Resources.Load<Item>(itemPath);

			if(item != null)
            {
			    // Nothing is announced unless AddItem reports success.
			    if (GUIController.InventaryController.AddItem(item, 1)) {

                    if (popupNotification) {
                        GUIController.PopupNotification.Show(item);
                    } else {
                        HUDController.EventNotification.ShowNotification(item.normalIcon, i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, item.nameCode));
                    }
                }


			    Stop();
			}
			else
            {
				// A path that loads no Item stops the command with an exception.
				throw new UnityException("La ruta del item pasado no es correcta");
			}

        }

	}

}
