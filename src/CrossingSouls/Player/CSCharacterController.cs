/*
 * Moves a player character through a five-state machine built on the MonsterLove StateBehaviour,
 * which calls the methods named State_Enter, State_Update, State_LateUpdate and State_Exit for the
 * current state. Init resolves the CharacterManager, RealmPlayer, world position and TileManager
 * and sets up the machine. OnEnable and Update rely on those references. Each Playing frame,
 * Update shows or hides a climb prompt from the tiles under the player, while the state methods
 * turn input into velocities and forces on the player's CSRigidbody. The MovementForbidden flag
 * and the StopPlayerForSeconds coroutine share a backup field, so a timed stop can put back the
 * earlier forbidden value.
 */
using CrossingSouls.TileDev;
using UnityEngine;
using MonsterLove.StateMachine;
using CrossingSouls.HUD;
using CrossingSouls.HUD.Notifications;
using System.Collections;

namespace CrossingSouls.Player
{
    public class CSCharacterController : StateBehaviour
    {
        /// <summary>
        /// Only Grounded, InAir and Special let CharacterCanMove pass; Resting and Evade always
        /// block movement input.
        /// </summary>
        public enum States
        {
            Grounded,
            InAir,
            Resting,
            Special,
            Evade
        }
        [Header("Movement")]
        [SerializeField] public float movementSpeed;
        [SerializeField] public float inAirSpeed;
        /// <summary>
        /// Units per second removed from the in-air speed, which falls from movementSpeed to the
        /// inAirSpeed floor; e.g. movementSpeed 5, inAirSpeed 3, mult 4 gives 4 after 0.25 s and 3
        /// from 0.5 s on.
        /// </summary>
        [SerializeField] protected float inAirDecreaseSpeedMult;

        [Header("Jumping")]
        [SerializeField] protected float jumpForce;
        [SerializeField] protected float jumpCutoff;
        /// <summary>
        /// Subtracted from energy on every jump.
        /// </summary>
        [SerializeField] protected float jumpEnergyCost;

        [Header("Evade")]
        [SerializeField] protected float evadeEnergyCost;
        /// <summary>
        /// The three distance/time pairs become chained horizontal forces in Evade_Enter, each
        /// starting from the previous one's completion callback.
        /// </summary>
        [SerializeField] protected float evadeFirstDistance;
        [SerializeField] protected float evadeFirstTime;
        [SerializeField] protected float evadeSecondDistance;
        [SerializeField] protected float evadeSecondTime;
        [SerializeField] protected float evadeThirdDistance;
        [SerializeField] protected float evadeThirdTime;

        protected CharacterManager _characterManager;
        protected RealmPlayer _realmPlayer;

        protected PlayerWorldPosition _playerWorldPosition;
        protected TileManager _tileManager;

        /// <summary>
        /// Tile under the grab zone's center, refreshed on every Playing frame in Update.
        /// </summary>
        protected Tile _climbingTile;

        /// <summary>
        /// Seconds of standing still that CheckResting needs before switching to Resting.
        /// </summary>
        protected float _restingTime = 10f;

        /// <summary>
        /// A 0.6 by 0.6 box centered 0.4 units above the sprite; only its center is used, for the
        /// tile lookup.
        /// </summary>
        protected Bounds _grabZone;

        /// <summary>
        /// Static, so every controller shares one instance, and each Init replaces it; the HUD show
        /// and hide calls all use whichever instance the latest Init made.
        /// </summary>
        protected static InteractiveClimbing _interactiveClimbing;
        /// <summary>
        /// Tracks whether the prompt is hidden, so HideNotification runs once per change rather
        /// than every frame.
        /// </summary>
        protected bool _climbingHUDDeactivated = true;

        protected float _actualInAirSpeed;

        /// <summary>
        /// Normalized right-stick value captured when the evade is triggered and reused by all
        /// three evade forces.
        /// </summary>
        protected Vector2 _evadeDirection;
        /// <summary>
        /// When true on entering Grounded, Evade starts again at once; Evade_Enter and
        /// ResetControllerStatus clear it.
        /// </summary>
        protected bool _evadeChainsAttackFlag;

        protected float _restingTimer;

        private bool _movementForbidden;

        /// <summary>
        /// Non-null while a timed stop runs; StopPlayer starts no second one in that time.
        /// </summary>
        protected Coroutine _stopPlayerForSecondsCoroutine;
        /// <summary>
        /// Makes CheckMovement set zero velocity once after the input is released, not on every
        /// frame.
        /// </summary>
        protected bool _alreadyStoppedFlag;

