/*
 * Door that opens and closes through Animator triggers, plays sounds and shows HUD prompts. It
 * asks the path-finding grid to refresh the areas its colliders covered before and after each
 * move. Activable doors are driven by Active and Disable; pressing Interact on them only plays a
 * blocked sound and dialogue. Interactive doors toggle on Interact, and when locked they spend a
 * key from the inventory slot chosen by KeyType to run the unlock sequence. DoorAction is the
 * shared open/close coroutine, and _doorCoroutine marks it as running. Open, locked and key state
 * are saved and loaded under UniqueID, and for a character in the Duat realm the door turns
 * see-through and stops blocking.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls.HUD;
using PixelCrushers.DialogueSystem;
using CrossingSouls.SaveSystem;
using System.Security.Policy;
using System.Collections.Generic;
using Telnoro.PathFinding.Core;
using CrossingSouls.GUI;
using CrossingSouls.GUI.Inventory;

namespace CrossingSouls.HazardsV2
{
    [VoxelBusters.RuntimeSerialization.RuntimeSerializable(false,false)]
    public class InteractiveDoors : Activable,
        VoxelBusters.RuntimeSerialization.IRuntimeSerializable,
        IInteractuable
    {
        /// <summary>
        /// Conversation started when an Interactive door locked with a key is tried.
        /// </summary>
        public const string LOCKED_DOOR_DIALOGUE = "Misc/LockedDoor";
        /// <summary>
        /// Conversation started when an Activable door is tried by hand.
        /// </summary>
        public const string BLOQUED_DOOR_DIALOGUE = "Misc/BloquedDoor";

        #region enum DoorType
        public enum DoorType
        {
            Activable,
            Interactive
        }
        #endregion

        #region enum KeysEnum
        /// <summary>
        /// The numeric values matter: each is the inventory slot index passed to GetSlot and the
        /// locker Animator's KeyType float, e.g. Gold sends 21. A Bloqued (0) door gets no locker
        /// and no locked-door dialogue.
        /// </summary>
        public enum KeysEnum
        {
            Bloqued,
            Silver = 20,
            Gold = 21
        }
        #endregion

        #region Inspector variables
        public DoorType doorType = DoorType.Activable;
        /// <summary>
        /// Only Interactive doors read this; while it is true, Interact tries to spend a key
        /// instead of toggling.
        /// </summary>
        public bool locked = false;

        [SerializeField]
        private KeysEnum _keyType;
        public KeysEnum KeyType
        {
            get { return _keyType; }
            // Refreshes _keySlot for any key but Bloqued; setting Bloqued leaves the previous slot
            // in place.
            private set
            {
                _keyType = value;
                if (_keyType != KeysEnum.Bloqued)
                    _keySlot = GUIController.InventaryController.GetSlot<KeySlot>((int)ItemPosition.TabsEnum.Inventary, ((int)_keyType));
            }
        }
        
        [Header("SFX")]
        public AudioClip openingDoor;
        public AudioClip closingDoor;
        public AudioClip tryingToOpen;
        #endregion

        #region Protected variables
        protected Animator _animator;
        protected ObjectWorldPosition _objectWorldPosition;
        protected AudioSource _audioSource;
        protected Collider2D _interactiveArea;
        protected Collider2D[] _collider;
        protected Animator _lockerAnim;
        #endregion

        #region Private variables
        private bool _isInside;
        private bool _isOpen;
        /// <summary>
        /// Collider bounds captured before each move, one per entry of _collider and in the same
        /// order, so old and new areas can be paired in the grid update.
        /// </summary>
        private List<Bounds> _oldBounds = new List<Bounds>(4);
        private KeySlot _keySlot;
        #endregion

        #region Coroutines
        /// <summary>
        /// Non-null while DoorAction runs; Update ignores toggles until it is cleared.
        /// </summary>
        private Coroutine _doorCoroutine;
        #endregion

        #region Serialization data
        [UniqueIdentifier, SerializeField]
        private string _uniqueID;
        #endregion

        #region Unity methods
        private void Awake ()
		{
            SerializedManager.Add(UniqueID, this);
            
            _animator = GetComponent(typeof(Animator)) as Animator;
            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _audioSource = GetComponentInChildren(typeof(AudioSource)) as AudioSource;
            _interactiveArea = transform.Find("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;
            _collider = Utils.GetAllComponentsInHierarchy<Collider2D>(transform.Find("Collider"));
            _lockerAnim = transform.Find("Locker").GetComponent(typeof(Animator)) as Animator;
            // The starting state decides whether the door begins open.
            isActive = (startingState == States.Active) ? true : false;
            _isOpen = isActive;
        }

        private void Start()
        {
            // Looks up the slot even for Bloqued, which uses slot index 0.
            _keySlot = GUIController.InventaryController.GetSlot<KeySlot>((int)ItemPosition.TabsEnum.Inventary, ((int)KeyType));
            // The locker receives the key type only when it is already shown.
            if (_lockerAnim.gameObject.activeSelf)
                _lockerAnim.SetFloat("KeyType", (float)KeyType);
        }
        
        protected override void OnEnable()
        {
            base.OnEnable();
            // Removing before adding keeps a repeated enable from subscribing twice.
            Player.PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChangedHandler;
            Player.PlayerManager.OnActiveCharacterChanged += OnActiveCharacterChangedHandler;

            _objectWorldPosition.OnTriggerDisable2D -= OnTriggerDisable2D;
            _objectWorldPosition.OnTriggerDisable2D += OnTriggerDisable2D;

            _objectWorldPosition.OnTriggerEnable2D -= OnTriggerEnable2D;
            _objectWorldPosition.OnTriggerEnable2D += OnTriggerEnable2D;
        }

        private void OnActiveCharacterChangedHandler(Player.CharacterManager newCharacter)
        {
            // A character in Duat passes through the door colliders; a character in any other
            // realm collides with them again.
            foreach (Collider2D collider2D in _collider)
                Physics2D.IgnoreCollision(collider2D, newCharacter.Parent.Collider, newCharacter.Parent.Realm == Realms.Duat);

            if (doorType == DoorType.Interactive)
                _interactiveArea.enabled = newCharacter.Parent.Realm != Realms.Duat;
            // In Duat the prompt is off and the sprite drops to half alpha; elsewhere alpha
            // returns to 1.
            if (newCharacter.Parent.Realm == Realms.Duat)
            {
                _interactiveArea.enabled = false;
                Color color = _objectWorldPosition.SpriteRenderer.color;
                color.a = 0.5f;
                _objectWorldPosition.SpriteRenderer.color = color;
            }
            else
            {
                Color color = _objectWorldPosition.SpriteRenderer.color;
                color.a = 1f;
                _objectWorldPosition.SpriteRenderer.color = color;                
                if (doorType == DoorType.Interactive)
                {
                    // An Interactive door is unusable only when locked with Bloqued; an Activable
                    // door offers its prompt only while inactive, that is, closed.
                    if (locked && KeyType == KeysEnum.Bloqued)
                        _interactiveArea.enabled = false;
                    else
                        _interactiveArea.enabled = true;
                }
                else if (doorType == DoorType.Activable)
                    _interactiveArea.enabled = !isActive;
            }
        }

        void OnTriggerEnable2D(Collider2D _myCollider)
        {
            // Applies the same realm rule to a collider that ObjectWorldPosition reports as
            // enabled.
            Physics2D.IgnoreCollision(_myCollider, Player.PlayerManager.Instance.ActiveCharacter.Parent.Collider, Player.PlayerManager.IsActiveCharacterFromDuat());
        }

        private void OnDisable()
        {
            Player.PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChangedHandler;

            _objectWorldPosition.OnTriggerDisable2D -= OnTriggerDisable2D;
            _objectWorldPosition.OnTriggerEnable2D -= OnTriggerEnable2D;

            // Skips hiding the prompt while the application quits.
            if (canInteract && !GameManager.ApplicationIsQuitting)
                HUDController.ActionNotification.HideNotification(this);
        }

        void Update()
        {
            // Needs the player inside, canInteract set and Interact pressed this frame.
            if (_isInside && canInteract && GameManager.InputDeviceController.PlayerInputProfile.Interact.WasPressed)
            {
                if (doorType == DoorType.Activable)
                {
                    _audioSource.Stop();
                    _audioSource.clip = tryingToOpen;
                    _audioSource.Play();
                    DialogueManager.Instance.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Bubble);
                    DialogueManager.StartConversation(BLOQUED_DOOR_DIALOGUE, Player.PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea.transform, transform);
                }
                else
                {
                    if (locked)
                    {
                        // Short-circuiting means RemoveKey runs only when a slot exists and holds
                        // at least one key; only a successful removal unlocks.
                        if ((_keySlot != null) && (_keySlot.Quantity > 0) && (_keySlot.RemoveKey(1)))
                        {
                            // The prompt is turned off at once so the unlock sequence cannot be
                            // started again while it plays.
                            _interactiveArea.enabled = false;
                            _isInside = false;
                            StartCoroutine(UnlockDoorCO());
                        }
                        else
                        {
                            _audioSource.Stop();
                            _audioSource.clip = tryingToOpen;
                            _audioSource.Play();
                            // A Bloqued door plays the sound but shows no dialogue.
                            if (KeyType != KeysEnum.Bloqued)
                            {
                                DialogueManager.Instance.GetComponent<DialogueSelector>().Select(DialogueSelector.DialogueUIType.Bubble);
                                DialogueManager.StartConversation(LOCKED_DOOR_DIALOGUE, Player.PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea.transform, transform);
                            }
                        }
                    }
                    else if (_doorCoroutine == null)
                    {
                        // Toggles from the current layer 0 state: an Open tag closes, a Close tag
                        // or the Idle state opens, and any other state does nothing.
                        if (_animator.GetCurrentAnimatorStateInfo(0).IsTag("Open"))
                            _doorCoroutine = StartCoroutine(DoorAction("Close", closingDoor));
                        else if (_animator.GetCurrentAnimatorStateInfo(0).IsTag("Close") || _animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                            _doorCoroutine = StartCoroutine(DoorAction("Open", openingDoor));
                    }
                }
            }
        }

        #endregion

        #region CoRoutines
        IEnumerator UnlockDoorCO()
        {
            // UnlockDoor may run on an unlocked door; then only the open step happens.
            if (locked)
            {
                _lockerAnim.SetTrigger("Unlock");
                yield return new WaitForEndOfFrame();
                yield return new WaitForSeconds(_lockerAnim.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            }
            _doorCoroutine = StartCoroutine(DoorAction("Open", openingDoor));
            // locked is cleared only after the open finishes, so DoorAction still sees the door as
            // locked.
            yield return _doorCoroutine;
            locked = false;
        }

        IEnumerator LockDoorCO(KeysEnum keyenum)
        {
            // An open door is closed first, and the lock waits for that animation.
            if (_isOpen)
            {
                _doorCoroutine = StartCoroutine(DoorAction("Close", closingDoor));
                yield return _doorCoroutine;
            }
            locked = true;
            // Bloqued doors are locked without showing the locker.
            if (keyenum != KeysEnum.Bloqued)
            {
                _lockerAnim.gameObject.SetActive(true);
                // LockDoor sets KeyType before starting this, so it equals keyenum.
                _lockerAnim.SetFloat("KeyType", (float)KeyType);
                _lockerAnim.SetTrigger("Lock");
                yield return new WaitForEndOfFrame();
                yield return new WaitForSeconds(_lockerAnim.GetCurrentAnimatorClipInfo(0)[0].clip.length);
            }
        }

        IEnumerator DoorAction(string trigger, AudioClip audio)
        {
            // Bounds are taken before the trigger so they describe where the colliders were.
            _oldBounds.Clear();
            foreach (Collider2D collider2D in _collider)
                _oldBounds.Add(collider2D.bounds);

            _animator.SetTrigger(trigger);
            // The prompt is off and the player counts as outside during the move, so Update cannot
            // start a second move.
            _interactiveArea.enabled = false;
            _isInside = false;
            HUDController.ActionNotification.HideNotification(this);
            
            _audioSource.clip = audio;
            _audioSource.Play();

            // The frame wait lets the Animator enter the triggered state, so the length read is
            // that of the new clip.
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(0)[0].clip.length);

            // Afterward an unlocked Interactive door offers its prompt again; an Activable door
            // offers it only once closed.
            if (doorType == DoorType.Interactive && !locked)
                _interactiveArea.enabled = true;
            else if (doorType == DoorType.Activable)
                _interactiveArea.enabled = (trigger == "Close") ? true : false;
            
            // Open sets both flags true, Close sets both false.
            isActive = _isOpen = ((trigger == "Open") ? true : false);

            // For each collider, asks the grid to refresh both the old area and the new one, keyed
            // by hash codes, on the object's shadow level.
            for (int i = 0; i < _collider.Length;i++  )
            {
                UpdateGridRequestManager.RequestUpdateGrid(_oldBounds[i].GetHashCode(), _oldBounds[i], _objectWorldPosition.ShadowLevel);
                UpdateGridRequestManager.RequestUpdateGrid(_collider[i].GetHashCode(), _collider[i].bounds, _objectWorldPosition.ShadowLevel);
            }
                
            // Clearing the handle lets Update start the next toggle.
            _doorCoroutine = null;
        }
        #endregion

        public void LockDoor(int keyNum)
        {
            // The int is converted directly, e.g. 20 gives Silver; the setter then refreshes the
            // key slot.
            KeyType = (KeysEnum)System.Enum.ToObject(typeof(KeysEnum), keyNum);
            StartCoroutine(LockDoorCO(KeyType));
        }

        public void UnlockDoor()
        {
            StartCoroutine(UnlockDoorCO());
        }

        #region IInteractuable methods

        public void OnTriggerEnter2D(Collider2D other)
        {
            // Reacts only during play, and only to the active character's own interactive area.
            if (GameManager.State == GameManager.States.Playing && other.CompareTagAndLayer( "Player", "InteractiveArea" ) && Player.PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
            {
                _isInside = true;
                // Prompt text: Activable doors say Open; locked Interactive doors say Unlock, or
                // Open when Bloqued; unlocked ones say Close when open and Open otherwise.
                HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Interact, 
                    (doorType == DoorType.Activable) ? HUD.Notifications.ActionText.Open : (
                    locked ? ((KeyType == KeysEnum.Bloqued) ? HUD.Notifications.ActionText.Open : HUD.Notifications.ActionText.Unlock) :
                    (_isOpen ? HUD.Notifications.ActionText.Close : HUD.Notifications.ActionText.Open)));
            }
        }

        public void OnTriggerStay2D(Collider2D other)
        {
            // While canInteract is false, repeats the enter logic on every stay so the prompt can
            // still come up.
            if (!canInteract && other.CompareTagAndLayer( "Player", "InteractiveArea" ))
            {
                OnTriggerEnter2D(other);
            }
        }

        public void OnTriggerExit2D(Collider2D other)
        {
            if (GameManager.State == GameManager.States.Playing && other.CompareTagAndLayer( "Player", "InteractiveArea" ) && Player.PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
            {
                _isInside = false;
                HUDController.ActionNotification.HideNotification(this);
            }
        }

        private void OnTriggerDisable2D(Collider2D other)
        {
            // Hides the prompt only when the disabled collider is this door's interactive area.
            if (canInteract && other == _interactiveArea)
            {
                _isInside = false;
                HUDController.ActionNotification.HideNotification(this);
            }
        }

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
        #endregion

        #region Activable methods
        public override void Disable()
        {
            // Only an open door closes; any running move is stopped and replaced.
            if (isActive)
            {
                if (_doorCoroutine != null)
                     StopCoroutine(_doorCoroutine);
                _doorCoroutine = StartCoroutine(DoorAction("Close", closingDoor));
            }
        }

        public override void Active()
        {
            // isActive changes only when DoorAction finishes, so a second call during the move
            // restarts it.
            if (!isActive)
            {
                if (_doorCoroutine != null)
                    StopCoroutine(_doorCoroutine);
                _doorCoroutine = StartCoroutine(DoorAction("Open", openingDoor));
            }
        }

        public override void Restore ()
        {
            isActive = _isOpen = true;
            // Normalized time 1 jumps to the end of the OpenDoor state without playing it.
            _animator.Play("OpenDoor", 0, 1f);
        }
        #endregion

        #region IRuntimeSerializable
        public string UniqueID
        {
            get { return _uniqueID; }
        }

        public void WriteSerializationData(VoxelBusters.RuntimeSerialization.RuntimeSerializationInfo _info)
        {
            _info.AddValue("_isOpen", _isOpen);
            // Lock state and key are saved only for Interactive doors.
            if (doorType == DoorType.Interactive)
            {
                _info.AddValue("_locked", locked);
                _info.AddValue("_keyType", KeyType);
            }
        }

        public object ReadSerializationData(VoxelBusters.RuntimeSerialization.RuntimeSerializationInfo _info)
        {
            // Fetches its own references, so loading does not depend on Awake having run.
            _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _audioSource = GetComponentInChildren(typeof(AudioSource)) as AudioSource;
            _interactiveArea = transform.Find("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;
            _collider = Utils.GetAllComponentsInHierarchy<Collider2D>(transform.Find("Collider"));
            
            // Bounds taken before the loaded state is applied; they are paired with the current
            // bounds in the delayed grid update.
            _oldBounds.Clear();
            foreach (Collider2D collider2D in _collider)
                _oldBounds.Add(collider2D.bounds);

            isActive = _isOpen = _info.GetValue<bool>("_isOpen", false);

            _lockerAnim = transform.Find("Locker").GetComponent(typeof(Animator)) as Animator;
            _animator = GetComponent(typeof(Animator)) as Animator;

            if (doorType == DoorType.Interactive)
            {
                // The state is forced only when the Animator is initialized.
                if (_animator.isInitialized)
                    _animator.Play((_isOpen) ? "OpenDoor" : "CloseDoor", 0, 1f);
                locked = _info.GetValue<bool>("_locked", false);
                // Assigned through the setter so _keySlot matches the loaded key.
                KeyType = _info.GetValue<KeysEnum>("_keyType", false);
                // The locker is shown and locked only for a locked door with a real key; otherwise
                // it is hidden.
                if (KeyType != KeysEnum.Bloqued && locked)
                {
                    _lockerAnim.gameObject.SetActive(true);
                    _lockerAnim.SetFloat("KeyType", (float)KeyType);
                    _lockerAnim.SetTrigger("Lock");
                }
                else
                    _lockerAnim.gameObject.SetActive(false);
            }
            else 
            {
                if (_animator.isInitialized)
                    _animator.Play((_isOpen) ? "OpenDoor" : "CloseDoor", 0, 1f);
                // Activable doors offer the prompt only while closed.
                _interactiveArea.enabled = (_isOpen) ? false : true;
            }

            // StartCoroutine needs an active, enabled component, so the grid refresh is skipped
            // otherwise; when it runs, it waits one second first.
            if (isActiveAndEnabled)
            {
                StartCoroutine(new WaitForSecondsWithAction(1f, () =>
                {
                    for (int i = 0; i < _collider.Length; i++)
                    {
                        UpdateGridRequestManager.RequestUpdateGrid(_oldBounds[i].GetHashCode(), _oldBounds[i], _objectWorldPosition.ShadowLevel);
                        UpdateGridRequestManager.RequestUpdateGrid(_collider[i].GetHashCode(), _collider[i].bounds, _objectWorldPosition.ShadowLevel);
                    }
                }));
            }
            // Returns this instance as the loaded object.
            return this;
        }
        #endregion
    }
}
