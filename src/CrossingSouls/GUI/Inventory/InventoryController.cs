/*
 * Runs the inventory window: it opens and closes the panel from input, switches tabs, adds items,
 * profiles and diary entries, and saves and restores slot contents. Each frame, Update first
 * checks the shared window stack and handles input only while this window is on top. Show pushes
 * the window, remembers the current game state and switches to the in-game menu state. Hide pops
 * the window and restores the remembered state. Saving goes through InventoryData, which copies
 * every slot into per-tab lists and, on load, writes them back and sends collection counts to the
 * achievement controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

using PixelCrushers.DialogueSystem;

using CrossingSouls.Player;
using CrossingSouls.Core;
using CrossingSouls.Audio;
using UnityEngine.UI;
using Candlelight.UI;

using VoxelBusters.RuntimeSerialization;
using CrossingSouls.Quest;

namespace CrossingSouls.GUI.Inventory
{
    [RuntimeSerializable(saveChildren: false)]
    public class InventoryController : MonoBehaviour, IWindows , IRuntimeSerializable
    {
        /// <summary>
        /// Indexed by the int value of ItemPosition.TabsEnum. AddDiary, AddProfile and
        /// InventoryData use fixed indices, with 2 as the diary tab and 3 as the profile tab, so at
        /// least four tabs are needed.
        /// </summary>
        public Tab[] tabs;
        public GameObject panel;
        public HyperText legend;
        public InventoryDescription inventoryDescription;

        /// <summary>
        /// Localization keys looked up in the Inventory database for the hint line. The secret
        /// key's text is appended after the default text when a SecretSlot is selected.
        /// </summary>
        public const string _defaultLegend = "_defaultLegend";
        public const string _secretLegend = "_secretLegend";

        [Header("Audio")]
        public AudioClip openInventory,closeInventory,moveTab,selectedSlot;

        private CanvasGroup _canvasGroup;
        private AudioSource _audioSource;

        /// <summary>
        /// Game state in effect before Show switched to IngameMenu; Hide restores it.
        /// </summary>
        private GameManager.States _cacheState;
        /// <summary>
        /// Kept between openings, so Show reopens the inventory on the last tab that was viewed.
        /// </summary>
        private int _tabNavigationIndex;

        /// <summary>
        /// Sets the fixed ID that the runtime serialization interface uses to identify this object.
        /// </summary>
        protected InventoryController()
        {
            UniqueID = "InventoryController";
        }

        /// <summary>
        /// Whether the window is open is decided by the panel's active flag, not by this
        /// component's.
        /// </summary>
        public bool IsActive { get { return panel.activeSelf; } set { panel.SetActive(value); } }

        /// <summary>
        /// One-shot callback. Hide invokes it and then clears it, so a subscriber fires on the next
        /// close only.
        /// </summary>
        public Action OnHide;

        Tab currentTab;
        
        /// <summary>
        /// Public because GUIController.Init calls it directly. Update, Show and Hide all depend on
        /// the two cached components it sets.
        /// </summary>
        public void Awake()
        {
            _canvasGroup = panel.GetComponent(typeof(CanvasGroup)) as CanvasGroup;
            _audioSource = GetComponent<AudioSource>();
        }

        IEnumerator FillQuests() 
        {
            string[] quest = new string[]{"LT_01_TheGang","LT_02_LakeCorpse","LT_03_MisteryStone","LT_04_Sparky","LT_05_PurpleSkulls","LT_06_Kevin","LT_07_Family","LT_08_Forest","LT_09_BackToTajunga",
                                          "LT_10_Refugees","LT_11_Cave","LT_12_OldWest","LT_14_Piramid","LT_15_Osis","LT_16_Sacrifice"};
            
            for (int i = 0; i < quest.Length; i++)
            {
                AddDiary(quest[i]);
                yield return null;
            }

            UnityEngine.Debug.Log("Add All Quest");
        }

        IEnumerator FillProfiles()
        {
            yield return null;
            int[] profiles = new int[] { 101,102,103,105,106,104,108,109,9,10,121,401,603,601,602,701,501,111,110,13,12,11,14,15,1001,1103,302,403,1101,16 };

            for (int i = 0; i < profiles.Length; i++)
            {
                AddProfile(profiles[i]);
                yield return null;
            }
            UnityEngine.Debug.Log("Add All Profiles");
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription, even if OnEnable
        /// runs twice without an OnDisable in between.
        /// </summary>
        private void OnEnable()
        {
            Slot.OnSelectedHandlerEvent -= OnMoveHandlerSlot;
            Slot.OnSelectedHandlerEvent += OnMoveHandlerSlot;

            QuestTrackerController.OnQuestStateChangeHandler -= HandleOnQuestStateChangeDelegate;
            QuestTrackerController.OnQuestStateChangeHandler += HandleOnQuestStateChangeDelegate;
        }

        private void OnDisable()
        {
            Slot.OnSelectedHandlerEvent -= OnMoveHandlerSlot;

            QuestTrackerController.OnQuestStateChangeHandler -= HandleOnQuestStateChangeDelegate;
        }

        /// <summary>
        /// Runs on any slot selection. It resets the hint line to the localized default text and
        /// appends the secret hint for a SecretSlot. The selection sound plays only for
        /// AxisEventData (directional navigation), so other kinds of selection are silent.
        /// </summary>
        void OnMoveHandlerSlot(Slot s, BaseEventData evendata)
        {
            legend.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);
            legend.text = legend.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, _defaultLegend);
            
            if (s is SecretSlot)
                legend.text += " " + i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, _secretLegend);

            if (evendata is AxisEventData)
            {
                _audioSource.Stop();
                _audioSource.clip = selectedSlot;
                _audioSource.Play();
            }
        }

        /// <summary>
        /// The window-stack check comes first, so nothing below runs while another window is on
        /// top. Canvas interactivity follows whether this window is the top one. While closed, the
        /// inventory opens only if the player is alive and the game is in the Playing state.
        /// </summary>
        void Update()
        {
            if (GUIController.windows.Count > 0)
            {
                _canvasGroup.interactable = GUIController.windows.Peek() == this;
                if (GUIController.windows.Peek() != this)
                    return;
            }
                        
            if (IsActive)
            {
                if (GameManager.InputDeviceController.InventoryPauseInputProfile.Cancel.WasPressed 
                    || GameManager.InputDeviceController.InventoryPauseInputProfile.Inventory.WasPressed )
                {
                    Hide();
                }
            }
            else
            {
                if (GameManager.InputDeviceController.PlayerInputProfile.Inventory.WasPressed && PlayerManager.PlayerIsAlive && GameManager.State == GameManager.States.Playing)
                {
                    Show();
                }
            }

            // IsActive is checked again after the open/close step. Tab input is therefore handled
            // in the same frame the inventory opens, and skipped in the frame it closes.
            if (IsActive)
            {
                if (GameManager.InputDeviceController.InventoryPauseInputProfile.NextTab.WasPressed)
                {
                    NextTab();
                }

                if (GameManager.InputDeviceController.InventoryPauseInputProfile.PreviousTab.WasPressed)
                {
                    PreviousTab();
                }
            }
        }

        /// <summary>
        /// Returns null for an out-of-range tab index, an empty tab, or a slot that is not of type
        /// T. slotIndex must lie within the tab's slot array.
        /// </summary>
        public T GetSlot<T>(int tabIndex, int slotIndex) where T : Slot
        {
            if (tabIndex >= 0 && tabIndex < tabs.Length)
                if (tabs[tabIndex] != null)
                    return tabs[tabIndex].slots[slotIndex] as T;
            return null;
        }

        /// <summary>
        /// Places the item at its own ItemPosition, and only an ItemTab accepts items, so a null
        /// item or a non-item tab gives false. On success, the uppercased item name picks at most
        /// one collection achievement, tested in the order VHS, GAME, SECRET, CASSETTE. For
        /// example, a name containing both GAME and SECRET unlocks only the cartridges achievement.
        /// </summary>
        public bool AddItem(Item item, int amount = 1)
        {
            bool added = false;
            if (item == null)
                return added;

            int tabIndex = (int)item.itemPosition.tab;
            if (tabIndex >= 0 && tabIndex < tabs.Length)
            {
                Tab t = tabs[tabIndex];
                if (t != null)                
                    if (t is ItemTab)
                        added = ((ItemTab)t).AddItem(item.itemPosition.slotIndex, item, amount);
                
                if(added)
                {
                    if (item.name.ToUpper().Contains("VHS"))
                    {
                        GameManager.AchivementController.UnlockAchivement(AchivementEnum.ACHI_INV_VHS);
                    }
                    else if (item.name.ToUpper().Contains("GAME"))
                    {
                        GameManager.AchivementController.UnlockAchivement(AchivementEnum.ACHI_INV_CARTRIDGES);
                    }
                    else if (item.name.ToUpper().Contains("SECRET"))
                    {
                        GameManager.AchivementController.UnlockAchivement(AchivementEnum.ACHI_INV_SECRET_FILES);
                    }
                    else if (item.name.ToUpper().Contains("CASSETTE"))
                    {
                        GameManager.AchivementController.UnlockAchivement(AchivementEnum.ACHI_INV_CASSETTES);
                    }
                }                        
            }
            return added;
        }

        /// <summary>
        /// The profile achievement and the HUD notification fire only when the profile tab's
        /// AddProfile returns true. A rejected ID shows nothing.
        /// </summary>
        public void AddProfile(double ID)
        {
            ProfileTab p = tabs[3] as ProfileTab;

            if (p != null)
            {
                if(p.AddProfile(ID))
                {
                    GameManager.AchivementController.UnlockAchivement(AchivementEnum.ACHI_INV_PROFILES);
                    HUD.HUDController.EventNotification.ShowProfileNotification();
                }
            }
        }

        /// <summary>
        /// The diary notification appears only when the diary tab reports that the entry was added.
        /// </summary>
        public void AddDiary(string questNameID)
        {
            DiaryTab d = tabs[2] as DiaryTab;

            if (d != null)
            {
                if(d.AddDiary(questNameID))
                {
                    HUD.HUDController.EventNotification.ShowDiaryNotification();
                }
            }
        }

        /// <summary>
        /// Adds a diary entry when a quest in the MainQuest group becomes Active. All other groups
        /// and states are ignored.
        /// </summary>
        void HandleOnQuestStateChangeDelegate(string title, QuestState newState)
        {
            if (QuestLog.GetQuestGroup(title) == "MainQuest" && newState == QuestState.Active)
            {
                AddDiary(title);               
            }
        }

        public static void ShowLocalizedDescription(Item item)
        {
            GUIController.InventaryController.inventoryDescription.ShowDescription(item);
        }

        /// <summary>
        /// Increments the index and wraps it with Modulo over the tab count; with 4 tabs, index 3
        /// becomes 4 and wraps to 0. The old tab is hidden before the new one is shown. currentTab
        /// must already have been set by Show.
        /// </summary>
        public void NextTab()
        {
            _tabNavigationIndex = (_tabNavigationIndex = ++_tabNavigationIndex).Modulo(tabs.Length);

            currentTab.Hide();
            currentTab = tabs[_tabNavigationIndex];
            currentTab.Show(moveTab);

        }

        /// <summary>
        /// Steps back and wraps with Modulo. From index 0 the decrement gives -1, so the tab lookup
        /// relies on Modulo turning -1 into the last index.
        /// </summary>
        public void PreviousTab()
        {
            _tabNavigationIndex = (_tabNavigationIndex = --_tabNavigationIndex).Modulo(tabs.Length);

            currentTab.Hide();
            currentTab = tabs[_tabNavigationIndex];
            currentTab.Show(moveTab);
        }

        /// <summary>
        /// Performs no wrapping, so index must be a valid position in tabs.
        /// </summary>
        public void GoToTab(int index)
        {
            _tabNavigationIndex = index;
            currentTab.Hide();
            currentTab = tabs[index];
            currentTab.Show(moveTab);
        }

        /// <summary>
        /// Loads the item asset from Resources by path and reports whether its slot holds at least
        /// one. A path that loads nothing throws UnityException instead of returning false.
        /// </summary>
        public bool HasItem(string rute)
        {
            Item i = Resources.Load<Item>(rute);            

            if (i != null)
            {
                ItemSlot s = GetSlot<ItemSlot>((int)i.itemPosition.tab, i.itemPosition.slotIndex);
                return s.Quantity > 0;
            }

            throw new UnityException("La ruta del item pasado no es correcta");            
        }
        
        /// <summary>
        /// Returns early if already open, so the window is never pushed twice. The previous state
        /// is cached before switching to IngameMenu, and both mixers move to their inventory
        /// snapshots over 0.25 seconds. Each tab then runs CheckAllItemVisited, and the remembered
        /// tab is shown.
        /// </summary>
        public void Show()
        {
            if (IsActive)
                return;

            
            GUIController.windows.Push(this);

            _cacheState = GameManager.State;
            GameManager.ChangeState( GameManager.States.IngameMenu);

            // Setup audio
            AudioManager.Instance.MusicAmbienceMixer.FindSnapshot("Pause-Inventory").TransitionTo(0.25f);
            AudioManager.Instance.SFXMixer.FindSnapshot("Inventory").TransitionTo(0.25f);

            IsActive = true;

            for (int i = 0; i < tabs.Length; i++)
                tabs[i].CheckAllItemVisited();

            currentTab = tabs[_tabNavigationIndex];
            currentTab.Show(moveTab);

            _audioSource.Stop();
            _audioSource.clip = openInventory;
            _audioSource.Play();

        }

        /// <summary>
        /// Pop removes whatever window is on top, so Hide should be called while this window is the
        /// top one, as Update ensures. After hiding every tab, the mixers return to the current
        /// scene's snapshots. "Default" is used when the scene has no audio info or leaves a
        /// snapshot unset.
        /// </summary>
        public void Hide()
        {
            if (!IsActive)
                return;

            GUIController.windows.Pop();
                        
            GameManager.ChangeState(_cacheState);

            int i;
            for (i = 0; i < tabs.Length; i++)
            {
                tabs[i].Hide();
            }

            IsActive = false;
            
            _audioSource.Stop();
            _audioSource.clip = closeInventory;
            _audioSource.Play();
            
            var currScene = SceneManager.GetActiveScene();
            var sceneSnapshotInfo = AudioManager.GetSceneAudioInfo(currScene.name);
            
            string SnapshotBackground = sceneSnapshotInfo != null && sceneSnapshotInfo.SnapshotBackground ? sceneSnapshotInfo.SnapshotBackground.name : "Default";
            string SnapshotSFX = sceneSnapshotInfo != null && sceneSnapshotInfo.SnapshotSFX ? sceneSnapshotInfo.SnapshotSFX.name : "Default";

            AudioManager.Instance.MusicAmbienceMixer.FindSnapshot(SnapshotBackground).TransitionTo(0.25f);
            AudioManager.Instance.SFXMixer.FindSnapshot(SnapshotSFX).TransitionTo(0.25f);

            if (OnHide != null)
            {
                OnHide.Invoke();
                OnHide = null;
            }
        }

        /// <summary>
        /// Delegates to each tab's ResetTab.
        /// </summary>
        public void Reset()
        {
            foreach (var t in tabs)
                t.ResetTab();
        }

        /// <summary>
        /// Stored under the key _inventoryData, and ReadSerializationData reads the same key.
        /// </summary>
        public void WriteSerializationData(RuntimeSerializationInfo _info)
        {
            InventoryData _data = new InventoryData(this);
            _info.AddValue("_inventoryData", _data);
        }

        /// <summary>
        /// Restores into this existing instance and returns it as the deserialized object.
        /// </summary>
        public object ReadSerializationData(RuntimeSerializationInfo _info)
        {
            _info.GetValue<InventoryData>("_inventoryData").Restore(this);
            return this;
        }

        public string UniqueID { get; private set; }
    }

    /// <summary>
    /// Save snapshot of the inventory: one list of SlotData per tab, in the same order as the
    /// controller's tabs.
    /// </summary>
    [RuntimeSerializable(useParameterlessConstructor:true)]
    public struct InventoryData
    {
        [RuntimeSerializeField]
        private List<Slot.SlotData>[] _data;

        public InventoryData(InventoryController _inventoryController)
        {                        
            // Fixed at four lists, matching the four fixed tab indices used below.
            _data = new List<Slot.SlotData>[4];

            Store(_inventoryController.tabs[0],0);
            Store(_inventoryController.tabs[1],1);
            Store(_inventoryController.tabs[2],2);
            Store(_inventoryController.tabs[3],3);
        }

        /// <summary>
        /// Appends entries in slot order, one for each slot of the five listed types. A slot of any
        /// other type adds no entry.
        /// </summary>
        private void Store(Tab tab,int index) 
        {
            _data[index] = new List<Slot.SlotData>();

            for (int i = 0; i < tab.slots.Length; ++i)
            {
                Slot _slot = tab.slots[i];                
                if (_slot is ItemSlot)
                {
                    _data[index].Add(new ItemSlot.ItemSlotData(_slot));
                }
                else if (_slot is KeySlot)
                {
                    _data[index].Add(new KeySlot.KeySlotData(_slot));
                }
                else if (_slot is SecretSlot )
                {
                    _data[index].Add(new SecretSlot.SecretSlotData(_slot));
                }
                else if (_slot is ProfileSlot)
                {
                    _data[index].Add(new ProfileSlot.ProfileSlotData(_slot));
                }
                else if (_slot is DiarySlot)
                {
                    _data[index].Add(new DiarySlot.DiarySlotData(_slot));
                }
            }
        }

        /// <summary>
        /// Writes each saved list back into its tab and calls IsAllItemVisited on it. It then
        /// counts filled slots in the collections tab over inclusive ranges of seven: 0–6 secret
        /// files, 7–13 VHS, 14–20 cassettes and 21–27 cartridges. Together with the count of active
        /// profiles in tab 3, these are pushed as achievement stats and then stored. The
        /// achievement controller must be a SteamController, because the as-cast yields null
        /// otherwise.
        /// </summary>
        public void Restore(InventoryController _inventoryController)
        {
            Restore(ref _inventoryController.tabs[0], 0).IsAllItemVisited();
            Restore(ref _inventoryController.tabs[1], 1).IsAllItemVisited();
            Restore(ref _inventoryController.tabs[2], 2).IsAllItemVisited();
            Restore(ref _inventoryController.tabs[3], 3).IsAllItemVisited();

            int secretFiles = TotalItemsOf(_inventoryController.tabs[1], 0, 6);
            int vHs = TotalItemsOf(_inventoryController.tabs[1], 7, 13);
            int cassettes = TotalItemsOf(_inventoryController.tabs[1], 14, 20);
            int cartridges = TotalItemsOf(_inventoryController.tabs[1],21, 27);

            
            int profiles = TotalProfiles(_inventoryController.tabs[3]);

            (GameManager.AchivementController as SteamController).RestoreStat(AchivementEnum.ACHI_INV_SECRET_FILES, secretFiles);
            (GameManager.AchivementController as SteamController).RestoreStat(AchivementEnum.ACHI_INV_VHS, vHs);
            (GameManager.AchivementController as SteamController).RestoreStat(AchivementEnum.ACHI_INV_CASSETTES, cassettes);
            (GameManager.AchivementController as SteamController).RestoreStat(AchivementEnum.ACHI_INV_CARTRIDGES, cartridges);

            (GameManager.AchivementController as SteamController).RestoreStat(AchivementEnum.ACHI_INV_PROFILES, profiles);

            (GameManager.AchivementController as SteamController).StoreStats();            
        }
        /// <summary>
        /// Leaves the tab unchanged when no list was saved for it. Otherwise slot i receives saved
        /// entry i, so the list needs at least as many entries as the tab has slots.
        /// </summary>
        private Tab Restore(ref Tab tab, int index)
        {
            if (_data == null || _data[index] == null)
                return tab;

            for (int i = 0; i < tab.slots.Length; ++i)
            {
                Slot _slot = tab.slots[i];
                Slot.SlotData _slotData = _data[index][i];
                _slotData.RestoreSlot(_slot);
            }
            return tab;
        }
        /// <summary>
        /// Counts the slots from..to, both inclusive, whose Item is set; for example, 0 to 6 covers
        /// seven slots. Every slot in the range must be an ItemSlot, or the cast throws.
        /// </summary>
        private int TotalItemsOf(Tab tab, int from,int to)
        {
            int total = 0;

            for (int i = from; i <= to ; i++)
            {
                ItemSlot slot = (ItemSlot)tab.slots[i];
                if (slot.Item != null)
                    total++;
            }
            return total;
        }
        /// <summary>
        /// Every slot in the tab must be a ProfileSlot for the cast to succeed. Only slots with
        /// ActiveProfile set are counted.
        /// </summary>
        private int TotalProfiles(Tab tab)
        {
            int total = 0;

            for (int i = 0; i <tab.slots.Length; i++)
            {
                ProfileSlot slot = (ProfileSlot)tab.slots[i];
                if(slot.ActiveProfile)
                    total++;
            }
            return total;
        }
    }
}
