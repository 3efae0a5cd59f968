/*
 * Linked painting that carries the Kevin character to a paired painting, and only while the Duat
 * realm is active. OnRealmChanged sets isCorrectRealm and an animator trigger, and the trigger
 * overrides add checks for realm, a running teleport and the character over the base behaviour.
 * UsePainting locks character switching and movement, walks to enterPoint, speeds up the camera,
 * places the character at the exit painting's enterPoint on its shadow level, waits timeTraveling,
 * and walks to that painting's exitPoint. It then restores the camera and movement and unlocks
 * switching. _coroutineRunning is static, so while any painting is teleporting, no painting shows
 * its prompt.
 */
using System.Collections;
using UnityEngine;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls.Player;

[RuntimeSerializable(false)]
public class PaintingTeleport : InteractiveObject
{
    /// <summary>
    /// These values are written back after every teleport, regardless of what the camera had
    /// before.
    /// </summary>
    private const float cameraHorizontalFollowSmoothness = 0.05f;
    private const float cameraVerticalFollowSmoothness = 0.05f;
    /// <summary>
    /// False, so restoring allows the character to move again.
    /// </summary>
    private const bool playerMovementProhibited = false;

    #region Basic Logic Methods
    /// <summary>
    /// Static, shared by every painting, and reset only at the end of UsePainting or in OnDestroy.
    /// </summary>
    private static bool _coroutineRunning;

    [SerializeField, Header("Setup")]
    private PaintingTeleport exitPainting = null;
    [SerializeField]
    private float timeTraveling = 2f;

    private Transform enterPoint;
    private Transform exitPoint;

    /// <summary>
    /// True only while the active realm is Duat.
    /// </summary>
    private bool isCorrectRealm = false; // Guard who tell us if this painting play or not with the realm

    private Animator _animator;

    protected override void Awake()
    {
        base.Awake();

        enterPoint = transform.Find("EnterPoint");
        exitPoint = transform.Find("ExitPoint");

        _animator = GetComponent(typeof(Animator)) as Animator;
    }

    protected void Start()
    {
        RealmManager.OnRealmChanged -= OnRealmChanged;
        RealmManager.OnRealmChanged += OnRealmChanged;
        // Applies the current realm right away, because the event fires only on later changes.
        OnRealmChanged(GameManager.RealmManager.ActiveRealm);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        RealmManager.OnRealmChanged -= OnRealmChanged;

        // If the object is destroyed mid-teleport, camera, movement and switching are restored so
        // the player is not left locked.
        if (_coroutineRunning)
        {
            StopAllCoroutines();
            RestoreCameraAndPlayerValues();

            Singleton<PlayerManager>.Instance.CanSwitchLivings = true;
            Singleton<PlayerManager>.Instance.CanSwitchDuats = true;
            _coroutineRunning = false;
        }
    }

    private void OnRealmChanged(Realms newRealm)
    {
        isCorrectRealm = newRealm == Realms.Duat ? true : false;
        _animator.SetTrigger(!isCorrectRealm ? "Living" : "Duat");
    }
    #endregion

    #region Interactive Methods
    public override void OnUse()
    {
        base.OnUse();
        // The base clears _isInside and hides the prompt before the teleport starts.
        StartCoroutine(UsePainting());
    }

