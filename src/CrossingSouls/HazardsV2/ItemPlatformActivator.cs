/*
 * Acts as one item socket of a platform. While the active character's interactive area overlaps
 * it, it shows an interact prompt. When interact is pressed and the inventory slot for
 * itemToRemove holds at least one item, it consumes one, plays the Active animation and the
 * onPutIt clip, waits timeToWait seconds and calls OnFinish. The InteractiveArea child collider
 * starts disabled. InitItem arms the socket, and RestoreItem marks it used without consuming
 * anything. canInteract gates input and prompt hiding, but nothing in this class sets it.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.GUI;
using CrossingSouls.Player;
using System;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;
namespace CrossingSouls.HazardsV2
{
    /* Esta clase se utiliza para dar información sobre el estado del item necesario */
    public class ItemPlatformActivator : MonoBehaviour,IInteractuable
    {
        public Item itemToRemove;
        public Action OnFinish;

        /*Notifications info*/
        #region Notifications

        #region HUD.INotificable implementation

        public ActionText actionText = ActionText.Observe;

        #endregion

        #endregion

        public float timeToWait = 2;
        public AudioClip onPutIt;
        private Animator _animator;
        private ObjectWorldPosition _objectWorldPosition;
        private Collider2D _interactiveArea;
        private bool _isUsed;
        private ItemSlot _itemSlot;
        private AudioSource _audioSource;

        void Awake()
        {
            if (itemToRemove != null)
            {
                // The slot is looked up once here. If itemToRemove is null, the slot stays null
                // and a press never consumes anything.
                _itemSlot = GUIController.InventaryController.GetSlot<ItemSlot>(0, itemToRemove.itemPosition.slotIndex);
            }
            _animator = GetComponent(typeof(Animator)) as Animator;
            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            // A child named InteractiveArea with a Collider2D is required. It is disabled so no
            // prompt appears until InitItem enables it.
            _interactiveArea = transform.FindChild("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;
            _interactiveArea.enabled = false;
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
        }

        void OnEnable()
        {
            // Removing before adding keeps exactly one subscription even if OnEnable runs more
            // than once.
            _objectWorldPosition.OnTriggerDisable2D -= OnTriggerDisable2D;
            _objectWorldPosition.OnTriggerDisable2D += OnTriggerDisable2D;
        }

        void OnDisable()
        {
            _objectWorldPosition.OnTriggerDisable2D -= OnTriggerDisable2D;

            // The HUD is not touched while the application is quitting.
            if (canInteract && !GameManager.ApplicationIsQuitting)
            {
                HUDController.ActionNotification.HideNotification(this);
            }
        }

        void Update()
        {
            if (canInteract && !_isUsed && GameManager.InputDeviceController.PlayerInputProfile.Interact.WasPressed)
            {
                StartCoroutine(ActiveItem());
            }
        }

        IEnumerator ActiveItem()
        {
            yield return null;
            
            //Se mira si estan activados los items que se necesitan para poder activar la plataforma si es asi se activa la plataforma
            if (_itemSlot != null && _itemSlot.Quantity > 0)
            {
                // This is set before the wait, so Update starts no new coroutine during the
                // timeToWait delay.
                _isUsed = true;
                _interactiveArea.enabled = false;
                _itemSlot.RemoveItem(1);
                _animator.SetTrigger("Active");
                HUDController.ActionNotification.HideNotification(this);
                _audioSource.Stop();
                _audioSource.clip = onPutIt;
                _audioSource.Play();
                yield return new WaitForSeconds(timeToWait);
                // MainPlatformActivator assigns its Next here, so finishing this socket arms the
                // next one.
                if (OnFinish != null)
                {
                    OnFinish();
                }
            }
        }

        #region Public
            /// <summary>
            /// Used to set the animation to Idle and activate the trigger.
            /// </summary>
            public void InitItem()
            {
                // Re-enabling the collider lets the trigger callbacks fire and show the prompt.
                _interactiveArea.enabled = true;
                _animator.SetTrigger("Idle");
            }

            /// <summary>
            /// Used to Restore the state when the item is activated.
            /// </summary>
            public void RestoreItem()
            {
                // This reaches the same end state as a consumed socket, but with no item removed,
                // no sound played and no OnFinish call.
                _isUsed = true;
                _interactiveArea.enabled = false;
                _animator.SetTrigger("Active");
            }
        #endregion

        #region Collider Methods
        public void OnTriggerEnter2D(Collider2D other)
        {

            // The prompt is shown only in Playing state, and only for the active character's own
            // interactive area.
            if (GameManager.State == GameManager.States.Playing && Utils.CompareTagAndLayer(other, "Player"
                , "InteractiveArea") && PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
            {
                HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Interact, actionText);
            }
        }

        public void OnTriggerStay2D(Collider2D other)
        {
            // While canInteract is false, the entry check re-runs on every stay callback.
            if (!canInteract && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
            {
                OnTriggerEnter2D(other);
            }

        }

        public void OnTriggerExit2D(Collider2D other)
        {
            if (GameManager.State == GameManager.States.Playing && Utils.CompareTagAndLayer(other, "Player"
                , "InteractiveArea") && PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
            {
                HUDController.ActionNotification.HideNotification(this);
                //Aqui se mira si es la que toca porque otras interact triggers se cierran por otros medios (temporizador par el rango y demás)
            }
        }

        /// <summary>
        /// This is raised through ObjectWorldPosition when a trigger is disabled. It hides the
        /// prompt for this socket's own area, as happens when the socket is consumed.
        /// </summary>
        void OnTriggerDisable2D(Collider2D other)
        {
            if (canInteract && other == _interactiveArea)
            {
                HUDController.ActionNotification.HideNotification(this);
            }
        }
        #endregion

        /// <summary>
        /// This stays at its default of 0, because nothing in this class sets it.
        /// </summary>
        public int priority
        {
            get;
            private set;
        }

        public bool canInteract
        {
            get;
            set;
        }
    }
}
