/*
 * A manual save point. While the active character's interactive area is inside it, it shows a Save
 * prompt, and pressing Interact opens the save conversation. Trigger enter and stay show the
 * prompt and switch the animator flag and particle effects to the inside state; trigger exit
 * reverses all of them. canInteract is read here but never assigned in this class. It gates both
 * the Interact press and the re-showing of the prompt, so its value comes from outside. The
 * ObjectWorldPosition event hides the prompt when this checkpoint's own interactive area is
 * disabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using CrossingSouls.HUD;
using CrossingSouls.SaveSystem;
using CrossingSouls.Player;

using PixelCrushers.DialogueSystem;

namespace CrossingSouls
{
    [RequireComponent(typeof(Animator))]
    public class CheckPoint : MonoBehaviour, IInteractuable
    {
        /// <summary>
        /// Conversation title that Update starts through DialogueManager when Interact is pressed.
        /// </summary>
        public const string SaveDialgue = "Misc/CheckPoint";

        /// <summary>
        /// ON plays while the player is inside and OFF while outside; Awake starts in the outside
        /// state.
        /// </summary>
        public ParticleSystem ON, OFF;

        private Animator _animator;
        private ObjectWorldPosition _owp;
        private Collider2D _interactiveArea;

        #region "IInteractuable implementation"

        public int priority { get; private set; }

        public bool canInteract { get; set; }

        #endregion

        /// <summary>
        /// Removing the handler before adding it keeps repeated enable cycles from subscribing
        /// twice. Unity runs Awake before the first OnEnable, so _owp is already assigned here.
        /// </summary>
        private void OnEnable()
        {
            _owp.OnTriggerDisable2D -= OnTriggerDisable2D;
            _owp.OnTriggerDisable2D += OnTriggerDisable2D;
        }

        private void OnDisable()
        {
            _owp.OnTriggerDisable2D -= OnTriggerDisable2D;

            if (canInteract && !GameManager.ApplicationIsQuitting)
                HUDController.ActionNotification.HideNotification(this);
        }

        private void Awake()
        {
            _owp = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _animator = GetComponent<Animator>();
            // Needs a child named "InteractiveArea" with a Collider2D; without one, Find returns
            // null and this line throws.
            _interactiveArea = transform.Find("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;

            ON.Stop();
            OFF.Play();
        }

        private void Update()
        {
            // The prompt is hidden and the Tutorial dialogue UI is selected before the
            // conversation starts, so the save dialogue opens in that UI.
            if (canInteract && GameManager.State == GameManager.States.Playing && GameManager.InputDeviceController.PlayerInputProfile.Interact.WasPressed)
            {
                HUDController.ActionNotification.HideNotification(this);
                DialogueManager.Instance.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Tutorial);
                DialogueManager.StartConversation(SaveDialgue);
            }
        }

        public void OnTriggerEnter2D(Collider2D other)
        {
            // Skipped while canInteract is already true, so an active prompt isn't shown twice.
            if (!canInteract && GameManager.State == GameManager.States.Playing
                && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea")
                && Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea == other)
            {
                HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Interact, HUD.Notifications.ActionText.Save);
                _animator.SetBool("IsInside", true);
                ON.Play();
                OFF.Stop();
            }
        }

        public void OnTriggerStay2D(Collider2D other)
        {
            // Retries entry on every stay frame, which covers a player who entered while the game
            // wasn't Playing. The full checks run again inside OnTriggerEnter2D.
            if (!canInteract && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
                OnTriggerEnter2D(other);
        }

        public void OnTriggerExit2D(Collider2D other)
        {
            if (GameManager.State == GameManager.States.Playing && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea")
                && Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea == other)
            {
                HUDController.ActionNotification.HideNotification(this);
                _animator.SetBool("IsInside", false);
                ON.Stop();
                OFF.Play();
            }
        }

        /// <summary>
        /// Compares against this checkpoint's own InteractiveArea child, not the player's collider.
        /// </summary>
        private void OnTriggerDisable2D(Collider2D other)
        {
            if (canInteract && other == _interactiveArea)
            {
                HUDController.ActionNotification.HideNotification(this);
            }
        }
    }
}
