using UnityEngine;
using System.Collections;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls;
using CrossingSouls.Entity;
using CrossingSouls.Player;
using CrossingSouls.SaveSystem;
using CrossingSouls.GUI.Inventory;
using CrossingSouls.GUI;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;

[RuntimeSerializable(false, false)]
public class Coffer : EntityRealm, IRuntimeSerializable,IInteractuable {
    public Item item;

    /// <summary>
    /// Holds the animator for this Coffer
    /// </summary>
    protected Animator _animator;

    /// <summary>
    /// True if this coffer has been opened
    /// </summary>
    protected bool _isOpened;

    /// <summary>
    /// True if the player is inside de object interactive area
    /// </summary>
    protected bool _isInside;

    /// <summary>
    /// World positionable of this object
    /// </summary>
    private ObjectWorldPosition _owp;

    /// <summary>
    /// Maintains the coffer interactive area collider
    /// </summary>
    private Collider2D _interactiveArea;

    /// <summary>
    /// Holds the coffer interactive area
    /// </summary>
    private GameObject _interactive;

    /// <summary>
    /// Holds the coffer collider area
    /// </summary>
    private GameObject _collider;

    /// <summary>
    /// DONT TOUCH THIS VALUE IN PLAY MODE. IT IS SERIALIZED
    /// </summary>
    [UniqueIdentifier][SerializeField]
    private string _uniqueID;

    /// <summary>
    /// Get the Interactive game object
    /// </summary>
    /// <value>The interactive GameObject.</value>
    public GameObject Interactive
    {
        get
        {
            if (_interactive == null)
            {
                _interactive = transform.Find("InteractiveArea").gameObject;
            }
            return _interactive;
        }
    }

    /// <summary>
    /// Get the Collider game object
    /// </summary>
    /// <value>The collider.</value>
    public GameObject Collider
    {
        get
        {
            if (_collider == null)
            {
                _collider = transform.Find("Collider").gameObject;
            }
            return _collider;
        }
    }

    public int priority { get; private set; }

    public bool canInteract { get; set; }

    public string UniqueID
    {
        get
        {
            return _uniqueID;
        }
    }

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        SerializedManager.Add(UniqueID, this);
        _animator = GetComponent(typeof(Animator)) as Animator;
        _owp = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        _interactiveArea = transform.Find("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;
    }

