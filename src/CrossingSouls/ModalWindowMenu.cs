/*
 * A reusable confirm dialog. Show localizes a message key and rewires the accept and cancel
 * buttons so each one first hides the window and then runs the given callback. It then activates
 * the panel and moves selection to cancel. Hide restores the selection held before Show. Awake
 * adds sound and cancel entries that play through the MainMenuController's clips and audio source,
 * so a MainMenuController must exist in the scene when this wakes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CrossingSouls
{
    public class ModalWindowMenu : MonoBehaviour
    {

        [Header("Audio")]
        public AudioClip onWindowOpen;
        public AudioClip onWindowClose;

        [Header("References")]
        public Text text;
        public Button accept;
        public Button cancel;
        [Space(20)]
        public GameObject panel;

        GameObject _lastGameObjectSelected;
        EventTrigger _acceptEventTrigger;
        EventTrigger _cancelEventTrigger;

        #region Awake/Init
        void Awake()
        {
            _acceptEventTrigger = accept.GetComponent<EventTrigger>();
            _cancelEventTrigger = cancel.GetComponent<EventTrigger>();
            
            SetupEvents();
        }
        #endregion


        /// <summary>
        /// _text is a key into the Menu localization database, not the text shown.
        /// </summary>
        public void Show(string _text, UnityEngine.Events.UnityAction accept, UnityEngine.Events.UnityAction cancel)
        {
            text.font = i18n.GetFont(i18n.LanguageFontEnum.Menus);
            text.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, _text);

            // RemoveAllListeners clears the previous Show's callbacks. Hide is added first so the
            // window closes before the caller's action runs, and a null action leaves just Hide.
            this.accept.onClick.RemoveAllListeners();
            this.accept.onClick.AddListener(Hide);
            if(accept != null) this.accept.onClick.AddListener(accept);

            this.cancel.onClick.RemoveAllListeners();
            this.cancel.onClick.AddListener(Hide);
            if (cancel != null) this.cancel.onClick.AddListener(cancel);

            panel.SetActive(true);

            // Stored before selection moves to cancel so Hide can restore focus; with cancel as
            // the default, a stray submit declines.
            _lastGameObjectSelected = EventSystem.current.currentSelectedGameObject;
            EventSystem.current.SetSelectedGameObject(this.cancel.gameObject);
        }


        private void Hide()
        {
            panel.SetActive(false);
            EventSystem.current.SetSelectedGameObject(_lastGameObjectSelected);
        }


        private void SetupEvents()
        {
            // Looked up once in Awake; the lambdas below capture this instance.
            MainMenuController _mmc = FindObjectOfType(typeof(MainMenuController)) as MainMenuController;
            EventTrigger.Entry pointerExitCancelEvent = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.Cancel
            };
            // Cancel input on either button plays onBack and calls Hide directly, so the window
            // closes without running the cancel callback.
            pointerExitCancelEvent.callback.AddListener((e) =>
            {
                _mmc.PlayAudio(_mmc.onBack);
                Hide();
            });

            EventTrigger.Entry selectEvent = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.Select
            };
            selectEvent.callback.AddListener((e) =>
            {
                _mmc.PlayAudio(_mmc.onSelected);
            });

            EventTrigger.Entry submitEvent = new EventTrigger.Entry()
            {
                eventID = EventTriggerType.Submit
            };
            submitEvent.callback.AddListener((e) =>
            {
                _mmc.PlayAudio(_mmc.onSubmit);
            });

            // Both buttons share the same three Entry instances.
            _acceptEventTrigger.triggers.Add(pointerExitCancelEvent);
            _acceptEventTrigger.triggers.Add(selectEvent);
            _acceptEventTrigger.triggers.Add(submitEvent);

            _cancelEventTrigger.triggers.Add(pointerExitCancelEvent);
            _cancelEventTrigger.triggers.Add(selectEvent);
            _cancelEventTrigger.triggers.Add(submitEvent);
        }
    }
}
