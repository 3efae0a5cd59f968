/*
 * Display-only HUD slot that mirrors one inventory KeySlot. It shows the icon and count but has no
 * use, cooldown or max-count colour. Awake binds the slot and subscribes to its change event.
 * Selection fakes only pointer enter, so the slot highlights but never shows the pressed look.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CrossingSouls.GUI.Inventory;

namespace CrossingSouls.GUI
{
    public class DpadKeySlot : Selectable
    {
        public int itemSlotNum;

        protected Text _quantityText;
        protected Image _iconSlot;

        public KeySlot ItemLink { get; private set; }

        public UsableItem UsableItemLink
        {
            get
            {
                return ItemLink.Item as UsableItem;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The inventory controller must exist before this Awake runs. The slot fetched is (0,
            // itemSlotNum).
            ItemLink = GUIController.InventaryController.GetSlot<KeySlot>(0, itemSlotNum);

            // The children quantityText and iconImage must exist, or this throws.
            _quantityText = transform.Find("quantityText").GetComponent(typeof(Text)) as Text;
            _iconSlot = transform.Find("iconImage").GetComponent(typeof(Image)) as Image;

            // Removing first stops ResetSlot's second Awake from adding a duplicate handler.
            ItemLink.OnItemAdded -= OnItemAdded;
            ItemLink.OnItemAdded += OnItemAdded;
        }

        void OnItemAdded(Item i, int amount)
        {
            // if the item is null then hide the slot
            if (i == null)
            {
                _iconSlot.enabled = false;
                _iconSlot.sprite = null;
                _quantityText.enabled = false;
                _quantityText.text = string.Empty;
            }
            // otherwise show the icon and the amount
            else
            {
                _iconSlot.sprite = i.normalIcon;
                _iconSlot.enabled = true;
                _quantityText.text = amount.ToString();
                // A single key shows only its icon; the number appears from 2 upward.
                _quantityText.enabled = (amount > 1);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ItemLink.OnItemAdded -= OnItemAdded;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnPointerEnter(new PointerEventData(EventSystem.current));
            base.OnSelect(eventData);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            // Pointer exit comes after the base deselect, which clears the highlight faked in
            // OnSelect.
            base.OnPointerExit(new PointerEventData(EventSystem.current));
        }

        public void ResetSlot()
        {
            _iconSlot.enabled = false;
            _iconSlot.sprite = null;
            _quantityText.enabled = false;
            _quantityText.text = string.Empty;

            // Running Awake again rebinds to the slot for the current itemSlotNum and
            // re-subscribes once.
            Awake();
        }
    }
}
