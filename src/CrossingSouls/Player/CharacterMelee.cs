/*
 * Runs a character's melee combo as a state machine. Idle and Aiming read input, Attack picks the
 * next attack state, and each state's Enter, Update and LateUpdate methods, which the
 * StateBehaviour base runs by their name prefix, move the chain on or end it.
 * AttackAnimationStatus, called from the attack animation, enables the hitbox for the hit window.
 * Trigger contacts then send TakeDamage with the current AttackInfo. An attack can instead become
 * a projectile return, which sends TakeSwing to nearby returnable projectiles. The chain counter,
 * chain request flag, attack window and cooldown timer are shared by all these methods, and Init
 * must run before the first attack because it finds the CharacterManager and allocates the
 * projectile buffers.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using MonsterLove.StateMachine;
using CrossingSouls.Combat;
using Com.LuisPedroFonseca.ProCamera2D;

namespace CrossingSouls.Player
{
    public class CharacterMelee : StateBehaviour
    {
        /// <summary>
        /// Every value except None has methods below prefixed with its name, which the state
        /// machine calls while that state is active.
        /// </summary>
        public enum States
        {
            None = 0,
            Idle = 1,
            Aiming = 2,
            FirstAttack = 3,
            SecondAttack = 4,
            ThirdAttack = 5,
            ProjectileAttack = 6,
        }
        
        #region Fields
        protected CharacterManager _characterManager;
        // States of current attacking frame, -1 = not attacking
        protected enum AttackStates { None = -1, PreHit = 0, Hit = 1, PostHit = 2, Recuperation = 3, }
        // Current state of attack
        protected AttackStates _attackState;
        // Latest active attack animation
        protected States _lastAttack;
        // First attack default option: first attack or second attack?
        protected States _firstAttack;
        // if true, charge base attack
        protected bool _attackChain;
        // How many time did the player pressed the attack button
        protected int _chainCounter;
        protected bool _comboAttackCharged;
        /// <summary>
        /// Normalized direction of the current attack, set in Attack. It is used for the push, the
        /// projectile cone, the AttackInfo setup and the hit direction.
        /// </summary>
        protected Vector2 _combatViewDirection;
        /// <summary>
        /// Counts up only in Idle_Update. Attacks are allowed once it reaches
        /// coolDownTimeBetweenChains. It is zeroed by ResetCombatStatus and after a chain request
        /// at the maximum.
        /// </summary>
        protected float _coolDownTimer;
        protected float _comboAttackChargeTimer;
        // Camera backup
        protected ShakePreset _shakePresetBackup;

        /// <summary>
        /// Deducted each time PushCharacter runs. Attack only requires energy above zero.
        /// </summary>
        [SerializeField] [Header("General")]
        protected float attackEnergyCost;
        /// <summary>
        /// The chain count at which Attack selects ThirdAttack.
        /// </summary>
        [SerializeField] protected int maxAttacksInARow;
        [SerializeField] protected float coolDownTimeBetweenChains;
        [SerializeField] protected LayerMask damageLayer;
        [SerializeField] protected ShakePreset cameraShakePreset;

        [SerializeField] [Header("Projectile Attack Logic")]
        protected bool canReturnProjectiles;
        /// <summary>
        /// Full width of the reflect cone in degrees, centered on the attack direction.
        /// </summary>
        [SerializeField] protected float projectileAttackAngle;
        /// <summary>
        /// Radius of the overlap circle that looks for incoming projectiles.
        /// </summary>
        [SerializeField] protected float projectileAttackMaxDistance;
        [SerializeField] protected LayerMask projectileLayer;

        // Hitbox
        protected HitboxOptions _currentHitbox;
        // First Attack Logic 
        [Header("First Attack Logic")]
        [SerializeField] protected AttackInfo firstAttackInfo;              // Default attack info
        [SerializeField] protected HitboxOptions firstAttackHitboxOptions;  // Default Hit Spot

        // Second Attack Logic
        [Header("Second Attack Logic")]
        [SerializeField] protected AttackInfo secondAttackInfo;              // Default attack info
        [SerializeField] protected HitboxOptions secondAttackHitboxOptions;  // Default Hit Spot

        // Third Attack Logic
        [Header("Third Attack Logic")]
        [SerializeField] protected AttackInfo thirdAttackInfo;              // Default attack info
        [SerializeField] protected HitboxOptions thirdAttackHitboxOptions;  // Default Hit Spot

        /// <summary>
        /// Replaced on every attack state's Enter and sent with each TakeDamage and TakeSwing.
        /// </summary>
        protected AttackInfo _currentAttackInfo;

        /// <summary>
        /// Overlap buffer of five slots, so at most five colliders are examined per check.
        /// </summary>
        protected Collider2D[] _hits;
        /// <summary>
        /// Filled by CheckProjectileComing during Attack and emptied by CheckProjectileHit when the
        /// reflect starts.
        /// </summary>
        protected List<Collider2D> _projectiles;
        #endregion

        #region Properties
        /// <summary>
        /// GetState returns the state machine's current enum value, which is cast back to States.
        /// </summary>
        public States State { get { return (States)GetState(); } }
        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before the first attack. It finds the CharacterManager on the grandparent
        /// transform and allocates the buffers used by the projectile return.
        /// </summary>
        public void Init()
        {
            _characterManager = transform.parent.parent.GetComponent(typeof(CharacterManager)) as CharacterManager;
            // Because Idle_Update flips this after each opening attack, the first combo opens with
            // SecondAttack, the next with FirstAttack, and so on.
            _firstAttack = States.SecondAttack;
            _attackState = AttackStates.None;
            _hits = new Collider2D[5];
            _projectiles = new List<Collider2D>(5);
        }
        #endregion
      
        #region MonoBehaviour Methods
        protected void Awake()
        {
            // Initialize has to come before ChangeState so the machine knows the States enum and
            // its named methods.
            Initialize<States>();
            // Default State on Awake
            ChangeState(States.Idle);

            // The copy is created even with no preset assigned. When a preset exists, its settings
            // are copied with randomness of the start angle turned off and the angle set to 0, so
            // OnAttackAccepted can aim each shake by writing InitialAngle.
            _shakePresetBackup = ScriptableObject.CreateInstance<ShakePreset>();
            if (cameraShakePreset != null) {
                _shakePresetBackup.Duration = cameraShakePreset.Duration;
                _shakePresetBackup.IgnoreTimeScale = cameraShakePreset.IgnoreTimeScale;
                _shakePresetBackup.Randomness = cameraShakePreset.Randomness;
                _shakePresetBackup.Rotation = cameraShakePreset.Rotation;
                _shakePresetBackup.Smoothness = cameraShakePreset.Smoothness;
                _shakePresetBackup.Strength = cameraShakePreset.Strength;
                _shakePresetBackup.Vibrato = cameraShakePreset.Vibrato;
                _shakePresetBackup.UseRandomInitialAngle = false;
                _shakePresetBackup.InitialAngle = 0f;
            }
        }

        protected void OnEnable()
        {
            // Force Idle State
            if (stateMachine.isActiveAndEnabled && State != States.Idle)
            {
                ChangeState(States.Idle);
            }

            // Starting the timer full lets the character attack right after enabling.
            // ResetCombatStatus instead zeroes it, which starts a cooldown.
            _coolDownTimer = coolDownTimeBetweenChains;
            _attackState = AttackStates.None;
            _chainCounter = 0;
            _attackChain = false;
            _comboAttackCharged = false;
            _comboAttackChargeTimer = 0f;
            ToggleHitbox(false);
        }

        protected void Update()
        {
            // Any non-Idle state is dropped as soon as attacking is not allowed, either because
            // CharacterCombat forbids it or because the cooldown is running. The timer refills
            // only in Idle_Update, so after a chain request at the maximum zeroes it, a switch to
            // Aiming is undone here on the next frame.
            if (State != States.Idle && !CharacterCanAttack())
            {
                ResetCombatStatus();
            }
        }

        protected void OnDisable()
        {
            ResetCombatStatus();

            if (stateMachine.IsInTransition)
            {
                stateMachine.ResetTransition();
            }
        }

        /// <summary>Função chamada na Animação "Attack"</summary>
        /// <param name="frameWindowsStatus">Janela de Execução </param>
        public void AttackAnimationStatus(int frameWindowsStatus, ViewingDirections attackDirection)
        {
            // The int from the animation maps onto AttackStates: 0 PreHit, 1 Hit, 2 PostHit, 3
            // Recuperation. It is stored even for a negative direction, and the attack Update
            // methods read it to decide when a booked follow-up may start.
            _attackState = (AttackStates)frameWindowsStatus;
            // A negative direction leaves the hitbox alone. Otherwise Hit positions and enables it
            // and PostHit disables it, so damage can only land between those two events.
            if (attackDirection >= 0)
            {
                if (_attackState == AttackStates.PostHit)
                {
                    ToggleHitbox(false);
                }
                else if (_attackState == AttackStates.Hit)
                {
                    // ConfigureHitbox indexes areaDirections by the direction value. A direction
                    // beyond the array, or a shape other than BoxCollider2D, leaves the collider's
                    // offset and size as they were.
                    ConfigureHitbox(attackDirection);
                    ToggleHitbox(true);
                }
            }
        }

        /// <summary> Pushs the Character based on the current attack </summary>
        public void PushCharacter()
        {
            // Get to know the current push parameters based on attack state
            float pushForce = 0f;
            float pushTime = -1f;
            // The push is full strength while the left stick is held and 0.35 of it otherwise. For
            // example, force 10 and time 0.2 with the stick idle give 3.5 over 0.07.
            float multiplier = GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Vector != Vector2.zero ? 1f : 0.35f;
            // Only the three combo attacks set a force. In ProjectileAttack, Idle or Aiming the
            // force stays zero and no push is added.
            switch (State)
            {
                case States.FirstAttack:
                    pushForce = firstAttackInfo.AttackOptions.horizontalPushForce;
                    pushTime = firstAttackInfo.AttackOptions.horizontalPushTime;
                    break;
                case States.SecondAttack:
                    pushForce = secondAttackInfo.AttackOptions.horizontalPushForce;
                    pushTime = secondAttackInfo.AttackOptions.horizontalPushTime;
                    break;
                case States.ThirdAttack:
                    pushForce = thirdAttackInfo.AttackOptions.horizontalPushForce;
                    pushTime = thirdAttackInfo.AttackOptions.horizontalPushTime;
                    break;
            }

            // Add a planned force
            if (pushForce > 0)
            {
                // Holding aim halves both values before the stick multiplier, so the earlier
                // example becomes 1.75 over 0.035.
                if (GameManager.InputDeviceController.PlayerInputProfile.Aim.State)
                {
                    pushForce *= 0.5f;
                    pushTime *= 0.5f;
                }

                // Energy is deducted after this whether or not a push happened.
                _characterManager.Parent.CSRigidbody.AddHorizontalForce(_combatViewDirection, pushForce * multiplier, pushTime * multiplier, CSRigidbody.CollisionTypes.Everything);
            }

            // Reduce Player Energy
            _characterManager.CharacterHealth.UpdateEnergy(-attackEnergyCost);
        }

        /// <summary>
        /// Starts the next attack at once through the same selection as a button press. It skips
        /// the cooldown check and leaves the _firstAttack rotation unchanged.
        /// </summary>
        public void ChainAttack()
        {
            Attack(false);
        }

        /// <summary>
        /// Allows you to interrupt current player melee attack/state, go to idle state,
        /// return player to still state, reset combat chain status
        /// </summary>
        public void ResetCombatStatus()
        {
            _chainCounter = 0;
            _attackChain = false;
            // Zeroing the timer blocks attacks until Idle_Update counts back up to
            // coolDownTimeBetweenChains.
            _coolDownTimer = 0f;
            _comboAttackCharged = false;
            _comboAttackChargeTimer = 0f;
            ToggleHitbox(false);
            // The state only changes while the machine is active, so a call from OnDisable still
            // clears the counters and hitbox.
            if (stateMachine.isActiveAndEnabled && State != States.Idle)
            {
                ChangeState(States.Idle);
            }
        }
        #endregion

        #region Protected Methods
        protected bool CharacterCanAttack()
        {
            // Both CharacterCombat and the cooldown must allow the attack.
            return _characterManager.CharacterCombat.CharacterCanAttack() && _coolDownTimer >= coolDownTimeBetweenChains;
        }

        #region Idle State
        protected virtual void Idle_Enter()
        {
            _characterManager.CharacterCombat.ChangeState(CharacterCombat.States.Idle);

            // Animation indices used here and in the Enter methods below: 0 idle, 1 aim, 2 to 4
            // the three combo attacks, 5 projectile return.
            _characterManager.CharacterAnimation.Attack(0);
        }

        /// <summary> Verifica se player apertou o botão de mira ou o botão de ataque </summary>
        protected virtual void Idle_Update()
        {
            // Outside the Playing state nothing advances here, not even the cooldown.
            if (GameManager.State == GameManager.States.Playing)
            {
                // Cooldown
                if (_coolDownTimer < coolDownTimeBetweenChains)
                {
                    _coolDownTimer += Time.deltaTime;
                }

                // State change
                if (GameManager.InputDeviceController.PlayerInputProfile.Aim.State && CharacterCanAttack())
                {
                    // The attack check below still runs in the same frame, so aim and attack
                    // pressed together start an attack straight from this call.
                    ChangeState(States.Aiming);
                }

                #region Attack
                // _firstAttack flips after every press that passes this check, even if Attack did
                // nothing for lack of energy.
                if (GameManager.InputDeviceController.PlayerInputProfile.Attack.WasPressed && CharacterCanAttack())
                {
                    // Attack
                    Attack(false);

                    // Rotate first_attack/second_attack for next attack sequence
                    if(_firstAttack == States.FirstAttack)
                        _firstAttack = States.SecondAttack;
                    else
                        _firstAttack = States.FirstAttack;
                }
                #endregion
            }
        }
        #endregion

        #region Aiming
        protected virtual void Aiming_Enter()
        {
            _characterManager.CharacterCombat.ChangeState(CharacterCombat.States.Aiming);

            // Stop player
            _characterManager.CharacterController.StopPlayer(0.05f);

            // Animation
            _characterManager.CharacterAnimation.Attack(1);
        }

        protected virtual void Aiming_Update()
        {
            // Input is ignored until the animator reaches Aim. Only CharacterCombat gates attacks
            // here, not the cooldown, although Update still forces Idle while the cooldown runs.
            if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Aim") &&
                _characterManager.CharacterCombat.CharacterCanAttack())
            {
                _characterManager.CharacterAnimation.UpdateViewDirection();
                if (GameManager.InputDeviceController.PlayerInputProfile.Aim.WasReleased || !GameManager.InputDeviceController.PlayerInputProfile.Aim.State)
                {
                    ChangeState(States.Idle);
                }

                #region Attack
                // Attacks from aim use the same selection as from Idle but do not flip
                // _firstAttack.
                if (GameManager.InputDeviceController.PlayerInputProfile.Attack.WasPressed)
                {
                    Attack(false);
                }
                #endregion
            }
        }

        protected virtual void Aiming_Exit() { }
        #endregion

        #region First Attack
        /// <summary>
        /// Loads this state's attack data through GetNewAttackInfo, which reads State. It then
        /// plays animation 2 and selects firstAttackHitboxOptions for AttackAnimationStatus to
        /// position and enable.
        /// </summary>
        protected virtual void FirstAttack_Enter()
        {
            // Setup first attack
            _currentAttackInfo = GetNewAttackInfo();
            // Animation
            _characterManager.CharacterAnimation.Attack(2);
            // Hitbox configuration
            _currentHitbox = firstAttackHitboxOptions;
        }

        /// <summary>
        /// A press at any point books a follow-up. Once the animation reports Recuperation, the
        /// only window above PostHit, the follow-up starts early through AttackEnded instead of
        /// waiting for the clip to end.
        /// </summary>
        protected virtual void FirstAttack_Update()
        {
            if (GameManager.State == GameManager.States.Playing)
            {
                if (GameManager.InputDeviceController.PlayerInputProfile.Attack.WasPressed)
                {
                    _attackChain = true;
                }
                // Check if theis melee attack can be chained and go to the state "SecondAttack"
                if (_attackChain && _attackState > AttackStates.PostHit)
                {
                    AttackEnded();
                }
            }
        }

        // A -> B -> A -> B
        protected virtual void FirstAttack_LateUpdate() {
            if (GameManager.State == GameManager.States.Playing)
            {
                // Ends the attack once the Attack.FirstAttack clip has played through. AttackEnded
                // then chains, aims or idles. Frames on any other animator state are ignored.
                AnimatorStateInfo attackInfo = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
                if (attackInfo.IsName("Attack.FirstAttack"))
                {
                    // Early Interrupt
                    if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                    {
                        AttackEnded();
                    }
                }
            }
        }

        protected virtual void FirstAttack_Exit() { }
        #endregion

        #region Second Attack
        /// <summary>
        /// Same setup as FirstAttack_Enter, using the second attack's data, animation 3 and hitbox.
        /// </summary>
        protected virtual void SecondAttack_Enter()
        {
            // Setup second attack
            _currentAttackInfo = GetNewAttackInfo();

            // Animation
            _characterManager.CharacterAnimation.Attack(3);
            // Hitbox configuration
            _currentHitbox = secondAttackHitboxOptions;
        }

        /// <summary>
        /// Same booking rule as FirstAttack_Update. The booked follow-up becomes ThirdAttack if the
        /// counter then reaches maxAttacksInARow, otherwise FirstAttack.
        /// </summary>
        protected virtual void SecondAttack_Update()
        {
            if (GameManager.State == GameManager.States.Playing)
            {
                if (GameManager.InputDeviceController.PlayerInputProfile.Attack.WasPressed)
                {
                    _attackChain = true;
                }
                // Check if theis melee attack can be chained and go to the state "ThirdAttack"
                if (_attackChain && _attackState > AttackStates.PostHit)
                {
                    AttackEnded();
                }
            }
        }

        // A -> B -> A -> B
        protected virtual void SecondAttack_LateUpdate()
        {
            if (GameManager.State == GameManager.States.Playing)
            {
                AnimatorStateInfo attackInfo = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
                if (attackInfo.IsName("Attack.SecondAttack"))
                {
                    // Early Interrupt
                    if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                    {
                        AttackEnded();
                    }
                }
            }
        }

        protected virtual void SecondAttack_Exit() { }
        #endregion

        #region Third Attack
        /// <summary>
        /// Uses the third attack's data, animation 4 and hitbox.
        /// </summary>
        protected virtual void ThirdAttack_Enter()
        {
            _currentAttackInfo = GetNewAttackInfo();

            // Animation
            _characterManager.CharacterAnimation.Attack(4);
            // Hitbox configuration
            _currentHitbox = thirdAttackHitboxOptions;

        }

        /// <summary>
        /// With no Update, presses during the third attack are not booked. When it ends,
        /// AttackEnded usually takes its non-chained path, which resets the counter without
        /// starting a cooldown.
        /// </summary>
        protected virtual void ThirdAttack_Update() { }

        protected virtual void ThirdAttack_LateUpdate() {
            if (GameManager.State == GameManager.States.Playing)
            {
                AnimatorStateInfo attackInfo = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
                if (attackInfo.IsName("Attack.ThirdAttack"))
                {
                    // Early Interrupt
                    if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                    {
                        AttackEnded();
                    }
                }
                else
                {
                    // Any frame on which the animator is not on Attack.ThirdAttack resets combat
                    // and returns to Idle. The other attack states simply wait in that case.
                    ResetCombatStatus();
                }
            }
        }

        protected virtual void ThirdAttack_Exit() { }
        #endregion

        #region Projectile Attack
        /// <summary>
        /// GetNewAttackInfo falls back to firstAttackInfo here because its switch has no
        /// ProjectileAttack case. _currentHitbox keeps whatever the last combo attack set.
        /// </summary>
        protected virtual void ProjectileAttack_Enter()
        {
            _currentAttackInfo = GetNewAttackInfo();

            // Stop player
            _characterManager.CharacterController.StopPlayer(0.5f);

            // Animation
            _characterManager.CharacterAnimation.Attack(5);

            // Swings at the projectiles that CheckProjectileComing gathered during Attack, then
            // empties that list.
            CheckProjectileHit(_projectiles);
        }

        /// <summary>
        /// With no Update, presses during the reflect are not booked.
        /// </summary>
        protected virtual void ProjectileAttack_Update() { }

        /// <summary>
        /// Ends once Attack.ProjectileAttack has played through. Other animator states are waited
        /// out.
        /// </summary>
        protected virtual void ProjectileAttack_LateUpdate() {
            if (GameManager.State == GameManager.States.Playing)
            {
                AnimatorStateInfo attackInfo = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
                if (attackInfo.IsName("Attack.ProjectileAttack"))
                {
                    // Early Interrupt
                    if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                    {
                        AttackEnded();
                    }
                }
                
            }
        }
        #endregion
        #endregion

        #region Private Methods
        // Perform an attack
        protected void Attack(bool charged = false)
        {
            // Without energy the call does nothing and keeps the current state and counter.
            if(_characterManager.CharacterHealth.CurrentEnergy > 0f)
            {
                _characterManager.CharacterCombat.ChangeState(CharacterCombat.States.Attacking);
                
                // Stop Player
                _characterManager.CharacterController.StopPlayerImmediately();

                // Get combat direction
                if ((int)GameManager.InputDeviceController.DeviceType == 0)
                {
                    // Keyboard/Mouse
                    Vector2 mousePos = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    // Mouse aim points from the shadow transform to the cursor in world space,
                    // normalized. For example, a cursor at (3,4) from the shadow gives (0.6,0.8).
                    _combatViewDirection = (mousePos - (Vector2)_characterManager.Parent.PlayerWorldPosition.ShadowTransform.position).normalized;
                }
                else
                {
                    // Controller
                    _combatViewDirection = GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Vector.normalized;
                }
                // A centered stick, or a cursor exactly on the shadow, gives zero, so the last
                // view direction is reused.
                if (_combatViewDirection == Vector2.zero)
                {
                    _combatViewDirection = _characterManager.Parent.LastViewDirection;
                }
                _characterManager.Parent.MovementDirection = _combatViewDirection;
                _characterManager.CharacterAnimation.UpdateViewDirection();

                // Attack
                _chainCounter++;

                // Start attack state
                _attackState = AttackStates.PreHit;

                // The projectile check runs after the direction is set because its cone is
                // measured around _combatViewDirection, and it takes priority over the combo
                // order.
                bool incomingProjectile = false;
                if(canReturnProjectiles)
                    incomingProjectile = CheckProjectileComing(transform.position, projectileAttackAngle, projectileAttackMaxDistance, projectileLayer);
                // Example with maxAttacksInARow 3 and _firstAttack SecondAttack: counter 1 takes
                // SecondAttack, counter 2 takes FirstAttack, counter 3 takes ThirdAttack. A
                // reflect replaces whichever would have come, but the counter still advances.
                if(incomingProjectile) {
                    _lastAttack = States.ProjectileAttack;
                } else if (_chainCounter == maxAttacksInARow) {
                    // If this = the third attack, goes to third attack
                    _lastAttack = States.ThirdAttack;
                } else if (_chainCounter == 1) {
                    // Alternate
                    _lastAttack = _firstAttack;
                } else if (_lastAttack == States.FirstAttack) {
                    _lastAttack = States.SecondAttack;
                } else {
                    _lastAttack = States.FirstAttack;
                }
                
                // The chosen state's Enter then loads its AttackInfo, animation and hitbox.
                ChangeState(_lastAttack);
            }
        }

        // Called when an attack ends (late update on AttackAnimation)
        protected void AttackEnded()
        {
            // None marks that no attack window is active until Attack sets PreHit again.
            _attackState = AttackStates.None;
            if (_attackChain)
            {
                _attackChain = false;
                // Below the maximum the booked attack starts now, and Attack increments the
                // counter.
                if (_chainCounter < maxAttacksInARow)
                {
                    // If the player already wanted to attack again, 
                    // attack again
                    Attack(false);
                }
                else
                {
                    // If attacked 3 times in a row without return to idle, 
                    // then stops attack
                    _chainCounter = 0;
                    // A chain request at or past the maximum ends the combo and starts the
                    // cooldown, so CharacterCanAttack stays false until Idle_Update refills the
                    // timer.
                    _coolDownTimer = 0f;
                    // If player wants to aim, go back to aiming state
                    if (GameManager.InputDeviceController.PlayerInputProfile.Aim.State)
                    {
                        ChangeState(States.Aiming);
                    }
                    // Else, return to idle state
                    else
                    {
                        ChangeState(States.Idle);
                    }
                }
            }
            else
            {
                // If did not attacked again, 
                // goes back to idle state
                // Reset Current Chained Attacked Count
                _chainCounter = 0;

                // If player wants to aim, go back to aiming state
                if (GameManager.InputDeviceController.PlayerInputProfile.Aim.State)
                {
                    ChangeState(States.Aiming);
                }
                // Else, return to idle state
                else
                {
                    ChangeState(States.Idle);
                }
            }
        }

        /// <summary>  Habilita ou desabilita a hitbox do ataque </summary>
        protected void ToggleHitbox(bool status)
        {
            // Nothing is toggled until an attack state has assigned a hitbox with a shape.
            if(_currentHitbox.shape != null)
                _currentHitbox.shape.enabled = status;
        }

        /// <summary> Gets the current Hitbox Options (area positioning) based on last direction </summary>
        protected void ConfigureHitbox(ViewingDirections attackDirection)
        {
            // Check for valid screen direction index
            if ((int)attackDirection < _currentHitbox.areaDirections.Length)
            {

                // Get current area direction
                HitboxOptions.AreaParameters currentArea = _currentHitbox.areaDirections[(int)attackDirection];

                // Check if is a box collider 2d and configure offset and size
                // or re-use collider already configure in the other prefab
                if (_currentHitbox.shape is BoxCollider2D)
                {
                    (_currentHitbox.shape as BoxCollider2D).offset = currentArea.offset;
                    (_currentHitbox.shape as BoxCollider2D).size = currentArea.size;
                }
            }
        }

        // Sends damage message
        protected void OnTriggerEnter2D(Collider2D other)
        {
            // Colliders on the Wall layer never take damage. Everything else goes to CheckHitType.
            if (!Utils.CompareLayer(other, "Wall"))
            {
                CheckHitType(other);
            }
        }

        /// <summary> Filters how the melee attack will hit other objects </summary>
        protected void CheckHitType(Collider2D other)
        {
            // Receiving attack
            ObjectWorldPosition objWorldPosition = other.GetComponentInParent<ObjectWorldPosition>();
            // Targets need an ObjectWorldPosition on themselves or a parent. Others are only
            // logged as errors.
            if (objWorldPosition != null)
            {
                // The hit direction is the offset from player to target plus the attack direction.
                // For example, a target 2 units to the right with the attack aimed right gives
                // (3,0).
                _currentAttackInfo.AttackDirection = (objWorldPosition.CurrentPosition - _characterManager.Parent.PlayerWorldPosition.CurrentPosition) + _combatViewDirection;
                // DontRequireReceiver lets objects with no TakeDamage method be skipped without an
                // error.
                other.transform.SendMessageUpwards("TakeDamage", _currentAttackInfo, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                Debug.LogErrorFormat(this, "CharacterMelee.CheckHitType, Collider2D other {0} no tiene Object World Position", other.name);
            }
        }

        /// <summary>
        /// Idle, Aiming, FirstAttack and ProjectileAttack all get firstAttackInfo. ConfigureAttack
        /// receives the player position, the attack direction, OnAttackAccepted and
        /// OnAttackFinished.
        /// </summary>
        protected AttackInfo GetNewAttackInfo()
        {
            // Configure basic attack parameters
            AttackInfo currentAttackInfo = firstAttackInfo;

            // Choose propper attack options
            switch(State)
            {
                case States.SecondAttack:
                    currentAttackInfo = secondAttackInfo;
                    break;
                
                case States.ThirdAttack:
                    currentAttackInfo = thirdAttackInfo;
                    break;
            }

            // Setup attack info
            currentAttackInfo.ConfigureAttack(_characterManager.Parent.PlayerWorldPosition, _combatViewDirection, OnAttackAccepted, OnAttackFinished);
            return currentAttackInfo;
        }

        /// <summary>
        /// Checks if a projectile is incoming, storing the incoming projectiles.
        /// </summary>
        protected bool CheckProjectileComing(Vector3 origin, float angle, float distance, LayerMask layer)
        {
            // Appends each returnable projectile found within projectileAttackMaxDistance and
            // inside the cone to _projectiles. It returns true if at least one was found.
            bool incomingProjectile = false;
            
            // Clear buffer
            System.Array.Clear(_hits, 0, _hits.Length);
            // Clearing first matters because the loop walks the whole buffer, and slots past the
            // returned count would otherwise still hold colliders from an earlier query.
            if( Physics2D.OverlapCircleNonAlloc(origin, distance, _hits, projectileLayer) > 0)
            {
                for (int i = 0; i < _hits.Length; ++i)
                {
                    Collider2D hit = _hits[i];
                    // check if is really a projectile being hit (not its reflections)
                    if (hit != null && hit.CompareTag("Projectile"))
                    {
                        Projectile oProjectile = hit.GetComponentInParent(typeof(Projectile)) as Projectile;
                        if (!oProjectile.returnable)
                        {
                            continue;
                        }

                        Vector2 hitDirection = hit.bounds.center - transform.position;
                        // The cone spans projectileAttackAngle in total. With 90, a projectile
                        // counts when its bounds center lies within 45 degrees either side of the
                        // attack direction.
                        if (Vector2.Angle( _combatViewDirection, hitDirection) < projectileAttackAngle * 0.5f)
                        {
                            incomingProjectile = true;
                            _projectiles.Add(hit);
                        }
                    }
                }
            }
            return incomingProjectile; 
        }

        protected void CheckProjectileHit(List<Collider2D> hits)
        {
            // Reflect projectiles in the buffer
            for (int i = 0; i < hits.Count; ++i)
            {
                Collider2D hit = hits[i];
                if (hit != null)
                {
                    float distance = Vector2.Distance(transform.position, hit.transform.position);
                    // Only projectiles between 0.3 and 1.85 units from this transform at the
                    // moment of the swing receive TakeSwing. The rest are dropped when the list is
                    // cleared.
                    if (distance >= 0.3f && distance < 1.85f)
                    {
                        hit.SendMessageUpwards("TakeSwing", _currentAttackInfo, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            _projectiles.Clear();
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Projectiles get a short Low freeze and a strike ball near their sprite. Other receivers
        /// get a hit effect near their sprite bounds center. The camera then shakes along the hit
        /// direction.
        /// </summary>
        protected void OnAttackAccepted(ObjectWorldPosition receiver, AttackInfo attackInfo)
        {
            // Hit Strike Ball Prefab is project specific
            if (receiver.CompareTag("Projectile"))
            {
                GameManager.FreezeGame(GameManager.FreezeTemplates.Low, 0.05f);
                _characterManager.CharacterFXs.InstantiateStrikeBallPrefab((Vector2)receiver.SpriteTransform.position + Random.insideUnitCircle * 0.04f);
            }
            else
            {
                Vector3 pos = (Vector2)receiver.SpriteRenderer.bounds.center + Random.insideUnitCircle * 0.2f;
                // The effect's x and y are jittered by up to 0.2, and its z is set 0.05 above the
                // receiver's z.
                pos.z = receiver.transform.position.z + 0.05f;
                
                // Criar super juice FX
                _characterManager.CharacterFXs.InstantiateHitEffectPrefab(pos);
            }

            // Update shake direction
            _shakePresetBackup.InitialAngle = Mathf.Atan2(attackInfo.AttackDirection.y, attackInfo.AttackDirection.x) * Mathf.Rad2Deg;
            // The shake angle is AttackDirection in degrees, so (0,1) gives 90. With a preset
            // assigned, the copy made in Awake is shaken, so the angle is written to the copy and
            // the assigned asset is left unchanged.
            GameManager.CSCamera.Shake(cameraShakePreset != null ? _shakePresetBackup : cameraShakePreset);
        }
        
        //Delegate function called by Melee, when an attack is finished
        protected void OnAttackFinished(ObjectWorldPosition receiver, AttackInfo attackInfo)
        {
        }
        #endregion;
    }
}
