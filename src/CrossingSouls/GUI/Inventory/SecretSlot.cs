/*
 * An item slot that, on submit, opens the held SecretItem's full-screen sprite and reselects
 * itself when that image closes. SecretSlotData adds nothing to ItemSlotData's saved name, count
 * and alert.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using VoxelBusters.RuntimeSerialization;

namespace CrossingSouls.GUI.Inventory
{
    public sealed class SecretSlot : ItemSlot, ISubmitHandler
    {
        #region Main Methods

        /// <summary>
        /// Does nothing for an empty slot or a non-secret item. OnHide is set before Show, so the
        /// close callback is in place to return selection to this slot.
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (this.Item == null) return;

            SecretItem secret = this.Item as SecretItem;
            if (secret == null)
                return;

            GUIController.FullscreenImage.OnHide = () =>
            {
                EventSystem.current.SetSelectedGameObject(this.gameObject);
            };

            GUIController.FullscreenImage.Show(secret.fullScreenSprite);
        }
        #endregion

        #region Serialization

        [RuntimeSerializable()]
        public sealed class SecretSlotData : ItemSlotData
        {
            #region Constructors

            public SecretSlotData() { }

            public SecretSlotData(Slot secretSlot)
                : base(secretSlot) { }

            #endregion
        }
        #endregion
    }
}
