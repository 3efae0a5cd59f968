/*
 * Sets up a hookable slingshot between two totems and links it to Charlie's controller. Start
 * places a box trigger and the takeoff point midway between the totems, oriented by which
 * coordinate the totems share, and disables the totems' own interaction areas. The triggers show
 * or hide a Hook prompt while the active player's interactive area overlaps. Update hooks Charlie
 * while Aim is held and unhooks on release unless a launch has started. The controller reads the
 * takeoff point, landing direction and launch distance from here.
 */
using CrossingSouls.HazardsV2;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;
using UnityEngine;

namespace CrossingSouls.Player {
    public class Slingshot : MonoBehaviour, IInteractuable {
        private const float _totemDistance = 2.56f;

        public enum Types {
            Horizontal, // Entonces los tótems tienes las "Y" iguales
            Vertical    // Entonces los tótems tienen las "X" iguales
        }

        /// <summary>
        /// Each totem needs a PushableObject and a child Rope under its sprite transform; Awake and
        /// ConfigureInteractiveArea fetch these without checks.
        /// </summary>
        public ObjectWorldPosition totem1;
        public ObjectWorldPosition totem2;
        [Range(0.5f, 2f)]
        public float travelingTime;
        [Range(0.5f, 2.5f)]
        public float pointerSpeed;
        [HideInInspector]
        public Vector2 takeoffPosition;
        [HideInInspector]
        public Transform landingPosition;

        private BoxCollider2D _interactiveArea;
        private ObjectWorldPosition _owp;

        private GameObject _rope1;
        private GameObject _rope2;

        private void Awake() {
            landingPosition = transform.Find("LandingPosition");
            _interactiveArea = transform.Find("InteractiveArea").GetComponent(typeof(BoxCollider2D)) as BoxCollider2D;
            _rope1 = totem1.SpriteTransform.Find("Rope").gameObject;
            _rope2 = totem2.SpriteTransform.Find("Rope").gameObject;
            _owp = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        }
        private void Start() {
            ConfigureInteractiveArea();
        }
        private void OnEnable() {
            // Removing before adding keeps exactly one subscription even if OnEnable runs
            // repeatedly.
            _owp.OnTriggerDisable2D -= OnTriggerDisable2D;
            _owp.OnTriggerDisable2D += OnTriggerDisable2D;
        }
        private void OnDisable() {
            _owp.OnTriggerDisable2D -= OnTriggerDisable2D;
            // Hides the prompt only when interaction is allowed, and skips it while the
            // application is quitting.
            if (canInteract && !GameManager.ApplicationIsQuitting) {
                HUDController.ActionNotification.HideNotification(this);
            }
        }
        private void Update() {
            if (GameManager.State == GameManager.States.Playing && canInteract) {
                CharacterManager activeCharacter = Singleton<PlayerManager>.Instance.ActiveCharacter;
                if(activeCharacter.CharacterName == CharacterNames.Charlie) {
                    // Aim IsPressed fires on every held frame, but the Special check stops
                    // re-hooking once hooked. WasReleased only unhooks before the launch press,
                    // because CharacterCanLeaveSlingshot is false while Slingshooting.
                    if (GameManager.InputDeviceController.PlayerInputProfile.Aim.IsPressed && activeCharacter.CharacterController.State != CSCharacterController.States.Special &&
                          (activeCharacter.CharacterController as CharlieController).CharacterCanHookToSlingshot()) {
                        EnableCharlieHook();
                        (activeCharacter.CharacterController as CharlieController).HookToSlingshot(this);
                    }
                    if(GameManager.InputDeviceController.PlayerInputProfile.Aim.WasReleased && (activeCharacter.CharacterController as CharlieController).CharacterCanLeaveSlingshot()) {
                        DisableCharlieHook();
                        (activeCharacter.CharacterController as CharlieController).LeaveSlingshot();
                    }
                }
            }
        }

        /// <summary>
        /// Exact returns the straight takeoff-to-landing distance; otherwise it is scaled by a
        /// random factor between 0.4 and 0.75. Example: 6 units gives 2.4 to 4.5.
        /// </summary>
        public float DistanceToLandingZone(bool exact) {
            float distance = Vector2.Distance(takeoffPosition, landingPosition.position);
            if(exact == false) {
                distance *= Random.Range(0.4f, 0.75f);
            }
            return distance;
        }

        public Vector2 DirectionToLandingZone() {
            // Unit vector from takeoff to landing; zero if the two points coincide.
            return ((Vector2) landingPosition.position - takeoffPosition).normalized;
        }

