/*
 * Base for every inventory slot: a Selectable that ignores pointer hover and uses a child image as
 * its new-item alert icon. Selecting a slot clears that alert, then notifies the owning tab
 * through OnSelectAction and all listeners through a static event. Subclasses override ResetSlot
 * and provide a SlotData subclass that captures their state and writes it back through
 * RestoreSlot.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.GUI.Inventory
{
    public abstract class Slot : Selectable
    {
        #region Fields

        private Image _alertNewItemIcon;

        /// <summary>
        /// Set by ItemSlot the first time an item enters the slot, and saved in SlotData. ResetSlot
        /// does not clear it.
        /// </summary>
        protected bool _hasAlertedOnce;

        /// <summary>
        /// Assigned by the tabs when content is added. OnSelectAction runs the tab's alert check.
        /// </summary>
        public Action OnSelectAction, OnDeselectAction;

        private bool _alertNewItem = false;

        #endregion


        #region Properties

        private Image AlertNewItemIcon
        {
            get
            {
                if (_alertNewItemIcon == null)
                {
                    _alertNewItemIcon = transform.Find("alertIconImage").GetComponent(typeof(Image)) as Image;
                }

                return _alertNewItemIcon;
            }
        }

        public bool AlertNewItem
        {
            get { return _alertNewItem; }
            set
            {
                // Keeps the field and the alertIconImage child in step: true shows the icon and
                // false hides it.
                AlertNewItemIcon.enabled = _alertNewItem = value;
            }
        }
        #endregion


        #region Delegates & Events

        public delegate void OnSelectedHandler(Slot s, BaseEventData eventData);

        public static event OnSelectedHandler OnSelectedHandlerEvent;
                
        #endregion

        #region Main Methods

        /// <summary>
        /// These empty overrides bypass Selectable's hover handling, so the mouse does not change
        /// the slot's highlight; only selection does.
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData) { }

        public override void OnPointerExit(PointerEventData eventData) { }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            // The alert is cleared before OnSelectAction runs, so the tab's all-visited check
            // already counts this slot as seen.
            if (AlertNewItem) AlertNewItem = false;

            if (OnSelectAction != null) OnSelectAction();
            // The event is static, so a handler receives selections from every slot of every tab.
            if (OnSelectedHandlerEvent != null) OnSelectedHandlerEvent(this, eventData);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            if (OnDeselectAction != null) OnDeselectAction();
        }

        public virtual void ResetSlot()
        {
            AlertNewItem = false;
        }
        #endregion

        #region Serialization

        [RuntimeSerializable()]
        public abstract class SlotData
        {
            #region Fields

            /// <summary>
            /// Resources folder prefix that item asset names are appended to when loading.
            /// </summary>
            protected const string ResourceInventoryURI = "Inventory Items/";

            public bool alertNewItem;
            public bool hasAlertedOnce;

            #endregion


            #region Constructors

            public SlotData() { }

            /// <summary>
            /// Captures the alert state shared by every slot type; subclasses add their own fields.
            /// </summary>
            public SlotData(Slot slot)
            {
                alertNewItem = slot.AlertNewItem;
                hasAlertedOnce = slot._hasAlertedOnce;
            }

            #endregion


            #region Main Methods

            protected Item GetItem(string itemName)
            {
                if (string.IsNullOrEmpty(itemName)) return null;

                return Resources.Load(ResourceInventoryURI + itemName) as Item;
            }

            /// <summary>
            /// Receives the live slot, which each override casts to its own slot type.
            /// </summary>
            public abstract void RestoreSlot(Slot slot);
            
            #endregion
        }
        
        #endregion
    }
}
