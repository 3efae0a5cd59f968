/*
 * Moves the active character through air ducts, either inside the current scene or by loading
 * another level. OnUse blocks reentry and starts the UseAirDuct coroutine, which fades in, limits
 * realm switching on PlayerManager, shows or hides the duct geometry and an overlay camera, and
 * moves the player to the exit point. The external-scene branch instead pushes the character
 * forward and loads the destination level, restoring state in the load callback. The camera and
 * the inside-duct flag are static, so every duct shares them, and OnRealmChanged clears them when
 * the realm returns to Living.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using CrossingSouls.Player;
using CrossingSouls.HUD.Notifications;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls;

namespace CrossingSouls
{
[RuntimeSerializable(false, false)]
public class AirDuct : InteractiveObject
{
    const string DUAT_CHARACTER = "Misc/CharacterDuatCantDoIt";

    /// <summary>
    /// Shared by every AirDuct, so a camera made on entering one duct can be destroyed by another;
    /// created by CreateCamera.
    /// </summary>
    static Camera cam;

    public bool useExternalScene;

    [Header("ExitPoint Config")]
    public string originName;

    [Tooltip("Level al que sera llevado el Personaje")]
    public int level;

    [Header("Destination")]
    public TeleportInfo teleportInfo;
    public GameObject conducts;
    public Transform exitPoint;
    public int exitLevel;
    [Header("Movement Direction")]
    public ViewingDirections enterViewDirection;


    public ViewingDirections exitViewDirection;

    [Range(0.25f, 3f)]
    public float fadeInTime = .25f;

    [Range(0.25f, 3f)]
    public float fadeOutTime = .25f;

    /// <summary>
    /// Per-instance reentry guard, set in OnUse and cleared at each exit of UseAirDuct or by
    /// OnRealmChanged.
    /// </summary>
    bool _isUsing;
    /// <summary>
    /// Static and set true only when a Duat character uses an Up duct inside the scene;
    /// OnRealmChanged reads it.
    /// </summary>
    static bool _isPlayerOverAirDuct;

    protected override void Awake()
    {
        base.Awake();
    }
    public override void OnUse()
    {
        // A second use while the coroutine still runs is ignored, so each use makes one fade and
        // one move.
        if (_isUsing)
        {
            return;
        }
        _isUsing = true;
        base.OnUse();
        StartCoroutine(UseAirDuct());
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        // Removing before adding keeps a single subscription even if OnEnable runs twice.
        RealmManager.OnRealmChanged -= OnRealmChanged;
        RealmManager.OnRealmChanged += OnRealmChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        RealmManager.OnRealmChanged -= OnRealmChanged;
    }

    void OnRealmChanged(Realms newRealms)
    {
        // PlayerManager has already put the body back by now: _isPlayerOverAirDuct says a ghost went in.
        if (_isPlayerOverAirDuct && newRealms == Realms.Living)
        {
            {
                PlayerManager.Instance.CanSwitchLivings = true;
            }
            _isPlayerOverAirDuct = false;
            _isUsing = false;

            if (conducts != null) {
                conducts.SetActive (false);
            }
                if (cam != null) {
                    Destroy (cam.gameObject);
                }
        }
    }

    IEnumerator UseAirDuct()
    {
        // Duat characters cannot take an external-scene duct: a bubble conversation plays instead
        // and the guard is cleared so the duct can be used again.
        if(useExternalScene && PlayerManager.IsActiveCharacterFromDuat()) {
			DialogueSelector dialogueMenu = DialogueManager.Instance.GetComponent<DialogueSelector>();
			dialogueMenu.Select (DialogueSelector.DialogueUIType.Bubble);
			DialogueManager.StartConversation (DUAT_CHARACTER, PlayerManager.Instance.ActiveCharacter.Parent.InteractiveArea.transform, transform);
            _isUsing = false;
            yield break;
        }

        // Waits for the fade to finish so the state changes and the move happen while the screen
        // is covered.
        yield return StartCoroutine(GameManager.SceneController.FadeInIEnumerator(fadeInTime));

        if (!useExternalScene) {
            // Up enters the ducts: realm switching is blocked for the active side and the duct
            // geometry and overlay camera appear; Down reverses each of these.
            if (_actionText == ActionText.Up) {
                if (PlayerManager.IsActiveCharacterFromAlive ()) {
                    PlayerManager.Instance.CanSwitchDuats = false;
                }
                if (PlayerManager.IsActiveCharacterFromDuat ()) {
                    PlayerManager.Instance.CanSwitchLivings = false;
                }

                _isPlayerOverAirDuct = PlayerManager.IsActiveCharacterFromDuat ();

                if (conducts != null) {
                    conducts.SetActive (true);
                }

                    // Reuses the static camera if another duct already made one.
                    if (cam == null) {
                        CreateCamera ();
                    }
            } else if (_actionText == ActionText.Down) {
                if (PlayerManager.IsActiveCharacterFromAlive ()) {
                    PlayerManager.Instance.CanSwitchDuats = true;
                }
                if (PlayerManager.IsActiveCharacterFromDuat ()) {
                    PlayerManager.Instance.CanSwitchLivings = true;
                }

                _isPlayerOverAirDuct = false;
                if (conducts != null) {
                    conducts.SetActive (false);
                }

                    if (cam != null) {
                        Destroy (cam.gameObject);
                    }
            }

            PlayerManager.MovePlayerAndCameraTo(exitPoint.position, exitLevel);

            GameManager.SceneController.FadeOut(fadeOutTime);
            _isUsing = false;
        } else {
            // Velocity along enterViewDirection at the character's movement speed, applied for 0.3
            // seconds with collisions off so the character walks into the duct.
            Vector2 velocity = (Utils.GetViewingDirectionVector(enterViewDirection)).normalized * PlayerManager.Instance.ActiveCharacter.CharacterController.movementSpeed;

            PlayerManager.Instance.ActiveCharacter.Parent.SetLastViewDirection(enterViewDirection);
            PlayerManager.Instance.ActiveCharacter.CharacterAnimation.UpdateViewDirection();
            PlayerManager.Instance.ActiveCharacter.Parent.CSRigidbody.SetVelocity(
                velocity,
                0.3f,
                CSRigidbody.CollisionTypes.Nothing
            );

            if (_actionText == ActionText.Up && cam != null) {
                Destroy (cam.gameObject);
            }

            // Cleared before the load starts, so a surviving object can be used again.
            _isUsing = false;
            GameManager.SceneController.LoadLevelByID(
                teleportInfo.teleportDestination,
                teleportInfo.onlySceneName,
                false,
                0f,
                fadeOutTime,
                new System.Action(()=>{
                    PlayerManager.Instance.CanSwitchLivings = true;
                    PlayerManager.Instance.CanSwitchDuats = true;
                    if (_actionText == ActionText.Down) {
                        GameObject airDuct = GameObjectHardFind ("Air Ducts");
                        if (airDuct != null) {
                            airDuct.SetActive (true);
                            if (cam == null) {
                                CreateCamera ();
                            }
                        }
                    }
                })
            );
        } 
    }

    /// <summary>
    /// Walks each root GameObject depth-first and returns the first object named str, or null if
    /// none matches.
    /// </summary>
    GameObject GameObjectHardFind(string str)
    {
        GameObject result = null;
        foreach (GameObject item in Object.FindObjectsOfType (typeof(GameObject))) {
            if (item.transform.parent == null) {
                result = GameObjectHardFind (item, str, 0);
                if (result != null) {
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// index steps through the children of item: index 0 first tests item itself, then each call
    /// searches one child's subtree and moves to the next index on a miss. For a root with two
    /// children: root, then child 0's subtree, then child 1's, then index 2 equals childCount and
    /// null is returned.
    /// </summary>
    GameObject GameObjectHardFind(GameObject item, string str, int index)
    {
        if (index == 0 && item.name == str) {
            return item;
        } else if (index < item.transform.childCount) {
            GameObject result = GameObjectHardFind (item.transform.GetChild (index).gameObject, str, 0);
            if (result == null) {
                return GameObjectHardFind (item, str, ++index);
            }
            return result;
        }
        return null;
    }

    void CreateCamera() {
        // Copies the main camera, draws over it without clearing, using a fixed culling mask, and
        // is parented to the main camera so it follows it.
        GameObject camGO = new GameObject("AirDuctCamera", new[] { typeof(Camera) });
        cam = camGO.GetComponent(typeof(Camera)) as Camera;
        cam.CopyFrom(Camera.main);
        cam.clearFlags = CameraClearFlags.Nothing;
        cam.cullingMask = 2097410;
        cam.depth = 0f;
        cam.transform.SetParent(Camera.main.transform);
    }
}
}
