/*
 * A per-character state machine (Idle, Aiming, Shooting) turns attack and aim input into shots
 * from the sibling CharacterShootingWeapon, and runs a target radar that drains energy while it is
 * on. Init finds the owning CharacterManager, the weapon and the radar. OnEnable subscribes to
 * that radar, so Init has to run before the component is enabled. A tap on Aim toggles the radar,
 * while holding Aim past radarActivationTime enters Aiming. Attack presses set _directAttack,
 * which carries the press through Aiming straight into Shooting. _timeToFire limits the fire rate
 * in every state.
 */
namespace CrossingSouls.Player
{
  using MonsterLove.StateMachine;
  using UnityEngine;
  using CrossingSouls.Combat;

  public class CharacterShooting : StateBehaviour
  {
    /// <summary>
    /// Only Idle, Aiming and Shooting are passed to ChangeState in this class.
    /// </summary>
    public enum States
    {
      None,
      Idle,
      Aiming,
      Shooting
    }

    [Header("Shooting logic")]
    [SerializeField] private float fireRate;
    [SerializeField] private float accuracy;
    [SerializeField] private float shootingEnergyCost;
    /// <summary>
    /// Energy drained per second while the radar is on; Update scales it by Time.deltaTime.
    /// </summary>
    [SerializeField] private float radarEnergyCost;
    /// <summary>
    /// Layers tested by the short linecast in Shooting_Enter.
    /// </summary>
    [SerializeField] LayerMask hitLayer;

    // Target radar
    private float radarActivationTimer;
    /// <summary>
    /// Aim held at least this long (seconds) in Idle enters Aiming; a shorter tap toggles the radar
    /// instead.
    /// </summary>
    private float radarActivationTime = 0.25f;

    [Header("Projectile")]
    [SerializeField] private GameObject projectilePrefab;
    [SerializeField] private GameObject weaponMuzzle;
    [SerializeField] private float projectileSpeed;

    private CharacterManager _characterManager;
    private CharacterShootingWeapon _weapon;
    private TargetRadar _targetRadar;

    private Vector2 _aimingDirection;

    public Vector2 AimingDirection
    {
      get { return _aimingDirection; }
      private set
      {
        // Stored normalized, so only the stick's direction is kept, not how far it is pushed.
        _aimingDirection = value.normalized;
      }
    }

    // Combat logic
    private bool _directAttack;
    private float _timeToFire;

    public States State
    {
      // Casts the state machine's current state back to this class's enum.
      get { return (States)GetState(); }
    }

    public void Init()
    {
      // The CharacterManager sits two levels above this object in the hierarchy.
      _characterManager = transform.parent.parent.GetComponent(typeof(CharacterManager)) as CharacterManager;
      _weapon = GetComponent(typeof(CharacterShootingWeapon)) as CharacterShootingWeapon;
      // Expects a child object named "TargetRadar" that carries a TargetRadar component.
      _targetRadar = transform.Find("TargetRadar").GetComponent(typeof(TargetRadar)) as TargetRadar;

      _weapon.Init();
      _targetRadar.Init();
    }

    // UNITY METHODS
    void Awake()
    {
      // The state machine must be initialized with the enum before the first ChangeState.
      Initialize<States>();
      ChangeState(States.Idle);
    }

    void OnEnable()
    {
      // Subscribe to events
      PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChangedHandler;
      // Removing before adding keeps a repeated enable from subscribing the handler twice.
      PlayerManager.OnActiveCharacterChanged += OnActiveCharacterChangedHandler;

      _targetRadar.OnNewCurrentTarget -= OnNewCurrentTargetHandler;
      _targetRadar.OnNewCurrentTarget += OnNewCurrentTargetHandler;

      // ChangeState is only attempted while the state machine component is active.
      if (stateMachine.isActiveAndEnabled)
      {
        if (State != States.Idle) ChangeState(States.Idle);
      }

      // Clearing _timeToFire lets the first shot after enabling fire at once.
      _timeToFire = 0;
      _directAttack = false;

      if (_weapon != null && _weapon.isActiveAndEnabled) _weapon.ToggleWeapon(false);
    }

    void Start()
    {
      // Pools are sized by the truncated fire rate, e.g. fireRate 2.5 gives 2 pooled instances.
      if (projectilePrefab != null)
        Singleton<PrefabPoolingManager>.Instance.CreatePool(projectilePrefab, (int)fireRate);

      if (weaponMuzzle != null)
        Singleton<PrefabPoolingManager>.Instance.CreatePool(weaponMuzzle, (int)fireRate);
    }