        public void OnTriggerEnter2D(Collider2D other) {
            if(GameManager.State == GameManager.States.Playing) {
                // Reacts only to the active character's own interactive area, so other colliders
                // with the same tag and layer are ignored.
                if(Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") &&
                    Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea == other) {
                    ToggleNotification(true);
                }
            }
        }
        public void OnTriggerStay2D(Collider2D other) {
            // Re-runs the enter logic on every stay frame while not hooked, so the prompt comes
            // back after unhooking or after play resumes, without leaving the trigger.
            if(Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") &&
                Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea == other &&
                Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterController.State != CSCharacterController.States.Special) {
                OnTriggerEnter2D(other);
            }
        }
        public void OnTriggerExit2D(Collider2D other) {
            if(GameManager.State == GameManager.States.Playing) {
                if(Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") &&
                    Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea == other) {
                    ToggleNotification(false);
                }
            }
        }
        private void OnTriggerDisable2D(Collider2D other) {
            // Invoked through the ObjectWorldPosition event; hides the prompt when the collider
            // being disabled is this slingshot's own area.
            if (canInteract && other == _interactiveArea) {
                ToggleNotification(false);
            }
        }

        private void ToggleNotification(bool state) {
            CharacterManager activeCharacter = Singleton<PlayerManager>.Instance.ActiveCharacter;
            if (state) {
                // Charlie outside Special gets the plain Hook prompt. Every other case passes
                // CharacterNames.Charlie and Realms.Living as extra arguments.
                if (activeCharacter.CharacterName == CharacterNames.Charlie && activeCharacter.CharacterController.State != CSCharacterController.States.Special) {
                    HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Aim, ActionText.Hook);
                } else {
                    HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Aim, ActionText.Hook, CharacterNames.Charlie, Realms.Living);
                }
            } else {
                HUDController.ActionNotification.HideNotification(this);
            }
        }

        public int priority {
            get;
            private set;
        }

        public bool canInteract {
            get;
            set;
        }

        private void ConfigureInteractiveArea() {
            // Orientation comes from rounding both totems' coordinates to two decimals. Equal X
            // gives a 0.64 by 1.92 area centred half the distance above the lower corner; equal Y
            // gives 1.92 by 0.64, half the distance to the right. Example: totems at (2,1) and
            // (2,3.56) are 2.56 apart, giving a centre of (2,2.28). If neither coordinate matches,
            // the area stays at the minimum corner with its existing size.
            float distance = Vector2.Distance(totem1.CurrentPosition, totem2.CurrentPosition);
            Vector2 unitCurrentPosition = new Vector2(Mathf.Min(totem1.CurrentPosition.x, totem2.CurrentPosition.x), Mathf.Min(totem1.CurrentPosition.y, totem2.CurrentPosition.y));
            if(Utils.Round(totem1.CurrentPosition.x, 2) == Utils.Round(totem2.CurrentPosition.x, 2)) {
                unitCurrentPosition += Vector2.up * distance * 0.5f;
                _interactiveArea.offset = Vector2.zero;
                _interactiveArea.size = new Vector2(0.64f, 1.92f);
            } else if(Utils.Round(totem1.CurrentPosition.y, 2) == Utils.Round(totem2.CurrentPosition.y, 2)) {
                unitCurrentPosition += Vector2.right * distance * 0.5f;
                _interactiveArea.offset = Vector2.zero;
                _interactiveArea.size = new Vector2(1.92f, 0.64f);
            }
            _interactiveArea.transform.position = unitCurrentPosition;
            takeoffPosition = unitCurrentPosition;
            _interactiveArea.enabled = true;
            // The slingshot's own area replaces the totems' pushable interaction areas, so only
            // the Hook prompt appears between them.
            totem1.GetComponent<PushableObject>().InteractiveArea.enabled = false;
            totem2.GetComponent<PushableObject>().InteractiveArea.enabled = false;
            ToggleNotification(false);
        }

        private void ToggleInteractiveArea(bool status) {
            _interactiveArea.enabled = status;
        }

        private void EnableCharlieHook() {
            // Shows the ropes and the Launch prompt only when both ropes are hidden.
            if(_rope1.activeSelf == false && _rope2.activeSelf == false) {
                _rope1.SetActive(true);
                _rope2.SetActive(true);
                HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.SpecialMove, ActionText.Launch);
            }
        }
        /// <summary>
        /// Public because CharlieController.SlingshotTakeOff also calls it when launching.
        /// </summary>
        public void DisableCharlieHook() {
            _rope1.SetActive(false);
            _rope2.SetActive(false);
            HUDController.ActionNotification.HideNotification(this);
        }
    }
}
