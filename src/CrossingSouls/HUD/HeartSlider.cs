/*
 * Shows health as a row of hearts, each drawn by a red and a white Image whose fillAmount runs
 * from 0 to 1. Init takes as many hearts as the character has total health (rounded up), widens
 * the rect to match, hides the rest and fills them from current health, with the last heart partly
 * filled. The two coroutines first snap one layer to the new value and then animate the other
 * layer toward it. RemoveHeartsCO snaps the red layer and lets the white layer drain right to
 * left. AddHeartsCO snaps the white layer and lets the red layer refill left to right.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CrossingSouls.HUD {
    public class HeartSlider : MonoBehaviour {
        /// <summary>
        /// Rect width per shown heart; for example, 3 hearts give a width of 27.
        /// </summary>
        public const int pixelPerHeart = 9;
        /// <summary>
        /// Multiplies deltaTime into the Lerp factor t, so t reaches 1 after 0.8 seconds and the
        /// fill lands on its target at the latest then.
        /// </summary>
        public const float timeHeartAnim = 1.25f;

        [Header("Hearts")]
        public List<Image> redHearts;
        public List<Image> whiteHearts;

        [Header("Curve")]
        public AnimationCurve animationCurve;

        private int _totalHearts = 0;
        public int totalHearts {
            get {
                return _totalHearts;
            }
        }

        private float _currentValue = 0;
        public float currentValue {
            get {
                return _currentValue;
            }
            set {
                _currentValue = value;
            }
        }

        List<Image> _redHearts = new List<Image>();
        List<Image> _whiteHearts = new List<Image>();

        RectTransform rectTransform = null;

        void Awake () {
            rectTransform = GetComponent (typeof (RectTransform)) as RectTransform;
        }

        public void Init (PlayerSlotHUD playerSlotHUD) {
            // Called by hand so rectTransform is set even when Init runs before Unity has called
            // Awake.
            Awake ();

            _totalHearts = Mathf.CeilToInt (playerSlotHUD.GetTotalHearths ());

            rectTransform.sizeDelta = new Vector2 (_totalHearts * pixelPerHeart, rectTransform.sizeDelta.y);
            
            _redHearts.Clear ();
            _whiteHearts.Clear ();

            // Both serialized lists need at least _totalHearts entries or GetRange throws, and
            // whiteHearts needs as many entries as redHearts for the loop below.
            _redHearts.AddRange (redHearts.GetRange (0, _totalHearts));
            _whiteHearts.AddRange (whiteHearts.GetRange (0, _totalHearts));

            // Deixar todos o coracoes desabilitados, em seguida ligar apenas os coracoes referente ao personagem
            for (int i = 0; i < redHearts.Count; i++) {
                redHearts[i].enabled = i < _totalHearts;
                redHearts[i].fillAmount = 1f;
                whiteHearts[i].enabled = i < _totalHearts;
                whiteHearts[i].fillAmount = 1f;
            }

            currentValue = playerSlotHUD.GetCurrentHealth ();

            float remainder = currentValue - ((int) currentValue);

            // Example with 4 hearts and health 2.5: i runs 3 and 2 (while i > 1) and empties them,
            // then remainder 0.5 half-fills heart 2, leaving two full, one half and one empty.
            for (int i = _redHearts.Count - 1; i > (int) currentValue - 1; i--) {
                _redHearts[i].fillAmount = 0f;
                _whiteHearts[i].fillAmount = 0f;
            }

            if (remainder > 0) {
                _redHearts[(int) currentValue].fillAmount = remainder;
                _whiteHearts[(int) currentValue].fillAmount = remainder;
            }
        }

        public IEnumerator RemoveHeartsCO (float newCurrentValue) {
            int intPart = (int) newCurrentValue;
            float decimalPart = newCurrentValue - intPart;

            float t;

            currentValue = newCurrentValue;

            // The red layer jumps straight to the new value, so only the white layer animates down
            // behind it.
            for (int i = _totalHearts - 1; i >= 0; i--) {
                _redHearts[i].fillAmount = i < intPart ? 1f : 0f;
            }
            
            if (intPart < _totalHearts) {
                _redHearts[intPart].fillAmount = decimalPart;
            }

            // Drains each white heart above intPart one after another from the right, and handles
            // the heart at intPart afterward. Example with 4 hearts and new value 1.5: hearts 3
            // and 2 drain to 0, then heart 1 drains to 0.5.
            for (int i = _totalHearts - 1; i > (int) intPart; i--) {
                t = 0f;
                // Stops just above empty and snaps to 0 below, so each heart ends exactly empty.
                while (_whiteHearts[i].fillAmount > 0.01f) {
                    t += Time.deltaTime * timeHeartAnim;
                    _whiteHearts[i].fillAmount = Mathf.Lerp (_whiteHearts[i].fillAmount, 0f, t);
                    yield return null;
                }

                _whiteHearts[i].fillAmount = 0f;
            }

            if (intPart < _totalHearts) {
                t = 0f;
                // When the white heart is already at or below decimalPart, the loop is skipped and
                // the heart is just set to decimalPart.
                while (_whiteHearts[intPart].fillAmount > decimalPart) {
                    t += Time.deltaTime * timeHeartAnim;
                    _whiteHearts[intPart].fillAmount = Mathf.Lerp (_whiteHearts[intPart].fillAmount, decimalPart, t);
                    yield return null;
                }

                _whiteHearts[intPart].fillAmount = decimalPart;
            }
        }

        public IEnumerator AddHeartsCO (float newCurrentValue) {
            int intPart = (int) newCurrentValue;
            float decimalPart = newCurrentValue - intPart;

            float oldValue = currentValue;
            currentValue = newCurrentValue;

            for (int i = (int) oldValue; i < _totalHearts; i++) {
                _whiteHearts[i].fillAmount = i < (int) newCurrentValue ? 1 : 0;
            }

            if (intPart < _totalHearts) {
                _whiteHearts[intPart].fillAmount = decimalPart;
            }

            float t;

            // Red hearts that are already full fail the while test and pass at once, so only
            // hearts that were lower animate, one at a time, left to right.
            for (int i = 0; i < (int) newCurrentValue; i++) {
                t = 0;

                while (_redHearts[i].fillAmount < 1) {
                    t += Time.deltaTime * timeHeartAnim;
                    _redHearts[i].fillAmount = Mathf.Lerp (_redHearts[i].fillAmount, 1, t);
                    yield return null;
                }

                _redHearts[i].fillAmount = 1;
            }

            if (intPart < _totalHearts) {
                t = 0;

                while (_redHearts[intPart].fillAmount < decimalPart) {
                    t += Time.deltaTime * timeHeartAnim;
                    _redHearts[intPart].fillAmount = Mathf.Lerp (_redHearts[intPart].fillAmount, decimalPart, t);
                    yield return null;
                }

                _redHearts[intPart].fillAmount = decimalPart;
            }

            currentValue = newCurrentValue;
        }
    }

}
