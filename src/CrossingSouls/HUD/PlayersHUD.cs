/*
 * Keeps the row of character slots and the living and duat big icons in step with the player's
 * characters. Each slot is addressed by the int value of its character's CharacterName. Init
 * resets every slot, links the slots to the available characters, hides the HUD, subscribes to the
 * static realm and switch events and only then sets _configured. SetActive shows the HUD only
 * while canShowHUD is true and repaints it from PlayerManager.Instance. ChangeHUDCharacter moves
 * the active look to the new character's slot and reconfigures the big icon of that character's
 * realm.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CrossingSouls.Player;

namespace CrossingSouls.HUD {
    public class PlayersHUD : MonoBehaviour {

        /// <summary>
        /// Vertical anchoredPosition values that PlayerSlotHUD applies for its active, normal and
        /// disabled looks.
        /// </summary>
        public const int activePlayerIconOffset = (int)-2;
        public const int normalPlayerIconOffset = (int)0;
        public const int disabledPlayerIconOffset = (int)+2;

        [SerializeField] [Header ("Switch")] Image switchImage = null;
        [SerializeField] Sprite switchOn = null;
        [SerializeField] Sprite switchOff = null;
        /// <summary>
        /// Indexed by CharacterName cast to int, so the list order must match the enum and hold an
        /// entry for every value in use.
        /// </summary>
        [SerializeField] [Header ("Smalls Icon")] List<PlayerSlotHUD> allIconSlots = new List<PlayerSlotHUD> ();

        [SerializeField] [Header ("Living BigIcon")] BigIcon livingModule = null;
        [SerializeField] [Header ("Duat BigIcon")] BigIcon duatModule = null;

        private PlayerSlotHUD _activeSlot = null;
        private BigIcon _activeBigIcon;

        public static Color selectedDuatRealmBorder = new Color (0.07f, 0.815f, 1f);
        public static Color selectedLivingRealmBorder = Color.white;

        public bool canShowHUD { get; set; }

        public BigIcon LivingModule { get { return livingModule; } }
        public BigIcon DuatModule { get { return duatModule; } }

        /// <summary>
        /// Until Init has finished, ChangeHUDCharacter returns without doing anything.
        /// </summary>
        private bool _configured = false;

        [Header ("Audios")]
        public AudioClip onCharacterChange;
        private AudioSource _audioSource;

        void Awake () {
            _audioSource = GetComponent (typeof (AudioSource)) as AudioSource;
        }

        public void Init (PlayerManager instance) {
            _configured = false;
            canShowHUD = true;

            duatModule.panel.SetActive (false);
            
            allIconSlots.ForEach (x => {
                x.ResetIcon ();
            });

            UpdateIcons (instance);

            // Init leaves the HUD hidden; SetActive(false) does not repaint.
            SetActive (false);

            // Removing each handler before adding it keeps a single subscription when Init runs
            // more than once. OnDestroy removes them because the events are static and would
            // otherwise keep calling this object.
            RealmManager.OnRealmChanged -= RealmManager_OnRealmChanged;
            RealmManager.OnRealmChanged += RealmManager_OnRealmChanged;

            PlayerManager.OnCanSwitchChanged -= PlayerManager_OnCanSwitchChanged;
            PlayerManager.OnCanSwitchChanged += PlayerManager_OnCanSwitchChanged;

            PlayerManager.OnHasDuatStoneChanged -= PlayerManager_OnHasDuatStoneChanged;
            PlayerManager.OnHasDuatStoneChanged += PlayerManager_OnHasDuatStoneChanged;

            _configured = true;
        }

        void OnDestroy () {
            RealmManager.OnRealmChanged -= RealmManager_OnRealmChanged;
            PlayerManager.OnCanSwitchChanged -= PlayerManager_OnCanSwitchChanged;
            PlayerManager.OnHasDuatStoneChanged -= PlayerManager_OnHasDuatStoneChanged;
        }

        private void UpdateIcons (PlayerManager playerManager) {
            CharacterManager activeCharacter = playerManager.ActiveCharacter;
            _activeBigIcon = activeCharacter.Parent.Realm == Realms.Living ? livingModule : duatModule;
            // Setting characterManagerLink below replaces this look with the normal or disabled
            // look based on the linked character's health.
            allIconSlots.ForEach (x => x.DisableIcon ());

            for (int i = 0; i < playerManager.LivingCharacters.AvailableCharacters.Count; i++) {
                int j = (int) playerManager.LivingCharacters.AvailableCharacters[i].CharacterName;
                allIconSlots[j].characterManagerLink = playerManager.LivingCharacters.AvailableCharacters[i];

                //bigIcon e slot ativo
                if (j == (int) activeCharacter.CharacterName) {
                    _activeSlot = allIconSlots[j];
                    _activeSlot.ActiveIcon ();
                    _activeBigIcon.ConfigureBigIcon (allIconSlots[j]);
                }
            }

            for (int i = 0; i < playerManager.DuatCharacters.AvailableCharacters.Count; i++) {
                int j = (int) playerManager.DuatCharacters.AvailableCharacters[i].CharacterName;
                allIconSlots[j].characterManagerLink = playerManager.DuatCharacters.AvailableCharacters[i];
                // Duat slots are forced to the disabled look whatever their health. An active duat
                // character's slot is only recorded as _activeSlot.
                allIconSlots[j].DisableIcon ();
                if (playerManager.DuatCharacters.AvailableCharacters[i] == activeCharacter) _activeSlot = allIconSlots[j];
            }
        }

        public void Repaint (PlayerManager playerManager) {
            // Everything starts disabled. Duat slots stay disabled unless the Duat realm is
            // current.
            allIconSlots.ForEach (x => x.DisableIcon ());

            for (int i = 0; i < playerManager.LivingCharacters.AvailableCharacters.Count; i++) {
                int j = (int) playerManager.LivingCharacters.AvailableCharacters[i].CharacterName;
                allIconSlots[j].characterManagerLink = playerManager.LivingCharacters.AvailableCharacters[i];
                
                // Outside the active slot, a slot gets the normal look only when switching within
                // its realm is allowed. The check for the active character runs afterward, so the
                // active look overrides.
                if (playerManager.CanSwitchLivings) {
                    allIconSlots[j].NormalIcon ();
                } else {
                    allIconSlots[j].DisableIcon ();
                }

                if (j == (int) playerManager.ActiveCharacter.CharacterName) {
                    allIconSlots[j].ActiveIcon ();
                }
            }

            if (GameManager.RealmManager.isDuatRealm) {
                for (int i = 0; i < playerManager.DuatCharacters.AvailableCharacters.Count; i++) {
                    int j = (int) playerManager.DuatCharacters.AvailableCharacters[i].CharacterName;
                    allIconSlots[j].characterManagerLink = playerManager.DuatCharacters.AvailableCharacters[i];
                    
                    if (playerManager.CanSwitchDuats) {
                        allIconSlots[j].NormalIcon ();
                    } else {
                        allIconSlots[j].DisableIcon ();
                    }

                    if (j == (int) playerManager.ActiveCharacter.CharacterName) {                        
                        allIconSlots[j].ActiveIcon ();
                    }
                }
            }
        }

        public void ChangeHUDCharacter(CharacterManager activeCharacter) {
            
            if (!_configured) {
                return;
            }

            // _activeSlot must already be set; UpdateIcons sets it when the active character is in
            // either list.
            _activeSlot.NormalIcon ();
            _activeSlot = allIconSlots[(int) activeCharacter.CharacterName];
       
            _activeSlot.ActiveIcon ();
            _activeBigIcon = activeCharacter.Parent.Realm == Realms.Living ? livingModule : duatModule;
            _activeBigIcon.ConfigureBigIcon (_activeSlot);

            // The change sound plays only while the HUD is visible in the hierarchy.
            if (gameObject.activeInHierarchy) {
                _audioSource.PlayOneShot (onCharacterChange);
            }
        }

        private void RealmManager_OnRealmChanged (Realms newRealm) {
            // Only a switch to Living is handled, by hiding the duat big icon; a switch to Duat
            // changes nothing here.
            if (newRealm == Realms.Living) {
                duatModule.Hide ();
            }
        }

        private void PlayerManager_OnCanSwitchChanged (Realms realm, bool newState) {
            if (newState) {
                allIconSlots.ForEach(x => {
                    // Touches only linked slots of the realm that changed and skips the active
                    // character, so its active look stays.
                    if (x.characterManagerLink != null && x.characterManagerLink.Parent.Realm == realm) {
                        if (x.characterManagerLink != PlayerManager.Instance.ActiveCharacter) {
                            x.NormalIcon();
                        }
                    }
                });
            } else {
                allIconSlots.ForEach(x => {
                    if (x.characterManagerLink != null && x.characterManagerLink.Parent.Realm == realm) {
                        if (x.characterManagerLink != PlayerManager.Instance.ActiveCharacter) {
                            x.DisableIcon();
                        }
                    }
                });
            }
        }

        private void PlayerManager_OnHasDuatStoneChanged (bool newState) {
            
        }

        public void SetActive (bool value) {
            // When canShowHUD is false the HUD is hidden whatever value is passed, and it is not
            // repainted.
            gameObject.SetActive (canShowHUD ? value : false);

            if (value && canShowHUD) {
                Repaint (PlayerManager.Instance);
            }
        }
    }
}