        /// <summary>
        /// Set by Resting_Update when input arrives and acted on in Resting_LateUpdate.
        /// </summary>
        protected bool _exitResting;

        /// <summary>
        /// Holds the last value given through the MovementForbidden setter or captured by
        /// StopPlayerForSeconds, so the value can be restored after a timed stop.
        /// </summary>
        private bool forbiddenBackup;

        public States State => (States)GetState();

        /// <summary>
        /// The setter writes the backup too, so a value set while a timed stop runs is the one left
        /// in place when the stop ends.
        /// </summary>
        public bool MovementForbidden
        {
            get
            {
                return _movementForbidden;
            }
            set
            {
                _movementForbidden = value;
                forbiddenBackup = value;
            }
        }

        /// <summary>
        /// Any damage stops all forces, clears the timers and the evade chain, and picks Grounded
        /// or InAir from the sprite height.
        /// </summary>
        protected virtual void OnCharacterDamagedHandler(CharacterNames name, float damage)
        {
            ResetControllerStatus();
        }

        /// <summary>
        /// Minimal IInteractuable used only as the identity of the climb prompt in HUD calls; its
        /// trigger handlers do nothing.
        /// </summary>
        protected class InteractiveClimbing : IInteractuable
        {
            public int priority { get; private set; }
            /// <summary>
            /// OnDisable hides the prompt only while this is true.
            /// </summary>
            public bool canInteract { get; set; }

            public InteractiveClimbing(int priority)
            {
                this.priority = priority;
            }

            public void OnTriggerEnter2D(Collider2D other) { }

            public void OnTriggerStay2D(Collider2D other) { }

            public void OnTriggerExit2D(Collider2D other) { }
        }

        /// <summary>
        /// The CharacterManager is read from the parent transform, so this object must sit under
        /// it; the state machine is initialized last, after every reference is in place.
        /// </summary>
        public virtual void Init()
        {
            _characterManager = transform.parent.GetComponent(typeof(CharacterManager)) as CharacterManager;
            _realmPlayer = _characterManager.Parent;
            _playerWorldPosition = _realmPlayer.PlayerWorldPosition;

            // The grab zone starts 0.4 units above the sprite; UpdateGrabZone later keeps the same
            // offset.
            _grabZone = new Bounds((Vector2)_realmPlayer.PlayerWorldPosition.SpriteTransform.position + (Vector2.up * 0.4f), new Vector2(0.6f, 0.6f));

            UpdateTileManagerRef();

            _interactiveClimbing = new InteractiveClimbing(10);

            Initialize<States>();
        }

        protected virtual void Awake()
        {
            ChangeState(States.Grounded);
        }

        protected virtual void OnEnable()
        {
            // Removing before adding keeps one subscription however many times OnEnable runs.
            _characterManager.CharacterDamage.OnCharacterDamaged -= OnCharacterDamagedHandler;
            _characterManager.CharacterDamage.OnCharacterDamaged += OnCharacterDamagedHandler;

            UpdateTileManagerRef();

            // On each enable the gravity scale and sprite height are reset, putting the character
            // back on the ground.
            _realmPlayer.CSRigidbody.gravityScale = 2f;
            _realmPlayer.PlayerWorldPosition.SpriteHeight = 0f;

            if (stateMachine.isActiveAndEnabled && State != States.Grounded)
            {
                ChangeState(States.Grounded);
            }

            if (GameManager.State == GameManager.States.Playing)
            {
                // With no movement input but some velocity left over, the leftover forces are
                // cancelled.
                if (!_realmPlayer.PlayerWantsToMove() && _realmPlayer.CSRigidbody.Velocity != Vector2.zero)
                {
                    StopPlayerImmediately();
                }
            }

            _restingTimer = 0f;
            _actualInAirSpeed = inAirSpeed;

            // OnDisable stops all coroutines without clearing this field, so a timed stop cut off
            // by disabling is found here and the backed-up forbidden value is restored.
            if (_stopPlayerForSecondsCoroutine != null)
            {
                StopCoroutine(_stopPlayerForSecondsCoroutine);
                MovementForbidden = forbiddenBackup;
                _stopPlayerForSecondsCoroutine = null;
            }
        }

        protected virtual void Start() { }

