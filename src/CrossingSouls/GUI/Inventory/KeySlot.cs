/*
 * Holds a key-type item and its count. The icon is shown through the Selectable's own image and
 * the count through a quantityText child. AddKey, RemoveKey and SetItem change the contents and
 * raise OnItemAdded with the resulting item and count. KeySlotData saves the item's asset name and
 * count, and RestoreSlot reloads the asset from Resources and reapplies it with SetItem.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.GUI.Inventory
{
    public sealed class KeySlot : Slot
    {
        #region Fields

        private int _quantity;
        private Item _item;

        private Text _quantityText;

        #endregion


        #region Delegates & Events

        public delegate void OnItemAddedHandler(Item item, int amount);

        public event OnItemAddedHandler OnItemAdded;

        #endregion


        #region Properties

        public int Quantity
        {
            get { return _quantity; }
            // Public and clamped to 0..99. The label is shown only for counts above 1.
            set
            {
                _quantity = Mathf.Clamp(value, 0, 99);
                QuantityText.text = _quantity.ToString();
                QuantityText.enabled = _quantity > 1 ? true : false;
            }
        }

        public Item Item
        {
            get { return _item; }
            // Uses the Selectable's target image rather than a child icon, so the slot graphic
            // itself becomes the key's icon and is hidden when the slot is empty.
            set
            {
                _item = value;
                image.sprite = value != null ? _item.normalIcon : null;
                image.enabled = value != null ? true : false;
            }
        }

        public Text QuantityText
        {
            get
            {
                if (_quantityText == null)
                {
                    _quantityText = transform.Find("quantityText").GetComponent(typeof(Text)) as Text;
                }

                return _quantityText;
            }
        }

        #endregion

        
        #region Main Methods

        /// <summary>
        /// Accepts an empty slot or the same item regardless of stackeable. A non-stackable key
        /// adds exactly 1 whatever amount is, and a stackable one adds the absolute amount. There
        /// is no capacity check, so 98 plus 5 is clamped to 99 and still returns true. Unlike
        /// ItemSlot, no new-item alert is raised.
        /// </summary>
        public bool AddKey(Item i, int amount = 1)
        {
            if (i == null) return false;

            if (this.Item == null || i.Equals(this.Item))
            {
                this.Item = i;
                this.Quantity += i.stackeable == false ? 1 : Mathf.Abs(amount);

                if (OnItemAdded != null)
                    OnItemAdded(this.Item, this.Quantity);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the absolute amount, and reaching zero clears the item. It returns true whenever
        /// an item was held, and fires OnItemAdded with a null item after emptying.
        /// </summary>
        public bool RemoveKey(int amount = 1)
        {
            if (this.Item == null) return false;

            this.Quantity -= Mathf.Abs(amount);

            if (this.Quantity <= 0)
                this.Item = null;

            if (OnItemAdded != null)
                OnItemAdded(this.Item, this.Quantity);

            return true;
        }

        /// <summary>
        /// Restore path: sets item and count directly. A null item leaves the slot unchanged.
        /// </summary>
        public void SetItem(Item i, int amount)
        {
            if (i == null) return;

            this.Item = i;
            this.Quantity = amount;

            if (OnItemAdded != null)
                OnItemAdded(this.Item, this.Quantity);
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
        }

        public override void ResetSlot()
        {
            base.ResetSlot();

            this.Item = null;
            this.Quantity = 0;
        }
        #endregion


        #region Serialization

        [RuntimeSerializable()]
        public sealed class KeySlotData : SlotData
        {
            #region Fields
            public string itemName;
            public int quantity;

            #endregion


            #region Constructors

            public KeySlotData() { }

            public KeySlotData(Slot keySlot)
                : base(keySlot)
            {
                KeySlot slot = keySlot as KeySlot;

                // An empty slot saves an empty name, which GetItem maps back to null.
                itemName = !slot.Item ? System.String.Empty : slot.Item.name;
                quantity = slot.Quantity;
            }

            #endregion


            #region Main Methods

            public Item GetItem()
            {
                if (string.IsNullOrEmpty(itemName)) return null;

                return Resources.Load(ResourceInventoryURI + itemName) as Item;
            }

            /// <summary>
            /// Reloads the item from Resources by name, reapplies it with its count, then restores
            /// the alert flag. An empty record leaves the slot's contents as they are.
            /// </summary>
            public override void RestoreSlot(Slot slot)
            {
                KeySlot keySlot = slot as KeySlot;

                keySlot.SetItem(GetItem(), quantity);
                keySlot.AlertNewItem = alertNewItem;
            }
            #endregion
        }
        
        #endregion
    }
}