    void Update()
    {
      // Input, the cancel check and radar drain all run only while the game is in the Playing
      // state.
      if (GameManager.State == GameManager.States.Playing)
      {
        // Save aiming direction
        if (GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Value != Vector2.zero)
          AimingDirection = GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Value;

        // For situations when the player is Hurt or Dying or another character is taking action
        if (State != States.Idle && !_characterManager.CharacterCombat.CharacterCanAttack())
          ResetCombatStatus();

        // Target radar logic
        if (_targetRadar.Status)
        {
          // E.g. radarEnergyCost 10 at deltaTime 0.02 removes 0.2 energy this frame.
          _characterManager.CharacterHealth.UpdateEnergy(-radarEnergyCost * Time.deltaTime);

          // Running out of energy switches the radar off, which also lets energy recover again.
          if (_characterManager.CharacterHealth.State == CharacterHealth.States.Exhausted)
            ToggleRadar(false);
        }
      }
    }

    void OnDisable()
    {
      // Unsubscribe from events
      PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChangedHandler;

      ResetCombatStatus();
    }

    // CHARACTER SHOOTING METHODS
    bool CharacterCanAttack()
    {
      // True only when combat allows an attack and the cooldown from the last shot has passed; a
      // _timeToFire of 0 never blocks.
      return _characterManager.CharacterCombat.CharacterCanAttack() && Time.time > _timeToFire;
    }

    void ToggleRadar(bool status)
    {
      _targetRadar.ToggleRadar(status);
      // Energy recovery stays blocked for as long as the radar is on.
      _characterManager.CharacterHealth.EnergyRecoverProhibited = status;
    }

    // PUBLIC INTERFACE
    public void ResetCombatStatus()
    {
      // Reset shooting logic
      _timeToFire = 0;
      _directAttack = false;

      // Hides the weapon sprite and drops the radar before returning the machine to Idle.
      _weapon.ToggleWeapon(false);
      ToggleRadar(false);

      if (stateMachine.isActiveAndEnabled)
        if (State != States.Idle) ChangeState(States.Idle);
    }


    //STATE MACHINE
    void Idle_Enter()
    {
      // Attack(0), Attack(1) and Attack(2) are used by Idle, Aiming and Shooting in turn.
      _characterManager.CharacterCombat.ChangeState(CharacterCombat.States.Idle);

      _characterManager.CharacterAnimation.Attack(0);

      _weapon.ToggleWeapon(false);
    }

    void Idle_Update()
    {
      // The cooldown also gates aim and radar input here, not only firing.
      if(CharacterCanAttack())
      {
        if (GameManager.InputDeviceController.PlayerInputProfile.Attack.IsPressed)
        {
          // Marks the press so Aiming_Update moves straight on to Shooting.
          _directAttack = true;
          ChangeState(States.Aiming);
        }
        else if (GameManager.InputDeviceController.PlayerInputProfile.Aim.IsPressed && _characterManager.CharacterController.State == CSCharacterController.States.Grounded)
        {
          // Holding Aim while grounded halts movement at once.
          _characterManager.CharacterController.StopPlayerImmediately();
          
          // Adds up hold time; at 60 fps about 15 frames reach the 0.25 s threshold.
          radarActivationTimer += Time.deltaTime;

          if(radarActivationTimer >= radarActivationTime)
            ChangeState(States.Aiming);
        }
        else if(GameManager.InputDeviceController.PlayerInputProfile.Aim.WasReleased && _characterManager.CharacterController.State == CSCharacterController.States.Grounded)
        {
          // A release after some hold but before the threshold counts as a tap and flips the
          // radar.
          if(radarActivationTimer > 0 && radarActivationTimer < radarActivationTime)
          {
            radarActivationTimer = 0;

            if (!_targetRadar.Status)
              ToggleRadar(true);
            else
              ToggleRadar(false);
          }
        }
      }
    }

    void Idle_Exit()
    {
      // Clears the hold time so the next Aim press starts counting from zero.
      radarActivationTimer = 0;
    }

    void Aiming_Enter()
    {
      _characterManager.CharacterCombat.ChangeState(CharacterCombat.States.Aiming);

      // Unlike StopPlayerImmediately in Idle, this uses StopPlayer with 0.05f.
      _characterManager.CharacterController.StopPlayer(0.05f);

      // With keyboard and mouse the character turns to face the cursor on entering Aiming.
      if (GameManager.InputDeviceController.DeviceType == InputProfileController.DeviceTypeEnum.KeyboardMouse)
      {
        Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        _characterManager.Parent.SetLastViewDirection(mouseWorldPosition - _characterManager.Parent.PlayerWorldPosition.CurrentPosition);
      }

      _characterManager.CharacterAnimation.UpdateViewDirection();
      _characterManager.CharacterAnimation.Attack(1);

      _weapon.ToggleWeapon(true);

      // With no energy left, Aiming falls back to Idle on the same frame it was entered.
      if (_characterManager.CharacterHealth.CurrentEnergy <= 0)
        ChangeState(States.Idle);
    }

