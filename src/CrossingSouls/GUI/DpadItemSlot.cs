/*
 * A selectable HUD slot that mirrors one inventory ItemSlot. Awake binds the slot and subscribes
 * to its OnItemAdded event, so the icon and count redraw whenever the slot changes. UseDpad
 * applies the optional cooldown, uses the item and takes one from the slot. The select and
 * deselect overrides fake pointer events so the slot shows the pressed and highlighted look when
 * DpadManager picks it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CrossingSouls.GUI.Inventory;

namespace CrossingSouls.GUI
{
    public class DpadItemSlot : Selectable
    {
        /// <summary>
        /// Seconds that must pass between uses when useCoolDown is on.
        /// </summary>
        public const float COOLDOWNTIME = 1f;

        public int itemSlotNum;
        public bool useCoolDown;

        protected Text _quantityText;
        protected Image _iconSlot;
        protected float _lastUsedItemTime;
        private Animator _animator;

        public Animator Animator
        {
            get
            {
                // The Animator is fetched once, on first access.
                if (_animator == null)
                {
                    _animator = GetComponent(typeof(Animator)) as Animator;
                }
                return _animator;
            }
        }

        public ItemSlot ItemLink { get; private set; }

        public UsableItem UsableItemLink
        {
            get
            {
                // This is null when the slot's item is not a UsableItem.
                return ItemLink.Item as UsableItem;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The inventory controller must be ready before this Awake runs. The slot fetched is
            // (0, itemSlotNum).
            ItemLink = GUIController.InventaryController.GetSlot<ItemSlot>(0, itemSlotNum);

            // The children quantityText and iconImage must exist, or Find returns null and this
            // throws.
            _quantityText = transform.Find("quantityText").GetComponent(typeof(Text)) as Text;
            _iconSlot = transform.Find("iconImage").GetComponent(typeof(Image)) as Image;

            // Removing first matters because ResetSlot calls Awake again, and a second handler
            // would otherwise be added.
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
                // The count shows only above 1, so a single item shows just its icon.
                _quantityText.enabled = (amount > 1);
                // When the slot holds exactly 10, the text takes the slot's MAX_NUM_TEXT_COLOR.
                _quantityText.color = ItemLink.Quantity == 10 ? ItemLink.MAX_NUM_TEXT_COLOR : Color.white;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ItemLink.OnItemAdded -= OnItemAdded;
        }

        public void ResetSlot()
        {
            _iconSlot.enabled = false;
            _iconSlot.sprite = null;
            _quantityText.enabled = false;
            _quantityText.text = string.Empty;

            // Running Awake again rebinds the slot from itemSlotNum and redoes the lookups, so a
            // changed slot number takes effect.
            Awake();
        }

        public bool UseDpad()
        {
            // Check the time transcurred from the last use of an item.
            bool isCD = (useCoolDown && _lastUsedItemTime + COOLDOWNTIME < Time.time) || !useCoolDown;
            bool canBeUsed = false;

            if (isCD)
            {
                // Short-circuiting means UseItem is called only for a usable item with a positive
                // quantity. When it returns false, the timer and the quantity stay unchanged.
                canBeUsed = ItemLink.Item != null && ItemLink.Item is UsableItem && ItemLink.Quantity > 0 && (ItemLink.Item as UsableItem).UseItem();
                if (canBeUsed)
                {
                    _lastUsedItemTime = Time.time;
                    // Removes the item from the slot
                    ItemLink.RemoveItem(1);
                }
            }

            return isCD ? canBeUsed : false;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            // Faking pointer down and pointer enter gives the slot its pressed and highlight
            // transitions while it is selected.
            base.OnPointerDown(new PointerEventData(EventSystem.current));
            base.OnPointerEnter(new PointerEventData(EventSystem.current));
            base.OnSelect(eventData);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            base.OnPointerExit(new PointerEventData(EventSystem.current));
        }
    }
}