    /// <summary>
    /// This function is called when the object becomes enabled and active.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        _owp.OnTriggerDisable2D -= OnTriggerDisable2D;
        _owp.OnTriggerDisable2D += OnTriggerDisable2D;
        _owp.OnTriggerEnable2D -= OnTriggerEnabled2D;
        _owp.OnTriggerEnable2D += OnTriggerEnabled2D;
    }

    private void OnTriggerEnabled2D (Collider2D collider) {
        ToggleInteractive(GameManager.RealmManager.ActiveRealm);
    }

    /// <summary>
    /// This function is called when the behaviour becomes disabled or inactive.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        _owp.OnTriggerDisable2D -= OnTriggerDisable2D;
        _owp.OnTriggerEnable2D -= OnTriggerEnabled2D;
        if (canInteract && !GameManager.ApplicationIsQuitting) HUDController.ActionNotification.HideNotification(this);
    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    void Update()
    {
        if (_isInside && canInteract && !_isOpened && GameManager.State == GameManager.States.Playing && GameManager.InputDeviceController.PlayerInputProfile.Interact.WasPressed)
        {
            _isOpened = true;
            StartCoroutine(OpenCoffer());
        }
    }

    /// <summary>
    /// Open the cofre
    /// </summary>
    IEnumerator OpenCoffer()
    {
        // open state
        _animator.SetTrigger("Open");
        HUDController.ActionNotification.HideNotification(this);
        yield return new WaitForEndOfFrame();

        // Wait a time
        yield return new WaitForSeconds(_animator.GetCurrentAnimatorClipInfo(0)[0].clip.length / 2f);
        if (GUIController.InventaryController.AddItem(item, 1))
        {
            GUIController.PopupNotification.Show(item);
        }
        else
        {
            _isOpened = false;
        }
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (!_isInside && !_isOpened && GameManager.State == GameManager.States.Playing && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") && PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
        {
            _isInside = true;
            HUDController.ActionNotification.ShowNotification(
                this,
                InputImageController.InputImageType.Interact,
                ActionText.Open
            );
        }
    }

    public void OnTriggerStay2D (Collider2D other) {
        if (!canInteract && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea")) {
            OnTriggerEnter2D(other);
        }
    }

    public void OnTriggerExit2D(Collider2D other)
    {
        if (GameManager.State == GameManager.States.Playing && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") && PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea == other)
        {
            _isInside = false;
            HUDController.ActionNotification.HideNotification(this);
        }
    }

    private void OnTriggerDisable2D(Collider2D other)
    {
        if (canInteract && other == _interactiveArea)
        {
            _isInside = false;
            HUDController.ActionNotification.HideNotification(this);
        }
    }

    public void WriteSerializationData(RuntimeSerializationInfo _info)
    {
        _info.AddValue<bool>("_isOpened", _isOpened);
    }

    public object ReadSerializationData(RuntimeSerializationInfo _info)
    {
        _isOpened = _info.GetValue<bool>("_isOpened");

        if (_isOpened)
        {
            _animator.Play("Opened", 0, 1);
        }

        return this;
    }

    // -------------------------------------------------------------------- //
    // Entity Realm overrides
    // -------------------------------------------------------------------- //

    /// <summary>
    /// Raises the active character changed event.
    /// </summary>
    /// <param name="newCharacter">New character.</param>
    protected override void OnActiveCharacterChanged(CharacterManager newCharacter)
    {
        ToggleInteractive(GameManager.RealmManager.ActiveRealm);
    }

    /// <summary>
    /// Raises the duat connection event.
    /// </summary>
    protected override void OnDuatConnection()
    {
        if (realm == Realms.Duat)
        {
            ObjectWorldPosition.SpriteRenderer.enabled = true;
            Collider.SetActive(true);
        }

        ToggleInteractive(Realms.Duat);
    }

    /// <summary>
    /// Raises the living connection event.
    /// </summary>
    protected override void OnLivingConnection()
    {
        if (realm == Realms.Duat)
        {
            ObjectWorldPosition.SpriteRenderer.enabled = false;
            Collider.SetActive(false);
            _isInside = false;
            HUDController.ActionNotification.HideNotification(this);
        }

        ToggleInteractive(Realms.Living);
    }

    // -------------------------------------------------------------------- //
    // Entity Realm methods (privates)
    // -------------------------------------------------------------------- //

    /// <summary>
    /// Activates or deactivates the coffer interactive area and collider
    /// </summary>
    protected void ToggleInteractive(Realms currentRealm)
    {
        int characterOWSoadowLevel = PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowLevel;
        Realms activeCharRealm = PlayerManager.ActiveCharacterRealm();

        if (characterOWSoadowLevel == ObjectWorldPosition.ShadowLevel)
        {
            // En Living, en Duat activo pero realm en Duat (cuando se convierta)
            if (realm == Realms.Living && activeCharRealm == Realms.Living)
            {
                Interactive.SetActive(true);
                Collider.SetActive(true);
            }
            // En Duat, en duat activo
            else if (realm == Realms.Duat && (activeCharRealm == Realms.Duat || (currentRealm == Realms.Duat && activeCharRealm == Realms.Living)))
            {
                Interactive.SetActive(true);
                Collider.SetActive(true);
            }
            else
            {
                Interactive.SetActive(false);
                Collider.SetActive(false);
            }
        }
        else
        {
            
            Interactive.SetActive(false);
            Collider.SetActive(false);
        }
    }
}
