/*
 * Shows a fixed profile entry whose icon state is set through the shader float _Opaque on a
 * per-slot material copy. AddProfile marks the entry active and sets _Opaque to 0, and ResetSlot
 * sets it back to 1. Selection swaps the background sprite and shows the profile's description
 * only once the entry is active. ProfileSlotData stores the active flag, and RestoreSlot replays
 * AddProfile before reapplying the saved alert.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.GUI.Inventory
{
    public sealed class ProfileSlot : Slot
    {
        #region Fields

        /// <summary>
        /// Inspector-assigned entry. Awake shows its icon, and AddProfile refuses to activate the
        /// slot without it.
        /// </summary>
        public Item profileItem;


        [Header("Backgrounds")]
        public Sprite normal = null;
        public Sprite selected = null;


        private bool _activeProfile;

        private Image _iconImage;
        private Material _material;
        private Image _image;

        #endregion


        #region Properties

        public bool ActiveProfile
        {
            get { return _activeProfile; }
            private set { _activeProfile = value; }
        }

        public Image IconImage
        {
            get
            {
                if (_iconImage == null)
                {
                    // The material is cloned on first access so that setting _Opaque changes only
                    // this slot's icon, not every image sharing the original material.
                    _iconImage = transform.FindChild("iconImage").GetComponent(typeof(Image)) as Image;
                    _iconImage.material = new Material(_iconImage.material);
                }

                return _iconImage;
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


        #region Main Methods

        protected override void Awake()
        {
            // The icon sprite is set before base.Awake, whether or not the profile is active.
            if (profileItem != null) IconImage.sprite = profileItem.normalIcon;
            base.Awake();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            Image.sprite = selected;

            // An inactive profile passes null instead of profileItem, so its description is not
            // shown before AddProfile.
            if (ActiveProfile)
            {
                InventoryController.ShowLocalizedDescription(profileItem);
            }
            else
            {
                InventoryController.ShowLocalizedDescription(null);
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            Image.sprite = normal;
        }

        /// <summary>
        /// Activates once. It returns false if the profile is already active or no profileItem is
        /// set; success raises the alert and sets the icon's _Opaque to 0.
        /// </summary>
        public bool AddProfile()
        {
            if (ActiveProfile) return false;

            if (profileItem != null)
            {
                ActiveProfile = true;
                AlertNewItem = true;

                IconImage.material.SetFloat("_Opaque", 0f);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Undoes AddProfile: _Opaque goes back to 1 and the slot becomes inactive, with the alert
        /// cleared by the base.
        /// </summary>
        public override void ResetSlot()
        {
            base.ResetSlot();
            
            IconImage.material.SetFloat("_Opaque", 1f);
            ActiveProfile = false;
        }

        #endregion


        #region Serialization

        [RuntimeSerializable()]
        public sealed class ProfileSlotData : SlotData
        {
            #region Fields

            public bool activeProfile;

            #endregion


            #region Constructors

            public ProfileSlotData() { }

            public ProfileSlotData(Slot profileSlot)
                : base(profileSlot)
            {
                ProfileSlot slot = profileSlot as ProfileSlot;

                activeProfile = slot.ActiveProfile;
            }

            #endregion


            /// <summary>
            /// Only an active record is replayed. The saved alertNewItem is applied after
            /// AddProfile, which would otherwise leave the alert on.
            /// </summary>
            public override void RestoreSlot(Slot slot)
            {
                ProfileSlot itemSlot = slot as ProfileSlot;

                if (activeProfile)
                {
                    itemSlot.AddProfile();
                    itemSlot.AlertNewItem = alertNewItem;
                }
            }
        }
        
        #endregion
    }
}
