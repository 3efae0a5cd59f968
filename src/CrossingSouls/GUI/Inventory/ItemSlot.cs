/*
 * Holds a stack of one item in an inventory grid. Item drives the icon and Quantity drives the
 * count label. Both are changed through AddItem, RemoveItem and SetItem, which raise OnItemAdded
 * with the resulting item and count. Selection swaps the background sprite and shows the item's
 * description. ItemSlotData stores the item's asset name and count, and RestoreSlot reloads the
 * asset from Resources and puts it back with SetItem.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.GUI.Inventory
{
    public class ItemSlot : Slot
    {
        #region Fields

        /// <summary>
        /// Stack cap. Quantity clamps to it, AddItem refuses a full stack, and the count label
        /// turns MAX_NUM_TEXT_COLOR when the cap is reached.
        /// </summary>
        public const int MAX_NUM_ITEMS = 10;

        public readonly Color MAX_NUM_TEXT_COLOR = Color.red;


        [Header("Backgrounds")]
        public Sprite normal = null;
        public Sprite selected = null;


        protected int _quantity;
        protected Item _item;

        protected Image _iconImage;
        protected Text _quantityText;
        protected Image _image;

        #endregion


        #region Properties

        public int Quantity
        {
            get { return _quantity; }
            // Clamps to 0..MAX_NUM_ITEMS, so adding 5 to a stack of 8 stores 10 and paints the
            // label red. The label is hidden for 0 or 1, so only stacks of two or more show a
            // number.
            private set
            {
                _quantity = Mathf.Clamp(value, 0, MAX_NUM_ITEMS);
                QuantityText.text = _quantity.ToString();
                QuantityText.enabled = _quantity > 1 ? true : false;
                QuantityText.color = _quantity != MAX_NUM_ITEMS ? Color.white : MAX_NUM_TEXT_COLOR;
            }
        }

        public Item Item
        {
            get { return _item; }
            // A null item hides the icon and clears its sprite. SetNativeSize then resizes the
            // icon to match the new sprite.
            set 
            { 
                _item = value;
                IconImage.enabled = value != null ? true : false;
                IconImage.sprite = value != null ? value.normalIcon : null;
                IconImage.SetNativeSize();
            }
        }

        public Image IconImage
        {
            get
            {
                if (_iconImage == null)
                {
                    _iconImage = transform.Find("iconImage").GetComponent(typeof(Image)) as Image;
                }

                return _iconImage;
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

        public Image Image
        {
            get
            {
                if (_image == null)
                {
                    _image = GetComponent<Image>();
                }

                return _image;
            }
        }
        #endregion

        
        #region Delegates & Events

        public delegate void OnItemAddedHandler(Item item, int amount);

        public event OnItemAddedHandler OnItemAdded;

        #endregion

        #region Main Methods

        /// <summary>
        /// Overwrites item and count directly, with no stacking check and no new-item alert; the
        /// restore path uses it. A null item is ignored, leaving the slot's current contents.
        /// </summary>
        public void SetItem(Item i, int amount)
        {
            if (i == null) return;

            this.Item = i;
            this.Quantity = amount;

            if (OnItemAdded != null)
                OnItemAdded(this.Item, this.Quantity);
        }

        /// <summary>
        /// Accepts the item only into an empty slot or onto the same stackable item, and only while
        /// the count is below MAX_NUM_ITEMS. Any excess is dropped by the Quantity clamp, but the
        /// call still returns true: holding 9 and adding 3 stores 10 and returns true, while
        /// holding 10 returns false. A negative amount is treated as its absolute value.
        /// </summary>
        public bool AddItem(Item i, int amount = 1)
        {
            if (i == null) return false;

            if (this.Item == null || (i.Equals(this.Item) && i.stackeable))
            {
                if (Quantity < MAX_NUM_ITEMS)
                {
                    // The alert is raised only for the first item ever placed in this slot.
                    // ResetSlot does not clear _hasAlertedOnce, so later refills stay silent.
                    if (this.Item == null && _hasAlertedOnce == false)
                    {
                        _hasAlertedOnce = this.AlertNewItem = true;
                    }

                    this.Item = i;
                    Quantity += Mathf.Abs(amount);

                    if (OnItemAdded != null)
                        OnItemAdded(this.Item, this.Quantity);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Subtracts the absolute amount, clamped at zero, and clears the item and alert when the
        /// count reaches zero. It returns true whenever an item was present, even if amount
        /// exceeded the count: holding 3 and removing 5 gives 0 and an empty slot. OnItemAdded
        /// fires here too, with a null item after emptying, so listeners must handle that.
        /// </summary>
        public bool RemoveItem(int amount = 1)
        {
            if (this.Item == null) return false;

            Quantity -= Mathf.Abs(amount);

            if (Quantity <= 0)
            {
                AlertNewItem = false;
                this.Item = null;
            }

            if (OnItemAdded != null)
                OnItemAdded(this.Item, this.Quantity);

            return true;
        }

        protected override void Awake()
        {
            base.Awake();

            // The slot starts on the normal background.
            Image.sprite = normal;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            Image.sprite = selected;

            // Passes the current item, which is null for an empty slot.
            InventoryController.ShowLocalizedDescription(this.Item);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            Image.sprite = normal;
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
        public class ItemSlotData : SlotData
        {
            #region Fields
            public string itemName;
            public int quantity;

            #endregion


            #region Constructors

            public ItemSlotData() { }

            public ItemSlotData(Slot itemSlot)
                : base(itemSlot)
            {
                ItemSlot slot = itemSlot as ItemSlot;

                // An empty slot is stored as an empty name, which GetItem turns back into null.
                itemName = !slot.Item ? System.String.Empty : slot.Item.name;
                quantity = slot.Quantity;
            }

            #endregion


            #region Main Methods

            /// <summary>
            /// Loads the asset named itemName from the Inventory Items/ Resources folder, so
            /// restore works only for items kept there under the same asset name.
            /// </summary>
            public Item GetItem()
            {
                if (string.IsNullOrEmpty(itemName)) return null;

                return Resources.Load(ResourceInventoryURI + itemName) as Item;
            }

            /// <summary>
            /// Because SetItem ignores null, a record saved from an empty slot leaves the target
            /// slot's contents unchanged. The alert flag is applied either way.
            /// </summary>
            public override void RestoreSlot(Slot slot)
            {
                ItemSlot itemSlot = slot as ItemSlot;

                itemSlot.SetItem(GetItem(), quantity);
                itemSlot.AlertNewItem = alertNewItem;
            }
            
            #endregion
        }
        
        #endregion
    }
}