        /// <summary>
        /// Only in the Playing state: the climb prompt shows when the current tile's climbing-layer
        /// subtype is Climbing_Start and the grab-zone tile's climbing-layer type is Climb;
        /// otherwise a visible prompt is hidden once.
        /// </summary>
        protected virtual void Update()
        {
            if (GameManager.State == GameManager.States.Playing)
            {
                _climbingTile = _tileManager.GetTile(_grabZone.center);

                if (_realmPlayer.CSRigidbody.CurrentTile.GetTileSubtype(_tileManager.ClimbingLayer()) == TileSubtype.Climbing_Start)
                {
                    if (_climbingTile.GetTileType(_tileManager.ClimbingLayer()) == TileType.Climb)
                    {
                        // Chris gets the plain prompt; any other character gets the call that also
                        // passes Chris and the Living realm.
                        if (_characterManager.CharacterName == CharacterNames.Chris)
                        {
                            HUDController.ActionNotification.ShowNotification(_interactiveClimbing, InputImageController.InputImageType.Interact, ActionText.Climb);
                        }
                        else
                        {
                            HUDController.ActionNotification.ShowNotification(_interactiveClimbing, InputImageController.InputImageType.Interact, ActionText.Climb, CharacterNames.Chris, Realms.Living);
                        }

                        _climbingHUDDeactivated = false;
                    }
                    else if (_climbingHUDDeactivated == false)
                    {
                        HUDController.ActionNotification.HideNotification(_interactiveClimbing);                        
                        _climbingHUDDeactivated = true;
                    }
                }
                else if (_climbingHUDDeactivated == false)
                {
                    HUDController.ActionNotification.HideNotification(_interactiveClimbing);
                    _climbingHUDDeactivated = true;
                }

                // Time spent unable to move never counts toward Resting.
                if (!CharacterCanMove())
                {
                    _restingTimer = 0;
                }

                // The zone moves at the end of the frame, so the next frame's lookup uses this
                // frame's sprite position.
                UpdateGrabZone();
            }
        }

        /// <summary>
        /// Unsubscribes from damage, kills this object's tweens without completing them, and stops
        /// every coroutine, including a timed stop.
        /// </summary>
        protected virtual void OnDisable()
        {
            _characterManager.CharacterDamage.OnCharacterDamaged -= OnCharacterDamagedHandler;

            DG.Tweening.DOTween.Kill(gameObject, false);
            StopAllCoroutines();

            // Hiding is skipped while the application quits.
            if (_interactiveClimbing.canInteract && GameManager.ApplicationIsQuitting == false)
            {
                HUDController.ActionNotification.HideNotification(_interactiveClimbing);
            }
        }

        /// <summary>
        /// Exact comparison: any nonzero velocity, however small, counts as moving.
        /// </summary>
        public bool CharacterIsMoving()
        {
            return _realmPlayer.CSRigidbody.Velocity != Vector2.zero;
        }

        /// <summary>
        /// Every condition must hold: this is the active character, the game is Playing, the
        /// character is alive with damage state Normal, the state allows movement, combat is Idle
        /// and movement is not forbidden.
        /// </summary>
        public virtual bool CharacterCanMove()
        {
            bool canMove = true;

            canMove &= PlayerManager.Instance.ActiveCharacter == _characterManager;
            canMove &= GameManager.State == GameManager.States.Playing;

            canMove &= _characterManager.CharacterHealth.State == CharacterHealth.States.Alive;
            canMove &= _characterManager.CharacterDamage.State == CharacterDamage.States.Normal;

            canMove &= State == States.Grounded || State == States.InAir || State == States.Special;

            canMove &= _characterManager.CharacterCombat.State == CharacterCombat.States.Idle;

            canMove &= !MovementForbidden;

            return canMove;
        }

        /// <summary>
        /// Adds canSpecialMove, the Grounded state and energy above zero to the CharacterCanMove
        /// checks.
        /// </summary>
        public virtual bool CharacterCanDoSpecialMovement()
        {
            bool canDoSpecialMovement = CharacterCanMove();

            canDoSpecialMovement &= _characterManager.canSpecialMove
                            && State == States.Grounded
                            && State != States.InAir
                            && State != States.Special
                            && _characterManager.CharacterHealth.CurrentEnergy > 0;

            return canDoSpecialMovement;
        }

