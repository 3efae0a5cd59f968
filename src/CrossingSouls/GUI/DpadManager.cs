/*
 * Drives the d-pad quick-item HUD. Each frame while the game is Playing and the character can act,
 * a d-pad press selects the right, up or left item slot. The UseItem button then uses the selected
 * slot and plays the use or fail sound. _current is the only selection state. It is cleared when
 * its slot runs empty or becomes non-interactable. When the active character leaves the Living
 * realm, the left and right slots are switched off and only up stays usable. SetActive and Reset
 * are called by other code to show the panel or rebind every slot.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CrossingSouls.Player;
using CrossingSouls.GUI.Inventory;

namespace CrossingSouls.GUI
{
    public class DpadManager : MonoBehaviour
    {
        public DpadItemSlot up;
        public DpadItemSlot right;
        public DpadItemSlot left;

        public DpadKeySlot gold;
        public DpadKeySlot silver;

        [Header("Audios")]
        public AudioClip onSelect;
        public AudioClip onUseItem;
        public AudioClip onFail;

        private DpadItemSlot _current;
        private AudioSource _audioSource;
        private GameObject _panel;

        public bool CanShowHUD { get; set; }

        void Awake()
        {
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
            // A child named Panel must exist.
            _panel = transform.FindChild("Panel").gameObject;

            CanShowHUD = true;
        }

        void OnEnable()
        {
            // Selecting the remembered slot again restores its highlighted look after the manager
            // is re-enabled.
            if (_current)
            {
                _current.OnSelect(new PointerEventData(EventSystem.current));
            }

            // Removing before adding keeps a single subscription across repeated enables.
            PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChanged;
            PlayerManager.OnActiveCharacterChanged += OnActiveCharacterChanged;
        }

        void OnDisable()
        {
            PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChanged;
        }

        void OnActiveCharacterChanged(CharacterManager activeCharacter)
        {
            if (activeCharacter.Parent.Realm == Realms.Living)
            {
                // The Normal trigger is fired only when the slot was off, so repeated character
                // changes do not retrigger it.
                if (!left.interactable)
                {
                    left.interactable = true;
                    left.Animator.SetTrigger("Normal");
                }

                if (!right.interactable)
                {
                    right.interactable = true;
                    right.Animator.SetTrigger("Normal");
                }
            }
            else
            {
                // Dropping a left or right selection means UseItem cannot reach a slot that was
                // just disabled. An up selection is kept.
                if (_current == left || _current == right)
                {
                    _current.OnDeselect(null);
                    _current = null;
                }
                left.interactable = false;
                right.interactable = false;
            }
        }

        bool CanUseDpad()
        {
            bool canUse = true;
            // Each &= adds one condition. The checks do not short-circuit, so
            // PlayerManager.Instance.ActiveCharacter is read even when this is disabled.
            canUse &= isActiveAndEnabled; // Check if the gameObject is enabled
            canUse &= CanShowHUD; // Check if the Environment allows to do it
            // Compound assignment binds loosest, so this is canUse & (Grounded || Resting).
            canUse &= PlayerManager.Instance.ActiveCharacter.CharacterController.State == CSCharacterController.States.Grounded
                || PlayerManager.Instance.ActiveCharacter.CharacterController.State == CSCharacterController.States.Resting;  // Check if the character is in certain state
            canUse &= PlayerManager.Instance.ActiveCharacter.CharacterHealth.State == CharacterHealth.States.Alive; // Check if the player character is dead because in SonAsuna script is used to revive
            canUse &= PlayerManager.Instance.ActiveCharacter.CharacterDamage.State == CharacterDamage.States.Normal;  // Check if the character is in certain state

            return canUse;
        }

        void Update()
        {
            if (GameManager.State != GameManager.States.Playing)
            {
                return;
            }
            if (!CanUseDpad())
            {
                return;
            }

            // The else-if chain allows only one selection per frame, and right beats up, which
            // beats left, when both are pressed at once.
            if (right.interactable && GameManager.InputDeviceController.PlayerInputProfile.DPadRight.WasPressed)
            {
                SelectSlot(right);
            }
            else if (up.interactable && GameManager.InputDeviceController.PlayerInputProfile.DPadUp.WasPressed)
            {
                SelectSlot(up);
            }
            else if (left.interactable && GameManager.InputDeviceController.PlayerInputProfile.DPadLeft.WasPressed)
            {
                SelectSlot(left);
            }

            // Using an item is checked on its own, so a selection and a use can happen in the same
            // frame.
            if (GameManager.InputDeviceController.PlayerInputProfile.UseItem.WasPressed)
            {
                // The fail sound also plays when nothing is selected or the cooldown is still
                // running.
                if (_current != null && _current.UseDpad())
                {
                    _audioSource.PlayOneShot(onUseItem);
                    // An emptied slot is deselected and forgotten, so further presses fail until a
                    // new slot is picked.
                    if (_current.ItemLink.Quantity == 0)
                    {
                        _current.OnDeselect(null);
                        _current = null;
                    }
                }
                else
                {
                    _audioSource.PlayOneShot(onFail);
                }
            }
        }

        void SelectSlot(DpadItemSlot slot)
        {
            // Se deselecciona el anterior
            if (_current)
            {
                // The old slot is deselected first so two slots never look selected together.
                // Picking the same slot again deselects it, reselects it and replays the sound.
                _current.OnDeselect(new PointerEventData(EventSystem.current));
            }
            _audioSource.PlayOneShot(onSelect);
            _current = slot;
            // Se activa el onSelect del boton
            _current.OnSelect(new PointerEventData(EventSystem.current));
        }

        public void SetActive(bool state)
        {
            // The panel stays hidden whenever CanShowHUD is false, whatever state is passed.
            _panel.SetActive(CanShowHUD ? state : false);
            if (CanShowHUD)
            {
                if (state)
                {
                    if (_current != null)
                    {
                        _current.OnSelect(new PointerEventData(EventSystem.current));
                    }

                    // The realm rules are applied again for the current character so left and
                    // right match it when the panel appears.
                    OnActiveCharacterChanged(PlayerManager.Instance.ActiveCharacter);
                }
            }
        }

        public void Reset()
        {
            // Reset allows the HUD again and rebinds all five slots. _current is kept.
            CanShowHUD = true;

            up.ResetSlot();
            right.ResetSlot();
            left.ResetSlot();
            gold.ResetSlot();
            silver.ResetSlot();
        }
    }
}
