/*
 * Controls one inventory page: a button, a panel and the slots inside it. Show opens the panel,
 * refreshes the tab's alert icon from its slots and plays the tab sound. On the next frame it
 * highlights the button and restores the last selection or initSelectable. Hide remembers the
 * selection and closes the panel. Slots hooked with OnSlotSelected hide the tab alert once none of
 * them is still flagged new, and ResetTab resets every slot.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CrossingSouls.GUI.Inventory
{
    public abstract class Tab : MonoBehaviour
    {
        #region Fields

        public string name;
        public Button tabButton;
        public GameObject panel;
        public Slot[] slots;
        public Selectable initSelectable;

        private Image _alertIconImage;
        /// <summary>
        /// Selection saved by Hide and restored by Show. ResetTab clears it, so the next Show
        /// starts from initSelectable.
        /// </summary>
        private GameObject _lastSelectedObject;

        private AudioSource _audioSource;
        #endregion

        #region Properties

        public Image AlertIconImage
        {
            get
            {
                if (_alertIconImage == null)
                {
                    _alertIconImage = tabButton.transform.Find("alertIconImage").GetComponent(typeof(Image)) as Image;
                }

                return _alertIconImage;
            }
        }
        #endregion

        
        #region Main Methods

        void Awake()
        {
            // Requires an AudioSource on this GameObject; Show plays the tab sound through it.
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
        }

        /// <summary>
        /// Ignored while the panel is already open, so the sound and reselection do not repeat.
        /// </summary>
        public virtual void Show(AudioClip moveTab)
        {
            if (IsActive)
                return;

            this.panel.SetActive(true);
            AlertIconImage.enabled = !IsAllItemVisited();
            // Stopping first replaces any clip still playing from a previous tab switch.
            _audioSource.Stop();
            _audioSource.clip = moveTab;
            _audioSource.Play();
            StartCoroutine(WaitOneFrame());
        }

        private IEnumerator WaitOneFrame()
        {
            // Resumes one frame after Show activated the panel.
            yield return null;

            this.tabButton.OnSelect(new PointerEventData(EventSystem.current));

            // Falls back to initSelectable when Hide has not stored a selection or ResetTab
            // cleared it.
            EventSystem.current.SetSelectedGameObject
                (_lastSelectedObject ?? this.initSelectable.gameObject);
        }

        public virtual void Hide()
        {
            if (!IsActive) return;

            this.tabButton.OnDeselect(new BaseEventData(EventSystem.current));

            // Captured before the selection is cleared; afterwards it would be null.
            _lastSelectedObject = EventSystem.current.currentSelectedGameObject;

            EventSystem.current.SetSelectedGameObject(null);

            panel.SetActive(false);
        }

        public virtual void ResetTab()
        {
            // A tab without slots keeps its saved selection and alert icon as they are.
            if (slots == null) return;
            if (slots.Length == 0) return;

            _lastSelectedObject = null;
            AlertIconImage.enabled = false;

            foreach (var slot in slots)
            {
                slot.ResetSlot();
            }
        }

        public bool IsActive
        {
            get { return panel.activeSelf; }
        }

        protected virtual void OnSlotSelected()
        {
            if (IsAllItemVisited())
            {
                AlertIconImage.enabled = false;
            }
        }

        public void CheckAllItemVisited()
        {
            AlertIconImage.enabled = !IsAllItemVisited();
        }

        public bool IsAllItemVisited()
        {
            // An empty slots array counts as all visited.
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i].AlertNewItem)
                    return false;
            }

            return true;
        }
        #endregion
    }
}