        /// <summary>
        /// The OR makes an Attacking combat state allow evading by itself, even when canEvade is
        /// false or the other checks fail.
        /// </summary>
        public virtual bool CharacterCanEvade()
        {
            bool canEvade = _characterManager.canEvade
                            && CharacterCanDoSpecialMovement();

            canEvade |= _characterManager.CharacterCombat.State == CharacterCombat.States.Attacking;

            return canEvade;
        }

        public void StopPlayerImmediately()
        {
            _realmPlayer.CSRigidbody.CancelAllForces();
        }

        /// <summary>
        /// Does nothing while movement is forbidden or a timed stop runs; otherwise it cancels the
        /// forces and forbids movement for the given seconds, 0.05 by default.
        /// </summary>
        public void StopPlayer(float time = 0.05f)
        {
            if (MovementForbidden)
            {
                return;
            }

            if (_stopPlayerForSecondsCoroutine == null)
            {
                _realmPlayer.CSRigidbody.CancelAllForces();
                _stopPlayerForSecondsCoroutine = StartCoroutine(StopPlayerForSeconds(time));
            }
        }

        public virtual void ResetControllerStatus()
        {
            StopPlayerImmediately();

            _restingTimer = 0f;
            _evadeChainsAttackFlag = false;

            // A height of zero or less counts as ground.
            if (_playerWorldPosition.SpriteHeight <= 0)
            {
                ChangeState(States.Grounded);
            }
            else
            {
                ChangeState(States.InAir);
            }
        }

        /// <summary>
        /// Returns early while the object is inactive, keeping the old reference; otherwise it
        /// looks up a TileManager in the scene and logs a warning if none is found.
        /// </summary>
        public void UpdateTileManagerRef()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            _tileManager = FindObjectOfType(typeof(TileManager)) as TileManager;

