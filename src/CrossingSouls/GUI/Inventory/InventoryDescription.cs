/*
 * Fills the description panel for the selected item with a localized title and description and a
 * portrait. The portrait is the item's portrait at native size or, when the item has none, its
 * normal icon at double scale. A null item, or empty codes, fall back to default localization keys
 * and the default portrait. Up and down arrow images turn gray when the text cannot scroll further
 * that way. The right stick scrolls the text using unscaled time, so Time.timeScale has no effect
 * on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CrossingSouls.GUI.Inventory
{
    public class InventoryDescription : MonoBehaviour
    {
        public Sprite _defaultPortrait;
        public Text title;
        public Text description;
        public GameObject portraitPanel;
        public ScrollRect scrollRect;

        /// <summary>
        /// Pair of arrow images whose colors are recomputed from the scroll rect's state.
        /// </summary>
        [System.Serializable]
        public struct ArrowsNav
        {
            public const int pixelOffset = 3;
            public Image down;
            public Image up;

            public ArrowsNav(Image d, Image u)
            {
                down = d;
                up = u;
            }

            /// <summary>
            /// When the content is no taller than the viewport, both arrows are gray. Otherwise the
            /// position is rounded to two decimals, so 0.996 counts as 1 (the top) and grays the up
            /// arrow, while a value near 0 grays the down arrow.
            /// </summary>
            public void Update(ScrollRect scrollRect)
            {
                var sizeDelta = scrollRect.GetComponent<RectTransform>().sizeDelta;
                if (scrollRect.content.sizeDelta.y <= sizeDelta.y)
                {
                    down.color = up.color = Color.gray;
                }
                else
                {
                    var normalizedPosition = scrollRect.verticalNormalizedPosition.Round(2);

                    up.color = Mathf.Approximately(normalizedPosition, 1f) ? Color.gray : Color.white;
                    down.color = Mathf.Approximately(normalizedPosition, 0f) ? Color.gray : Color.white;
                }
            }
        }

        private Transform _normalPortrait;

        /// <summary>
        /// Found once by child name under portraitPanel and cached. If the child is missing, Find
        /// returns null and the lookup repeats on every access.
        /// </summary>
        public Transform normalPortrait
        {
            get
            {
                if (_normalPortrait == null)
                {
                    _normalPortrait = portraitPanel.transform.Find("Portrait");
                }
                return _normalPortrait;
            }
        }

        private Transform _x2Portrait;

        public Transform x2Portrait
        {
            get
            {
                if (_x2Portrait == null)
                {
                    _x2Portrait = portraitPanel.transform.Find("X2Portrait");
                }
                return _x2Portrait;
            }
        }

        public ArrowsNav arrowNav;

        /// <summary>
        /// The description text is always set before the portrait, because the text step hides the
        /// portrait panel and the portrait methods turn it back on.
        /// </summary>
        public void ShowDescription(Item item)
        {
            if (item == null)
            {
                ShowDescription(string.Empty, string.Empty);
                ShowDescription_PortraitStyle(_defaultPortrait);
            }
            else
            {
                ShowDescription(item.nameCode, item.descriptionCode);

                if (item.portraitIcon == null)
                {
                    // El de los secretos es el icono en vez del retrato
                    ShowDescription_PortraitX2(item.normalIcon);
                }
                else
                {
                    // El normal es el retrato
                    ShowDescription_PortraitStyle(item.portraitIcon);
                }
            }            
        }

        public const string _defaultTitle = "_defaultTitle";
        public const string _defaultDescription = "_defaultDescription";

        /// <summary>
        /// Empty keys fall back to the default keys, and the description gets two trailing line
        /// breaks. The scroll resets to the top (1) before the arrow update is scheduled for the
        /// end of the frame.
        /// </summary>
        void ShowDescription(string _title, string _description)
        {            
            portraitPanel.gameObject.SetActive(false);

            if (string.IsNullOrEmpty(_title))
                _title = _defaultTitle;

            title.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);
            title.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, _title);
            title.gameObject.SetActive(true);

            if (string.IsNullOrEmpty(_description))
                _description = _defaultDescription;

            description.font = i18n.GetFont(i18n.LanguageFontEnum.Pixel);            
            description.text = i18n.FormatTextLoc(description, i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, _description));
            description.text += "\n\n";

            scrollRect.verticalNormalizedPosition = 1f;

            description.gameObject.SetActive(true);

            StartCoroutine(UpdateArrowCO(scrollRect, _description));
        }

        /// <summary>
        /// Waiting until the end of the frame lets layout size the content before the arrow colors
        /// are computed from it.
        /// </summary>
        private IEnumerator UpdateArrowCO(ScrollRect scrollRect, string _description)
        {
            yield return new WaitForEndOfFrame();
            arrowNav.Update(scrollRect);
            
            // se llama otra vez a FormatText para que se le actualice el contentSizeFitter (necesario para el calculo de la flechas asi como para el scroll)
            description.text = i18n.FormatTextLoc(description, i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Inventory, _description));
        }

        void ShowDescription_PortraitStyle(Sprite sprite)
        {            
            portraitPanel.gameObject.SetActive(true);
            
            x2Portrait.gameObject.SetActive(false);
            normalPortrait.gameObject.SetActive(true);

            // Looks for an Image on a child also named Portrait, so the hierarchy needed is
            // Portrait/Portrait.
            var _portrait = normalPortrait.Find("Portrait").GetComponent<Image>();
            _portrait.sprite = sprite;
            _portrait.SetNativeSize();

        }

        void ShowDescription_PortraitX2(Sprite sprite)
        {
            portraitPanel.gameObject.SetActive(true);

            normalPortrait.gameObject.SetActive(false);
            x2Portrait.gameObject.SetActive(true);

            // SetNativeSize followed by a scale of 2 shows the icon at twice its pixel size.
            var _x2Portrait = x2Portrait.Find("Portrait").GetComponent<Image>();
            _x2Portrait.sprite = sprite;
            _x2Portrait.SetNativeSize();
            _x2Portrait.transform.localScale = Vector3.one * 2;            
        }

        /// <summary>
        /// Scroll rate in normalized units per second at full stick deflection.
        /// </summary>
        float speed = 1.25f;
        private void Update()
        {
            if (GameManager.InputDeviceController.InventoryPauseInputProfile.RightStick.State)
            {
                // For example, a full upward stick held for 0.1 seconds adds 1 × 1.25 × 0.1 =
                // 0.125 to the position. The result is then clamped to the range 0..1.
                var hInput = GameManager.InputDeviceController.InventoryPauseInputProfile.RightStick.Value.y * speed * Time.unscaledDeltaTime ;

                scrollRect.verticalNormalizedPosition += hInput;
                scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
                arrowNav.Update(scrollRect);
            }
        }
    }
}
