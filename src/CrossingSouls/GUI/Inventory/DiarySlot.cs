/*
 * Shows one quest diary entry in the inventory. The slot stays hidden until AddDiaryEntry
 * activates it. From then on its name label is localized and tinted by whether the linked quest is
 * active in the Dialogue System quest log. The color is recomputed on enable, select and deselect,
 * so it follows quest progress, and selection also swaps the background sprite and shows the
 * item's description. DiarySlotData captures the activation flag and alert state, and RestoreSlot
 * replays AddDiaryEntry before reapplying the saved alert.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using VoxelBusters.RuntimeSerialization;

using PixelCrushers.DialogueSystem;

namespace CrossingSouls.GUI.Inventory
{
    public sealed class DiarySlot : Slot
    {
        #region Static Fields

        /// <summary>
        /// Label colors: activeTextColor is used while the quest state is Active, and
        /// normalTextColor for every other state.
        /// </summary>
        private static Color activeTextColor = new Color(1f, 0.34f, 0.82f);
        private static Color normalTextColor = new Color(0.69f, 0.69f, 0.69f);

        #endregion


        #region Fields

        /// <summary>
        /// Inspector-assigned item. AddDiaryEntry refuses to activate the slot while it is null,
        /// and otherwise casts it to DiaryItem for the quest lookups.
        /// </summary>
        public Item diaryItem;


        [Header("Backgrounds")]
        public Sprite normal = null;
        public Sprite selected = null;


        private bool _activeDiary;

        private Text _textName;
        private Image _image;

        /// <summary>
        /// Typed copy of diaryItem set by AddDiaryEntry. OnEnable and the select handlers read its
        /// nameCode and questNameID.
        /// </summary>
        private DiaryItem _diaryItem;

        #endregion


        #region Properties

        public bool ActiveDiary
        {
            get { return _activeDiary; }
            private set { _activeDiary = value; }
        }

        public Text TextName
        {
            get
            {
                if (_textName == null)
                {
                    _textName = transform.Find("Name").GetComponent(typeof(Text)) as Text;
                }

                return _textName;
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

        /// <summary>
        /// Runs each time the slot is enabled, including when AddDiaryEntry activates it, so the
        /// label picks up the current language font, localized name and quest state.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            Image.sprite = normal;

            TextName.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);
            TextName.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, _diaryItem.nameCode);
            TextName.color = QuestLog.GetQuestState(_diaryItem.questNameID) != QuestState.Active ? normalTextColor : activeTextColor;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            Image.sprite = selected;
            TextName.color = QuestLog.GetQuestState(_diaryItem.questNameID) != QuestState.Active ? normalTextColor : activeTextColor;

            InventoryController.ShowLocalizedDescription(diaryItem);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);

            Image.sprite = normal;
            TextName.color = QuestLog.GetQuestState(_diaryItem.questNameID) != QuestState.Active ? normalTextColor : activeTextColor;
        }

        /// <summary>
        /// Turns the slot on once. It returns false if the slot is already active or no diaryItem
        /// is set. _diaryItem is assigned before SetActive(true) because activation runs OnEnable,
        /// which reads it. Each success raises the new-entry alert.
        /// </summary>
        public bool AddDiaryEntry()
        {
            if (ActiveDiary) return false;

            if (diaryItem != null)
            {
                _diaryItem = diaryItem as DiaryItem;
                gameObject.SetActive(true);
                ActiveDiary = true;
                AlertNewItem = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The base clears the alert, then the slot is hidden and marked inactive so a later
        /// AddDiaryEntry can activate it again.
        /// </summary>
        public override void ResetSlot()
        {
            base.ResetSlot();

            ActiveDiary = false;
            gameObject.SetActive(false);
        }

        #endregion


        #region Serialization

        [RuntimeSerializable()]
        public sealed class DiarySlotData : SlotData
        {
            #region Fields

            public bool activeDiary;
            public bool enable;

            #endregion


            #region Constructors

            public DiarySlotData() { }

            public DiarySlotData(Slot diarySlot)
                : base(diarySlot)
            {
                DiarySlot slot = diarySlot as DiarySlot;
                activeDiary = slot.ActiveDiary;
                enable = slot.gameObject.activeSelf;
            }

            #endregion


            /// <summary>
            /// Only an entry saved as active is replayed. AddDiaryEntry raises the alert, so the
            /// saved alertNewItem is written afterwards to restore whether the entry had been seen.
            /// If the slot is already active, AddDiaryEntry returns false but the saved alert is
            /// still applied.
            /// </summary>
            public override void RestoreSlot(Slot slot)
            {
                DiarySlot itemSlot = slot as DiarySlot;

                if (activeDiary)
                {
                    itemSlot.AddDiaryEntry();
                    itemSlot.AlertNewItem = alertNewItem;
                }
            }
        }
        
        #endregion
    }
}