            if (_tileManager == null)
            {
                Debug.LogWarningFormat("El GameObject \"{0}\" no encontro el TileManager en la escena {1}.", name, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
        }

        /// <summary>
        /// Velocity is direction times speed, e.g. direction (1, 0) at speed 5 gives (5, 0); after
        /// release, velocity is zeroed once and the flag holds until input returns.
        /// </summary>
        protected virtual void CheckMovement(float speed)
        {
            if (CharacterCanMove())
            {
                if (_realmPlayer.MovementDirection != Vector2.zero)
                {
                    _alreadyStoppedFlag = false;
                    _realmPlayer.CSRigidbody.SetVelocity(_realmPlayer.MovementDirection * speed, CSRigidbody.CollisionTypes.Everything);
                }
                else if (_realmPlayer.MovementDirection == Vector2.zero && _realmPlayer.CSRigidbody.Velocity != Vector2.zero && !_alreadyStoppedFlag)
                {
                    _alreadyStoppedFlag = true;
                    _realmPlayer.CSRigidbody.SetVelocity(Vector2.zero, CSRigidbody.CollisionTypes.Everything);
                }
            }
        }

        /// <summary>
        /// Spends energy, plays the jump animation and pushes upward; InAir follows later, when
        /// CheckIfInAir sees the sprite height rise.
        /// </summary>
        protected virtual void CheckSpecialMovement()
        {
            if (GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.WasPressed)
            {
                if (CharacterCanDoSpecialMovement())
                {
                    _characterManager.CharacterHealth.UpdateEnergy(-jumpEnergyCost);
                    _characterManager.CharacterAnimation.Jump();
                    _realmPlayer.CSRigidbody.AddVerticalForce(jumpForce, null);
                }
            }
        }

        /// <summary>
        /// The stick direction is saved before the state change, because Evade_Enter reads it.
        /// </summary>
        protected virtual void CheckEvade()
        {
            if (GameManager.InputDeviceController.PlayerInputProfile.RightStick.WasPressed)
            {
                if (CharacterCanEvade())
                {
                    _evadeDirection = GameManager.InputDeviceController.PlayerInputProfile.RightStick.Value.normalized;

                    ChangeState(States.Evade);
                }
            }
        }

        protected virtual void CheckIfGrounded()
        {
            if ((_playerWorldPosition.SpriteHeight <= 0) && State == States.InAir)
            {
                ChangeState(States.Grounded);
            }
        }

        /// <summary>
        /// Any height above zero switches to InAir from any other state, including Evade.
        /// </summary>
        protected virtual void CheckIfInAir()
        {
            if ((_playerWorldPosition.SpriteHeight > 0) && State != States.InAir)
            {
                ChangeState(States.InAir);
            }
        }

        /// <summary>
        /// The timer grows only while the character is still and canAttack is true; e.g. with
        /// _restingTime 10 at 60 fps, about 600 still frames pass before Resting.
        /// </summary>
        protected void CheckResting()
        {
            if (!CharacterIsMoving() && _characterManager.canAttack)
            {
                _restingTimer += Time.deltaTime;

                if (_restingTimer >= _restingTime)
                {
                    ChangeState(States.Resting);
                }
            }
            else
            {
                _restingTimer = 0f;
            }
        }

        protected void UpdateGrabZone()
        {
            _grabZone.center = (Vector2)_playerWorldPosition.SpriteTransform.position + (Vector2.up * 0.4f);
        }

        /// <summary>
        /// Landing or any other return to Grounded starts a brief timed stop.
        /// </summary>
        protected virtual void Grounded_Enter()
        {
            StopPlayer();

            if (_evadeChainsAttackFlag)
            {
                ChangeState(States.Evade);
            }
        }

        /// <summary>
        /// The order matters: movement first, then jump, evade, the air check and finally resting.
        /// </summary>
        protected virtual void Grounded_Update()
        {
            if (GameManager.State == GameManager.States.Playing)
            {
                CheckMovement(movementSpeed);
                CheckSpecialMovement();
                CheckEvade();
                CheckIfInAir();
                CheckResting();
            }
        }

        protected virtual void Grounded_Exit()
        {
            _restingTimer = 0f;
        }

        /// <summary>
        /// The in-air speed starts at movementSpeed so that InAir_Update can decay it, and combat
        /// is reset on takeoff.
        /// </summary>
        protected virtual void InAir_Enter()
        {
            _restingTimer = 0f;
            _actualInAirSpeed = movementSpeed;

            _characterManager.CharacterCombat.ResetCombatStatus();
        }

        protected virtual void InAir_Update()
        {
            // Decays each frame and clamps at inAirSpeed, e.g. 5 minus 0.016 × 4 gives 4.936.
            _actualInAirSpeed -= Time.deltaTime * inAirDecreaseSpeedMult;

            if (_actualInAirSpeed < inAirSpeed)
            {
                _actualInAirSpeed = inAirSpeed;
            }

            CheckMovement(_actualInAirSpeed);

            CheckIfGrounded();
        }

        protected virtual void InAir_Exit() { }

        protected virtual void Resting_Enter()
        {
            _restingTimer = 0f;
            _exitResting = false;
            _characterManager.CharacterAnimation.ToggleResting(true);
        }

        /// <summary>
        /// Any movement or any of the listed button presses asks to leave Resting, but only while
        /// Playing.
        /// </summary>
        protected virtual void Resting_Update()
        {
            if (GameManager.State == GameManager.States.Playing)
            {
                if (_realmPlayer.PlayerWantsToMove() || GameManager.InputDeviceController.PlayerInputProfile.Attack.WasPressed || GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.WasPressed || GameManager.InputDeviceController.PlayerInputProfile.RightStick.WasPressed || GameManager.InputDeviceController.PlayerInputProfile.UseItem.WasPressed || GameManager.InputDeviceController.PlayerInputProfile.Interact.WasPressed || GameManager.InputDeviceController.PlayerInputProfile.Aim.WasPressed)
                {
                    _exitResting = true;
                }
            }
        }

        /// <summary>
        /// The exit waits until the base animator layer's current state carries the "Rest" tag, so
        /// the request stays pending until then.
        /// </summary>
        protected virtual void Resting_LateUpdate()
        {
            if (_exitResting)
            {
                if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsTag("Rest"))
                {
                    ChangeState(States.Grounded);
                    return;
                }
            }
        }

        protected virtual void Resting_Exit()
        {
            _characterManager.CharacterAnimation.ToggleResting(false);
        }

        protected virtual void Special_Enter() { }

        protected virtual void Special_Update() { }

        protected virtual void Special_LateUpdate() { }

        protected virtual void Special_Exit() { }

