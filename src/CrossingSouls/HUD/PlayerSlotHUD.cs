/*
 * Controls one character's small icon in the players HUD. Assigning characterManagerLink copies
 * that character's health into the slider, picks the living or duat sprite by the character's
 * realm, and applies the disabled look at zero health or the normal look otherwise. DisableIcon,
 * NormalIcon and ActiveIcon differ in the background, the slider's visibility, the vertical offset
 * taken from PlayersHUD and the border. The health getters, and NormalIcon, read through the link,
 * so it has to be set before they are used.
 */
using UnityEngine;
using UnityEngine.UI;
using CrossingSouls.Player;

namespace CrossingSouls.HUD {
    public class PlayerSlotHUD : MonoBehaviour {

        public CharacterNames name;

        [Header ("BigPicture Stuff")]
        public RuntimeAnimatorController characterAnimator;

        [Header ("Icon Stuff")]
        public Sprite livingIcon;
        public Sprite duatIcon;
        public Slider healthSlider;
        public Image selectedBorder;
        public Image disabledBackground;

        private RectTransform _panelRectTransform;
        public RectTransform panelRectTransform {
            get {
                // Cached on first use; the Unity object check also fetches the component again if
                // the cached reference was destroyed.
                if (!_panelRectTransform) {
                    _panelRectTransform = GetComponent (typeof (RectTransform)) as RectTransform;
                }

                return _panelRectTransform;
            }
        }

        private Image _icon;
        public Image icon {
            get {
                if (_icon == null) {
                    // Needs a child named Icon that carries an Image.
                    _icon = transform.FindChild ("Icon").GetComponent (typeof (Image)) as Image;
                }

                return _icon;
            }
        }

        private CharacterManager _characterManagerLink;
        public CharacterManager characterManagerLink {
            get {
                return _characterManagerLink;
            }
            set {
                _characterManagerLink = value;
                healthSlider.maxValue = value.CharacterHealth.TotalHealth;
                healthSlider.value = value.CharacterHealth.CurrentHealth;

                icon.sprite = value.Parent.Realm == Realms.Living ? livingIcon : duatIcon;

                // Only exactly zero health gives the disabled look; any other value gives the
                // normal look.
                if (GetCurrentHealth() == 0) {
                    DisableIcon ();
                } else {
                    NormalIcon ();
                }
            }
        }

        public void DisableIcon () {
            disabledBackground.enabled = true;
            healthSlider.gameObject.SetActive (true);
            // The disabled look sits at y +2, the normal look at 0 and the active look at -2.
            panelRectTransform.anchoredPosition = new Vector2 (panelRectTransform.anchoredPosition.x, +PlayersHUD.disabledPlayerIconOffset);
            selectedBorder.enabled = false;
        }

        public void NormalIcon () {
            disabledBackground.enabled = false;
            // Refreshes the slider from the linked character, so NormalIcon throws a
            // NullReferenceException when no link is set.
            healthSlider.value = characterManagerLink.CharacterHealth.CurrentHealth;
            healthSlider.gameObject.SetActive (true);
            panelRectTransform.anchoredPosition = new Vector2 (panelRectTransform.anchoredPosition.x, +PlayersHUD.normalPlayerIconOffset);
            selectedBorder.enabled = false;
        }

        public void ActiveIcon () {
            disabledBackground.enabled = false;
            healthSlider.gameObject.SetActive(false);
            panelRectTransform.anchoredPosition = new Vector2(panelRectTransform.anchoredPosition.x, +PlayersHUD.activePlayerIconOffset);
            // The border colour follows the realm currently shown, not the realm of this slot's
            // character.
            selectedBorder.color = GameManager.RealmManager.isLivingRealm ? PlayersHUD.selectedLivingRealmBorder : PlayersHUD.selectedDuatRealmBorder;
            selectedBorder.enabled = true;
        }

        public void ResetIcon () {
            // Does not touch the link, so it also works on slots that never received a character.
            healthSlider.value = healthSlider.maxValue;
            DisableIcon ();
        }

        public float GetTotalHearths () {
            return characterManagerLink.CharacterHealth.TotalHealth;
        }

        public float GetCurrentHealth () {
            return characterManagerLink.CharacterHealth.CurrentHealth;
        }

        public float GetTotalEnergy () {
            // Fixed at 1 whatever the linked character is.
            return 1;
        }

        public float GetCurrentEnergy () {
            return characterManagerLink.CharacterHealth.CurrentEnergy;
        }
    }
}
