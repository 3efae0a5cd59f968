/*
 * Adds its item to the inventory when the player's interactive area touches it. On success it
 * shows a notification of the form "x3 " plus the localized name, spawns the optional particle
 * effect at the Sprite child and destroys itself.
 */
using CrossingSouls;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.HUD;
using UnityEngine;

public class CollectibleItem: Collectible
{
    [SerializeField]
    private Item item;
    [SerializeField]
    private GameObject particleEffect;

    protected override void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTagAndLayer("Player", "InteractiveArea"))
        {
            string itemName = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, item.nameCode);
            // If AddItem refuses, the pickup stays; because trigger stays also reach this method,
            // it retries on each physics step while touching.
            if (GUIController.InventaryController.AddItem(item, amount))
            {
                HUDController.EventNotification.ShowNotification(item.normalIcon, "x" + amount + " " + itemName);
            }
            else
            {
                return;
            }
            if (particleEffect != null)
            {
                Instantiate(particleEffect, transform.Find("Sprite").position, transform.localRotation);
            }
            Destroy(gameObject);
        }
    }
}