        /// <summary>
        /// Clears the evade chain, stops the character, resets combat, spends energy, turns off
        /// Enemy collision and sets invulnerability, then faces and animates the evade before
        /// starting the forces.
        /// </summary>
        protected virtual void Evade_Enter()
        {
            _evadeChainsAttackFlag = false;

            StopPlayerImmediately();

            _characterManager.CharacterCombat.ResetCombatStatus();

            _characterManager.CharacterHealth.UpdateEnergy(-evadeEnergyCost);
            // XOR flips the Enemy layer bit; when the bit was set this clears it, so the character
            // passes through enemies.
            _realmPlayer.CSRigidbody.collisionLayer ^= 1 << LayerMask.NameToLayer("Enemy");
            _characterManager.CharacterDamage.SetInvulnerability(true, -1f);

            _realmPlayer.SetLastViewDirection(_evadeDirection);
            _characterManager.CharacterAnimation.UpdateViewDirection();
            // A crossfade of 0 seconds switches to the Evade animation at once.
            _characterManager.CharacterAnimation.Animator.CrossFade("Evade", 0f);

            // Each stage begins in the previous stage's completion callback, so the three
            // distances run one after another.
            _realmPlayer.CSRigidbody.AddHorizontalForce(_evadeDirection, evadeFirstDistance, evadeFirstTime, CSRigidbody.CollisionTypes.Everything, () =>
            {
                _realmPlayer.CSRigidbody.AddHorizontalForce(_evadeDirection, evadeSecondDistance, evadeSecondTime, CSRigidbody.CollisionTypes.Everything, () =>
                {
                    _realmPlayer.CSRigidbody.AddHorizontalForce(_evadeDirection, evadeThirdDistance, evadeThirdTime, CSRigidbody.CollisionTypes.Everything, null);
                });
            });
        }

        protected virtual void Evade_Update()
        {
            if (GameManager.State == GameManager.States.Playing)
            {
                CheckIfInAir();
            }
        }

        /// <summary>
        /// Collision and vulnerability come back once Evade passes 70% of its normalized time, e.g.
        /// 0.35 s into a 0.5 s clip; once the animator leaves Evade, the state returns to Grounded.
        /// </summary>
        protected virtual void Evade_LateUpdate()
        {
            if (GameManager.State == GameManager.States.Playing)
            {
                AnimatorStateInfo stateInfo = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);

                if (stateInfo.IsName("Evade"))
                {
                    if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.7f)
                    {
                        _realmPlayer.CSRigidbody.collisionLayer |= 1 << LayerMask.NameToLayer("Enemy");
                        _characterManager.CharacterDamage.SetInvulnerability(false, 0f);
                    }
                }
                else
                {
                    ChangeState(States.Grounded);
                }
            }
        }

        /// <summary>
        /// Restores collision and vulnerability even when the state is left before the 70% point.
        /// </summary>
        protected virtual void Evade_Exit()
        {
            _realmPlayer.CSRigidbody.collisionLayer |= 1 << LayerMask.NameToLayer("Enemy");
            _characterManager.CharacterDamage.SetInvulnerability(false, 0f);
        }

        /// <summary>
        /// Writes the backing field directly so the backup keeps the earlier value; after the wait,
        /// movement is allowed again only if it was allowed before.
        /// </summary>
        protected IEnumerator StopPlayerForSeconds(float seconds)
        {
            StopPlayerImmediately();

            forbiddenBackup = MovementForbidden;
            _movementForbidden = true;

            yield return new WaitForSeconds(seconds);

            if (!forbiddenBackup)
            {
                MovementForbidden = false;
            }

            _stopPlayerForSecondsCoroutine = null;
        }

        protected void DebugTileBounds(Tile tile, Color color, float seconds = 0f)
        {
            DebugBounds(tile.Bounds, color, seconds);
        }

        /// <summary>
        /// Draws the four edges through max, bottom-right, min and top-left; e.g. center (0, 0)
        /// with size (2, 2) gives (1, 1), (1, -1), (-1, -1), (-1, 1).
        /// </summary>
        protected void DebugBounds(Bounds bounds, Color color, float seconds = 0f)
        {
            Vector2 vertice_01 = bounds.max.ToVector2();
            Vector2 vertice_02 = new Vector2(vertice_01.x, vertice_01.y - bounds.size.y);

            Vector2 vertice_03 = bounds.min.ToVector2();
            Vector2 vertice_04 = new Vector2(vertice_03.x, vertice_03.y + bounds.size.y);

            Debug.DrawLine(vertice_01, vertice_02, color, seconds);
            Debug.DrawLine(vertice_02, vertice_03, color, seconds);
            Debug.DrawLine(vertice_03, vertice_04, color, seconds);
            Debug.DrawLine(vertice_04, vertice_01, color, seconds);
        }
    }
}
