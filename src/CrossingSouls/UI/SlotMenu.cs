using UnityEngine.UI;
using UnityEngine.EventSystems;

using CrossingSouls.SaveSystem;

namespace CrossingSouls.UI
{
    /// <summary>
    /// A save-slot entry of the Load Game panel: selectable like a button (MainMenuController gives it the
    /// menu's select and submit sounds). It shows its slot's chapter title, date and screenshot; submit loads
    /// the slot, the menu's DeleteSlot button asks through the modal window and deletes it, then selects the
    /// next entry left or goes back.
    /// </summary>
    public class SlotMenu : Selectable, ISubmitHandler
    {
        public const string EmptySlotText = "_EmptySlot";
        public const string DeleteSlotQuestion = "_DeleteSlotQuestion";

        public int slotIndex;
        public Text chapterTitle;
        public Text date;
        public Image screenshot;
        public ModalWindowMenu modalWindow;

        protected override void OnEnable()
        {
            base.OnEnable();
            Refresh();
        }

        /// <summary>
        /// Shows the slot's checkpoint data, or an empty entry that cannot be selected.
        /// </summary>
        public void Refresh()
        {
            Slot slot;
            bool exists = GameManager.SerializedManager.ExistSlot(slotIndex, out slot);
            interactable = exists;

            chapterTitle.font = i18n.GetFont(i18n.LanguageFontEnum.Menus);
            if (exists)
            {
                CheckPointInfo info = slot.RestoreCheckPoint();
                chapterTitle.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, info.chapterTitle);
                date.text = info.GetDateByCurrentCultureInfo();
                screenshot.sprite = info.screenshot;
            }
            else
            {
                chapterTitle.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, EmptySlotText);
                date.text = string.Empty;
                screenshot.sprite = null;
            }
            screenshot.enabled = exists;
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Slot slot;
            if (!IsInteractable() || !GameManager.SerializedManager.ExistSlot(slotIndex, out slot))
                return;

            GameManager.SerializedManager.IsGameLoadedFromSave = true;
            GameManager.SerializedManager.LoadSlot(slot, 2f, 1f);
        }

        void Update()
        {
            if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject != gameObject || !IsInteractable())
                return;

            if (GameManager.InputDeviceController.MenuInputProfile.DeleteSlot.WasPressed)
            {
                modalWindow.Show(DeleteSlotQuestion, () =>
                {
                    GameManager.SerializedManager.DeleteSlot(slotIndex);
                    Refresh();
                    Selectable next = FindSelectableOnDown() ?? FindSelectableOnUp();
                    if (next != null) EventSystem.current.SetSelectedGameObject(next.gameObject);
                    else (FindObjectOfType(typeof(MainMenuController)) as MainMenuController).GoBack();
                }, null);
            }
        }
    }
}