    private IEnumerator UsePainting()
    {
        // Prohibimos acciones y evitamos que el jugador pueda usar este objeto
        _coroutineRunning = true;
        Singleton<PlayerManager>.Instance.CanSwitchLivings = false;
        Singleton<PlayerManager>.Instance.CanSwitchDuats = false;

        // Vemos el personaje que está activo
        CharacterManager cm = Singleton<PlayerManager>.Instance.ActiveCharacter;

        // Prohibimos el movimiento del personaje
        cm.CharacterController.MovementForbidden = true;

        // Actualizamos el personaje para que mire a donde queremos
        cm.Parent.SetLastViewDirection(Vector2.up);
        cm.CharacterAnimation.UpdateViewDirection();

        // Movemos al personaje a la posición de entrada
        yield return StartCoroutine(MoveCharacterToTarget(cm, enterPoint.position));

        // Modificamos la velocidad de movimiento de la camara para que el target group la mueva rápido
        ProCamera2D.Instance.HorizontalFollowSmoothness = 0.1f;
        ProCamera2D.Instance.VerticalFollowSmoothness = 0.1f;

        // Pasado un pequeño tiempo teletransportamos el personaje a la otra figura
        yield return new WaitForSeconds(0.2f);

        ObjectWorldPosition exitWorldPos = exitPainting.GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        // exitPainting must be assigned. The character lands on its enterPoint and then walks out
        // to its exitPoint.
        cm.Parent.CSRigidbody.TraslateTo(exitPainting.enterPoint.position, exitWorldPos.ShadowLevel);

        yield return new WaitForSeconds(timeTraveling);

        // Movemos al personaje a la posición de salida
        yield return StartCoroutine(MoveCharacterToTarget(cm, exitPainting.exitPoint.position));

        // Restauramos a los valores iniciales los parámetros de la cámara y el movimiento del personaje
        RestoreCameraAndPlayerValues();

        // Ya podemos realizar acciones y utilizar la figura
        Singleton<PlayerManager>.Instance.CanSwitchLivings = true;
        Singleton<PlayerManager>.Instance.CanSwitchDuats = true;
        _coroutineRunning = false;
    }

    /// <summary>
    /// Moves at the character's own speed for distance / speed seconds, for example 3 units at
    /// speed 6 for 0.5 s. Collisions are off (CollisionTypes.Nothing) so obstacles do not block the
    /// walk. At the end, velocity is zeroed and collisions are set back to Everything.
    /// </summary>
    private IEnumerator MoveCharacterToTarget(CharacterManager character, Vector2 target)
    {
        float speed = character.CharacterController.movementSpeed;

        // Direction and distance are taken once from the start position. The velocity is not
        // corrected frame by frame.
        Vector2 directionToTarget = target - character.Parent.PlayerWorldPosition.CurrentPosition;
        float distanceToTarget = directionToTarget.magnitude;

        float timeNeeded = distanceToTarget / speed;

        float timer = 0.0f;
        while (timer < timeNeeded)
        {
            timer += Time.deltaTime;

            character.Parent.CSRigidbody.SetVelocity(directionToTarget.normalized * speed, CSRigidbody.CollisionTypes.Nothing);
            character.Parent.SetLastViewDirection(directionToTarget.normalized);
            character.CharacterAnimation.UpdateViewDirection();

            yield return null;
        }

        character.Parent.CSRigidbody.SetVelocity(Vector2.zero, CSRigidbody.CollisionTypes.Everything);
    }

    private void RestoreCameraAndPlayerValues()
    {
        ProCamera2D.Instance.HorizontalFollowSmoothness = cameraHorizontalFollowSmoothness;
        ProCamera2D.Instance.VerticalFollowSmoothness = cameraVerticalFollowSmoothness;

        Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterController.MovementForbidden = playerMovementProhibited;
    }
    #endregion

    #region IInteractuable
    public override void OnTriggerEnter2D(Collider2D other)
    {
        // On top of the base checks, this requires the Duat realm, no teleport in progress, and
        // Kevin as the active character.
        if (isCorrectRealm && !_coroutineRunning)
        {
            if (!_isUsed || !onlyOnce)
            {
                if (GameManager.State == GameManager.States.Playing && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") &&
                    Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea == other && Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterName == CharacterNames.Kevin)
                {
                    HUDController.ActionNotification.ShowNotification(this, InputImageController.InputImageType.Interact, _actionText);

                    _isInside = true;
                    if (canInteract)
                    {
                        _fadeTo = StartCoroutine(FadeTo(1f, 0.18f));
                    }
                }
            }
        }
    }

    public override void OnTriggerExit2D(Collider2D other)
    {
        // Gated like enter, so the prompt is cleared only under the same realm, idle and character
        // conditions.
        if (isCorrectRealm && !_coroutineRunning && GameManager.State == GameManager.States.Playing && Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") &&
            Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea == other && Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterName == CharacterNames.Kevin)
        {
            _isInside = false;
            _fadeTo = StartCoroutine(FadeTo(0f, 0.18f));
            HUDController.ActionNotification.HideNotification(this);
        }
    }
    #endregion
}