    void Aiming_Update()
    {
      if (CharacterCanAttack())
      {
        _characterManager.CharacterAnimation.UpdateViewDirection();

        // A press carried from Idle or Shooting fires without waiting for another input.
        if (_directAttack)
        {
          ChangeState(States.Shooting);
          return;
        }

        if (GameManager.InputDeviceController.PlayerInputProfile.Attack.IsPressed)
        {
          ChangeState(States.Shooting);
          return;
        }

        if (GameManager.InputDeviceController.PlayerInputProfile.Aim.IsPressed)
        {
          // Aiming by hand switches the radar off.
          if (_targetRadar.Status)
            ToggleRadar(false);

          // Points the weapon and fire point along the last view direction while Aim is held.
          _weapon.HandleRotation(_characterManager.Parent.LastViewDirection);
        }
        else if (GameManager.InputDeviceController.PlayerInputProfile.Aim.WasReleased || !GameManager.InputDeviceController.PlayerInputProfile.Aim.State)
          ChangeState(States.Idle);
      }
    }

    void Aiming_LateUpdate()
    {
      // When Aim is not held, the machine waits for the "Aim" clip on layer 0 to finish
      // (normalizedTime ≥ 1) before going back to Idle.
      if (!GameManager.InputDeviceController.PlayerInputProfile.Aim.State)
      {
        if (CharacterCanAttack())
        {
          AnimatorStateInfo state = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
          if (state.IsName("Aim"))
          {
            if(_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
              ChangeState(States.Idle);
          }
        }
      }
    }

    void Aiming_Exit()
    {
      // Clears the flag so a later Aiming entry waits for fresh input.
      _directAttack = false;
      
    }

    /// <summary>
    /// Fires one shot on entry; with no energy left it goes back to Aiming without shooting.
    /// </summary>
    void Shooting_Enter()
    {
      // Attack logic
      if (_characterManager.CharacterHealth.CurrentEnergy > 0)
      {
        // E.g. fireRate 4 at Time.time 10 blocks the next shot until after 10.25.
        _timeToFire = Time.time + 1 / fireRate;
        // With the radar on a shot costs half, e.g. 10 becomes 5.
        float finalShootingEnergyCost = _targetRadar.Status ? shootingEnergyCost * 0.5f : shootingEnergyCost;

        _characterManager.CharacterHealth.UpdateEnergy(-finalShootingEnergyCost);
        _characterManager.CharacterAnimation.UpdateViewDirection();

        _characterManager.CharacterCombat.ChangeState(CharacterCombat.States.Attacking);

        _characterManager.CharacterAnimation.Attack(2);

        Vector2 direction;
        // Aims at the radar's current target if there is one, otherwise along the last view
        // direction.
        if (_targetRadar.Status && _targetRadar.CurrentTarget != null)
          direction = _targetRadar.CurrentTarget.GetDirectionToTarget(_characterManager.Parent.PlayerWorldPosition.CurrentPosition);
        else
          direction = _characterManager.Parent.LastViewDirection;

        // The 0.96f shadow offset, current level and speed go to the weapon; no attack-enter
        // delegate is given.
        Projectile projectile = _weapon.Shoot(direction, projectilePrefab, weaponMuzzle, 0.96f, _characterManager.Parent.PlayerWorldPosition.CurrentLevel, projectileSpeed, null);

        if(projectile != null)
        {
          // Check if the shot hits
          RaycastHit2D hit = Physics2D.Linecast(_characterManager.Parent.PlayerWorldPosition.CurrentPosition, _characterManager.Parent.PlayerWorldPosition.CurrentPosition + (direction.normalized * _weapon.firePointDistance * 2), hitLayer);
          if (hit && hit.collider != null)
            projectile.Explode(hit.collider, false);
        }
      }
      else
        ChangeState(CharacterShooting.States.Aiming);
    }

    void Shooting_Update()
    {
      if(CharacterCanAttack())
      {
        // A new press after the cooldown goes back through Aiming with _directAttack set, which
        // fires again.
        if (GameManager.InputDeviceController.PlayerInputProfile.Attack.IsPressed)
        {
          _directAttack = true;
          ChangeState(States.Aiming);
        }
      }
    }

    void Shooting_LateUpdate()
    {
      if (CharacterCanAttack())
      {
        AnimatorStateInfo state = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
        // Once the "Shoot" clip on layer 0 has played through, control returns to Aiming.
        if (state.IsName("Shoot"))
        {
          if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
            ChangeState(States.Aiming);
        }
      }
    }

    void Shooting_Exit()
    {
      // Sets combat back to Aiming on every exit from Shooting, whatever the next state.
      _characterManager.CharacterCombat.ChangeState(CharacterCombat.States.Aiming);
    }

    void OnActiveCharacterChangedHandler(CharacterManager newCharacter)
    {
      // Switching the active character turns the radar off.
      if (_targetRadar.Status)
        ToggleRadar(false);
    }

    void OnNewCurrentTargetHandler(TargetRadar.Target target)
    {
      // The animation follows the target's shadow transform, or nothing when the radar has no
      // target.
      if (target != null)
        _characterManager.CharacterAnimation.myTarget = target.worldPosition.ShadowTransform;
      else _characterManager.CharacterAnimation.myTarget = null;
    }
  }
}
