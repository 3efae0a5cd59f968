/*
 * Base behaviour for world objects the player uses with the interact button. Awake registers the
 * object with the save system under its serialized unique ID, finds the child "InteractiveArea"
 * collider, and gives the sprite its own copy of the outline material. When the active character's
 * interactive area enters or leaves the trigger, the HUD prompt is shown or hidden and the outline
 * is faded through FadeTo. While inside, Update calls OnUse when interact is pressed. Reuse is
 * gated by _isUsed together with onlyOnce, and _isUsed is the only value written to save data
 * here.
 */
using UnityEngine;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;

namespace CrossingSouls
{
    [RuntimeSerializable(false)]
    public abstract class InteractiveObject : MonoBehaviour, IRuntimeSerializable, IInteractuable
    {
        /// <summary>
        /// When true, the prompt and OnUse are blocked once _isUsed is set. This base class sets
        /// _isUsed only when loading save data; subclasses set it on use.
        /// </summary>
        [SerializeField] protected bool onlyOnce;

        protected bool _isInside;
        protected bool _isUsed;
        protected ObjectWorldPosition _owp;
        protected Collider2D _interactiveArea;
        protected Material _outline;
        protected Coroutine _fadeTo;
        [UniqueIdentifier]
        [SerializeField] protected string _uniqueID;
        [SerializeField] protected ActionText _actionText = ActionText.Observe;

        protected virtual void Awake()
        {
            // Registration uses the serialized _uniqueID, so it must be filled in the inspector
            // before Awake runs.
            SaveSystem.SerializedManager.Add(UniqueID, this);

            _owp = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            _interactiveArea = transform.Find("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;
            // A per-instance copy, so changing the outline value affects only this sprite and not
            // every renderer sharing the material. OnDestroy destroys this copy.
            _outline = new Material(_owp.SpriteRenderer.sharedMaterial);
            _owp.SpriteRenderer.material = _outline;
            _outline.SetFloat("_OutlineOffSet", 0);
        }

        protected virtual void OnEnable()
        {
            // Removing before adding keeps a disable and enable cycle from subscribing the handler
            // twice.
            _owp.OnTriggerDisable2D -= OnTriggerDisable2D;
            _owp.OnTriggerDisable2D += OnTriggerDisable2D;
        }

        protected virtual void OnDisable()
        {
            _outline.SetFloat("_OutlineOffSet", 0);
            _owp.OnTriggerDisable2D -= OnTriggerDisable2D;

            // The HUD is not touched while the application is quitting.
            if (canInteract && !GameManager.ApplicationIsQuitting)
            {
                HUDController.ActionNotification.HideNotification(this);
            }
        }

        protected void Update()
        {
            // Use needs all of these at once: inside the area, reusable, game in Playing state,
            // active character grounded, canInteract set, and interact pressed this frame.
            if (_isInside && (!_isUsed || !onlyOnce) && GameManager.State == GameManager.States.Playing && 
                Singleton<Player.PlayerManager>.Instance.ActiveCharacter.CharacterController.State == Player.CSCharacterController.States.Grounded &&
                canInteract && GameManager.InputDeviceController.PlayerInputProfile.Interact.WasPressed)
            {
                OnUse();
            }
        }

        #region Basic logic methods
        /// <summary>
        /// The body runs synchronously up to its first yield, so _fadeTo still refers to the
        /// previous fade when it is stopped here. The caller stores the new coroutine only
        /// afterwards. Each frame it lerps from the current value toward the target by a growing t,
        /// so the value eases in over about inTime seconds.
        /// </summary>
        protected System.Collections.IEnumerator FadeTo(float to, float inTime)
        {
            if (_fadeTo != null)
            {
                StopCoroutine(_fadeTo);
            }

            float t = 0f;
            while (t < 1.0f)
            {
                _outline.SetFloat("_OutlineOffSet", Mathf.Lerp(_outline.GetFloat("_OutlineOffSet"), to, t));
                yield return null;
                t += Time.deltaTime / inTime;
            }
            // The loop exits before t reaches exactly 1, so the target is set directly at the end.
            _outline.SetFloat("_OutlineOffSet", to);
        }
        #endregion

        #region Interactive methods
        public virtual void OnUse()
        {
            // The area is cleared and the prompt hidden, so the player must leave and re-enter the
            // trigger to use the object again. The achievement unlock below runs whether or not
            // this gate passes.
            if (!_isUsed || !onlyOnce)
            {
                _isInside = false;
                _outline.SetFloat("_OutlineOffSet", 0);
                HUDController.ActionNotification.HideNotification(this);
            }

            InteractiveAchivement interactiveAchivement = GetComponent(typeof(InteractiveAchivement)) as InteractiveAchivement;
            if (interactiveAchivement != null)
            {
                interactiveAchivement.UnlockAchivement();
            }
        }

        protected virtual void OnDestroy()
        {
            if (_outline != null)
            {
                _outline.SetFloat("_OutlineOffSet", 0);
                Destroy(_outline);
            }
        }
        #endregion

        #region IInteractuable
        public virtual void OnTriggerEnter2D(Collider2D other)
        {
            if (!_isUsed || !onlyOnce)
            {
                // Only the active character's own interactive area counts, not another character's
                // collider on the same tag and layer.
                if (GameManager.State == GameManager.States.Playing && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") &&
                Singleton<Player.PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea == other)
                {
                    HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Interact, _actionText);

                    _isInside = true;
                    // The prompt is requested even when canInteract is false, but the outline
                    // fades in only when it is true.
                    if (canInteract)
                    {
                        _fadeTo = StartCoroutine(FadeTo(1f, 0.18f));
                    }
                }
            }
        }

        /// <summary>
        /// While canInteract is false, the enter logic is repeated on every stay callback, so the
        /// prompt and fade are retried until interaction is allowed.
        /// </summary>
        public virtual void OnTriggerStay2D(Collider2D other)
        {
            if (!canInteract && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
            {
                OnTriggerEnter2D(other);
            }
        }

        public virtual void OnTriggerExit2D(Collider2D other)
        {
            if (GameManager.State == GameManager.States.Playing && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") &&
                Singleton<Player.PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea == other)
            {
                _isInside = false;
                _fadeTo = StartCoroutine(FadeTo(0f, 0.18f));
                HUDController.ActionNotification.HideNotification(this);
            }
        }

        /// <summary>
        /// Raised by ObjectWorldPosition and acted on only when it reports this object's own
        /// interactive area.
        /// </summary>
        protected void OnTriggerDisable2D(Collider2D other)
        {
            if (canInteract && other == _interactiveArea)
            {
                _isInside = false;
                // Unity cannot start a coroutine on an inactive GameObject, so the fade is skipped
                // then. The prompt is still hidden.
                if (gameObject.activeInHierarchy)
                {
                    _fadeTo = StartCoroutine(FadeTo(0f, 0.18f));
                }
            
                HUDController.ActionNotification.HideNotification(this);
            }
        }

        public int priority { get; private set; }

        public bool canInteract { get; set; }
        #endregion

        #region IRuntimeSerializable
        public virtual void WriteSerializationData(RuntimeSerializationInfo info)
        {
            info.AddValue<bool>("_isUsed", _isUsed, false);
        }

        public virtual object ReadSerializationData(RuntimeSerializationInfo info)
        {

            _isUsed = info.GetValue<bool>("_isUsed", false);

            return this;
        }

        public string UniqueID
        {
            get { return _uniqueID; }
        }
        #endregion
    }
}
