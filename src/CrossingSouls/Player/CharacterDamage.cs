/*
 * Decides whether an incoming AttackInfo hurts the character, and runs a state machine (Normal,
 * Damaged, Drown, Dissappeared) that plays out what follows. TakeDamage filters attacks through
 * CharacterCanReceiveDamage, records accepted ones in a ten-entry history, and then either answers
 * a block or enters Damaged. Damaged_Enter applies the push, the health loss, the effects and a
 * game freeze that ends in timed invulnerability. Harmful tiles, checked on landing and on every
 * Normal update, send the character into Drown or Dissappeared, and their Exit handlers set
 * _drownPending so the next Normal_Enter deals a self-inflicted tile hit. Init must run before
 * OnEnable, because the landing subscription and invulnerability both use the RealmPlayer that
 * Init finds.
 */
using CrossingSouls.Combat;
using CrossingSouls.HUD;
using CrossingSouls.TileDev;
using DG.Tweening;
using MonsterLove.StateMachine;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrossingSouls.Player
{
    /// <summary>
    /// The state machine finds state callbacks by name, such as Drown_Enter, Drown_LateUpdate and
    /// Drown_Exit, so renaming a method or an enum member breaks the link.
    /// </summary>
    public class CharacterDamage : StateBehaviour
    {
        public delegate void CharacterDamageDelegate(CharacterNames name, float damage);
        /// <summary>
        /// Raised for every accepted attack, blocked ones included, with the raw damageOnHit before
        /// any scaling by total health.
        /// </summary>
        public event CharacterDamageDelegate OnCharacterDamaged;

        /// <summary>
        /// Static, so a subscriber hears drowning and void falls from any instance; the argument is
        /// the character's position as the fall starts.
        /// </summary>
        public static event Action<Vector2> OnCharacterDrown;

        public bool Invulnerability { get { return _invulnerability; } }

        public States State { get { return (States)GetState(); } }

        public Collider2D DamageArea { get; private set; }

        /// <summary>
        /// Seconds of invulnerability used when SetInvulnerability is given a time of 0.
        /// </summary>
        protected const float InvulnerabilityTime = 0.75f;
        /// <summary>
        /// Health removed by the self-inflicted hit after a water, lava or void fall, and also the
        /// threshold that decides whether the character survives that fall.
        /// </summary>
        protected const float HarmfulTileDamage = 0.25f;

        private RealmPlayer _realmPlayer;
        private CharacterManager _characterManager;

        private Material _myMaterial;
        /// <summary>
        /// The last ten accepted AttackInfos, oldest first; an attack already in this list is
        /// refused, so one attack can't hit twice.
        /// </summary>
        private List<AttackInfo> _hits;

        protected AttackInfo _attackInfo;
        protected bool _invulnerability;
        private bool _stunPending;
        /// <summary>
        /// Layer of the player collider, put back when invulnerability ends.
        /// </summary>
        private int _layerBackup;
        /// <summary>
        /// Set by Drown_Exit and Dissappeared_Exit; tells Normal_Enter to apply the tile hit and
        /// blocks other damage until Damaged_Enter clears it.
        /// </summary>
        private bool _drownPending;

        public enum States
        {
            Normal,
            Damaged,
            Stunned,
            Drown,
            Dissappeared,
        }

        /// <summary>
        /// The tile argument is not used; the rigidbody's current tile is read instead.
        /// </summary>
        private void OnCharacterLandedHandler(Tile onTileLanded)
        {
            HandleCurrentTile(_realmPlayer.CSRigidbody.CurrentTile);
        }

        public void Init()
        {
            // CharacterManager sits two levels above this object, and its Parent is the
            // RealmPlayer.
            _characterManager = transform.parent.parent.GetComponent(typeof(CharacterManager)) as CharacterManager;
            _realmPlayer = _characterManager.Parent;
            _myMaterial = (_characterManager.transform.Find("Sprite").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sharedMaterial;
            DamageArea = GetComponent(typeof(Collider2D)) as Collider2D;
            _layerBackup = _realmPlayer.Collider.gameObject.layer;
            // Capacity matches the ten-entry cap that TakeDamage keeps.
            _hits = new List<AttackInfo>(10);
        }

        private void Awake()
        {
            // Awake runs before OnEnable, so the machine exists by the time OnEnable reads its
            // state.
            Initialize<States>();
            ChangeState(States.Normal);
        }

        private void OnEnable()
        {
            // Removing the handler first stops it from being added twice across disable and enable
            // cycles.
            _realmPlayer.CSRigidbody.OnSpriteLanded -= OnCharacterLandedHandler;
            _realmPlayer.CSRigidbody.OnSpriteLanded += OnCharacterLandedHandler;
            // Re-enabling in the middle of a hit or a fall returns the character to Normal and
            // drops invulnerability, which restores the collider layer.
            if (stateMachine.isActiveAndEnabled && State != States.Normal)
                ChangeState(States.Normal);
            SetInvulnerability(false);
        }
        private void Start() { }
        private void Update() { }

        private void OnDisable() { _realmPlayer.CSRigidbody.OnSpriteLanded -= OnCharacterLandedHandler; }
        private void OnDestroy() { Destroy(_myMaterial); }
        #region Common Callbacks
        /// <summary>
        /// The attacker's shadow level must lie between the player's level and one above it: a
        /// player at 2 accepts 2 to 3, so 2.5 passes while 1.5 and 3.5 fail. Player-tagged
        /// attackers fail unless friendlyFire is set, Kan in the Special controller state always
        /// fails, and ignoreLevels skips every check.
        /// </summary>
        protected bool IsAttackOnSameLevel(AttackInfo attackInfo)
        {
            if (attackInfo.HitOptions.ignoreLevels)
                return true;
            if (attackInfo.Attacker.tag == "Player" && !attackInfo.HitOptions.friendlyFire)
                return false;
            if (_characterManager.CharacterName == CharacterNames.Kan && _characterManager.CharacterController.State == CSCharacterController.States.Special)
                return false;
            var shadowLevelAtStart = attackInfo.Attacker.ShadowLevel;
            var newShadowLevel = _realmPlayer.PlayerWorldPosition.ShadowLevel;
            return shadowLevelAtStart >= newShadowLevel && shadowLevelAtStart <= newShadowLevel + 1f;
        }

        /// <summary>
        /// All conditions are ANDed, then the final OR accepts any attack whose attacker is this
        /// player's own world position; that is how the tile hit built in Normal_Enter gets through
        /// while _drownPending is still set.
        /// </summary>
        protected bool CharacterCanReceiveDamage(AttackInfo attackInfo)
        {
            var result = true;
            result &= GameManager.State == GameManager.States.Playing;
            result &= _realmPlayer.Realm == Realms.Living ||
                      (_realmPlayer.Realm == Realms.Duat && attackInfo.Attacker.CompareTag("Hazard"));
            result &= (State == States.Normal || State == States.Stunned) && !_drownPending;
            result &= _characterManager.CharacterHealth.CurrentHealth > 0;
            // Invulnerability stops only attacks that are not unblockable.
            result &= !Invulnerability || (Invulnerability && attackInfo.HitOptions.unblockable);
            result &= IsAttackOnSameLevel(attackInfo) && !_hits.Contains(attackInfo);
            result |= attackInfo.Attacker == _realmPlayer.PlayerWorldPosition;
            return result;
        }

        /// <summary>
        /// Called only from Damaged_Enter, with the _attackInfo stored by TakeDamage. Fixed damage
        /// subtracts damageOnHit; any other type subtracts that fraction of TotalHealth, so 0.2 of
        /// a total of 5 removes 1. When the push ends, the player is stopped for 0.05 s.
        /// </summary>
        protected void HandleDamage(AttackInfo attackInfo)
        {
            // 1. Handle character push on damage
            _characterManager.Parent.CSRigidbody.AddHorizontalForce(
                attackInfo.AttackDirection,
                attackInfo.HitOptions.horizontalHitPushForce,
                attackInfo.HitOptions.horizontalHitPushTime,
                CSRigidbody.CollisionTypes.Everything,
                () => { _characterManager.CharacterController.StopPlayer(0.05f); });

            // 2. Update HUD
            if (attackInfo.DamageOptions.damageType == DamageTypes.Fixed)
                _characterManager.CharacterHealth.UpdateHealth(-attackInfo.DamageOptions.damageOnHit);
            else
                _characterManager.CharacterHealth.UpdateHealth(-(_characterManager.CharacterHealth.TotalHealth * attackInfo.DamageOptions.damageOnHit));
            // 3. Tell the attacker attack has been accepted
            if (attackInfo.OnAttackAccepted != null)
                attackInfo.OnAttackAccepted(_realmPlayer.PlayerWorldPosition, attackInfo);

            // 4. Play damage effects
            if (!_drownPending)
                _characterManager.CharacterAudio.PlayDamageAudioClip();

            HUDController.DamageEffect.Blink(_characterManager);
            _myMaterial.Flash(this);
            // 5. Freeze Game if needed
            GameManager.InputDeviceController.Vibrate(InputProfileController.NormalDamage);
            // The freeze lasts 0.2 s, and only its callback turns on invulnerability, for the
            // default 0.75 s.
            if (!_drownPending)
                GameManager.FreezeGame(GameManager.FreezeTemplates.Medium, 0.2f, () => { SetInvulnerability(true); });
            // 6. Tell the attacker attack has ended
            if (attackInfo.OnAttackFinished != null)
                attackInfo.OnAttackFinished(_realmPlayer.PlayerWorldPosition, attackInfo);
        }

        /// <summary>
        /// A blocked attack changes no health and no state; the attacker still gets both callbacks
        /// and the pad vibrates.
        /// </summary>
        private void HandleBlocking(AttackInfo attackInfo)
        {
            // 1. Tell the attacker attack has been accepted
            if (attackInfo.OnAttackAccepted != null)
                attackInfo.OnAttackAccepted(_realmPlayer.PlayerWorldPosition, attackInfo);

            GameManager.InputDeviceController.Vibrate(InputProfileController.NormalDamage);

            if (attackInfo.OnAttackFinished != null)
                attackInfo.OnAttackFinished(_realmPlayer.PlayerWorldPosition, attackInfo);
        }

        /// <summary>
        /// Only Grounded or Evade characters react, so being in the air over water or void does
        /// nothing until landing. Tile type and subtype are looked up at the player's shadow level;
        /// water and lava lead to Drown, void to Dissappeared, and other harmful subtypes are
        /// ignored here.
        /// </summary>
        protected void HandleCurrentTile(Tile tile)
        {
            // Check if character is not dodging or dying
            if (_characterManager.CharacterController.State == CSCharacterController.States.Grounded ||
                _characterManager.CharacterController.State == CSCharacterController.States.Evade)
            {
                var tileType = tile.GetTileType(_realmPlayer.PlayerWorldPosition.ShadowLevel);
                if (tileType == TileType.Harmful)
                {
                    var tileSubtype = tile.GetTileSubtype(_realmPlayer.PlayerWorldPosition.ShadowLevel);
                    if (tileSubtype == TileSubtype.Water || tileSubtype == TileSubtype.Lava)
                    {
                        ChangeState(States.Drown);
                    }
                    else if (tileSubtype == TileSubtype.Void)
                    {
                        ChangeState(States.Dissappeared);
                    }
                }
            }
        }

        /// <summary>
        /// A refused attack is dropped with no callback to the attacker.
        /// </summary>
        public void TakeDamage(AttackInfo attackInfo)
        {
            if (CharacterCanReceiveDamage(attackInfo))
            {
                // Drops the oldest entry so the history never holds more than ten.
                if (_hits.Count == 10)
                    _hits.RemoveAt(0);
                _hits.Add(attackInfo);
                if (OnCharacterDamaged != null)
                    OnCharacterDamaged(_characterManager.CharacterName, attackInfo.DamageOptions.damageOnHit);
                _attackInfo = attackInfo;
                // The hit counts as blocked only while the combat component is Blocking and the
                // hit is not unblockable; otherwise the Damaged state applies it.
                if (_characterManager.CharacterCombat.State == CharacterCombat.States.Blocking && 
                    !attackInfo.HitOptions.unblockable)
                {
                    HandleBlocking(_attackInfo);
                }
                else
                {
                    ChangeState(States.Damaged);
                }
                
            }
        }

        /// <summary>
        /// A time of 0 uses InvulnerabilityTime, a positive time sets its own length, and a
        /// negative time leaves the character invulnerable until this is called with false. While
        /// invulnerable, the player collider sits on layer 0, and the timer puts back _layerBackup.
        /// </summary>
        public void SetInvulnerability(bool status, float time = 0)
        {
            _invulnerability = status;
            if (status)
            {
                _realmPlayer.Collider.gameObject.layer = 0;
                if (time >= 0)
                {
                    if (time == 0) time = InvulnerabilityTime;
                    StartCoroutine(new WaitForSecondsWithAction(time, () =>
                    {
                        _invulnerability = false;
                        _realmPlayer.Collider.gameObject.layer = _layerBackup;
                    }));
                }
            }
            else _realmPlayer.Collider.gameObject.layer = _layerBackup;
        }

        /// <summary>
        /// Returns the machine to Normal and ends invulnerability, which restores the collider
        /// layer.
        /// </summary>
        public void ResetDamageStatus()
        {
            ChangeState(States.Normal);
            SetInvulnerability(false);
        }
        #endregion
        #region Normal Callbacks
        private void Normal_Enter()
        {
            if (_drownPending)
            {
                // 1. Check the amount of damage that should be dealt in relation with the current HP
                if (_characterManager.CharacterHealth.CurrentHealth - HarmfulTileDamage <= HarmfulTileDamage)
                {
                    // If health minus 0.25 would be 0.25 or less, health is first raised to 0.5.
                    // At 0.4, hpToAdd is 0.25 - 0.15 = 0.1, giving 0.5, so a 0.25 hit then leaves
                    // 0.25.
                    float hpToAdd = HarmfulTileDamage - (_characterManager.CharacterHealth.CurrentHealth - HarmfulTileDamage);
                    _characterManager.CharacterHealth.SetCurrentHealth(_characterManager.CharacterHealth.CurrentHealth + hpToAdd);
                }
                // 2. Create a special attack info
                var attackInfo = new AttackInfo(_characterManager.Parent.PlayerWorldPosition, HarmfulTileDamage);
                // friendlyFire gets this player-sourced attack past the level check, and
                // unblockable gets it past blocking and invulnerability.
                var hitOptions = attackInfo.HitOptions;
                hitOptions.friendlyFire = true;
                hitOptions.unblockable = true;
                attackInfo.HitOptions = hitOptions;
                // Runs while _drownPending is still true; Damaged_Enter clears it.
                TakeDamage(attackInfo);
            }
        }
        private void Normal_Update()
        {
            // Tiles are checked every frame as well as on landing, but only while the game is
            // playing and the character is alive.
            if (GameManager.State == GameManager.States.Playing && _characterManager.CharacterHealth.State == CharacterHealth.States.Alive)
                HandleCurrentTile(_realmPlayer.CSRigidbody.CurrentTile);
        }
        private void Normal_Exit() { }
        #endregion
        #region Damaged Callbacks
        /// <summary>
        /// The damaged animation is skipped in the air; in that case Damaged_LateUpdate leaves as
        /// soon as animator layer 0 is not in a state named Damaged.
        /// </summary>
        private void Damaged_Enter()
        {
            // Clearing the flag here ends the post-fall sequence once its hit lands.
            if (_drownPending)
                _drownPending = false;
            //1. Update the status of character combat and movement
            _characterManager.CharacterController.ResetControllerStatus();
            _characterManager.CharacterCombat.ResetCombatStatus();
            // 2. Check character is on floor. Play damaged animation
            if (_characterManager.CharacterController.State != CSCharacterController.States.InAir)
                _characterManager.CharacterAnimation.Damaged();
            // 3. Handle the damage properties
            HandleDamage(_attackInfo);
        }
        private void Damaged_Update() { }
        private void Damaged_LateUpdate()
        {
            // The state lasts as long as layer 0 stays in the Damaged animation state.
            if (!_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Damaged"))
                ChangeState(States.Normal);
        }
        private void Damaged_Exit() { }
        #endregion
        #region Stunned Callbacks
        private void Stunned_Enter() { }
        private void Stunned_Update() { }
        private void Stunned_Exit() { }
        #endregion
        #region Drown Callbacks
        /// <summary>
        /// Controller and combat are reset before the body is moved to the current tile's world
        /// position at the player's shadow level, and only then does the drown animation start.
        /// </summary>
        private void Drown_Enter()
        {
            // 1. Stop character movement and stop combat moves.
            _characterManager.CharacterCombat.ResetCombatStatus();
            _characterManager.CharacterController.ResetControllerStatus();
            // 2. Move character to the ground
            _realmPlayer.CSRigidbody.TraslateTo(_realmPlayer.CSRigidbody.CurrentTile.WorldPosition, _realmPlayer.PlayerWorldPosition.ShadowLevel);
            // 3. Play drown animation.
            _characterManager.CharacterAnimation.Drown();
            // 4. Tell camera to start zooming.
            if (OnCharacterDrown != null)
                OnCharacterDrown(_characterManager.Parent.PlayerWorldPosition.CurrentPosition);
        }
        private void Drown_LateUpdate()
        {
            // Checked only while the game is playing, so a frozen or paused game holds the
            // character in Drown; a normalizedTime of 1 means the Drown clip has finished one
            // pass.
            if (GameManager.State == GameManager.States.Playing)
            {
                var stateInfo = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
                if (stateInfo.IsName("Drown"))
                    if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                        ChangeState(States.Normal);
            }
        }
        private void Drown_Exit()
        {
            // Exit runs before Normal_Enter, so the flag set here is seen there. Above 0.25 health
            // the character survives and takes the tile hit; otherwise only the Reappear animation
            // plays.
            _realmPlayer.Reappear();
            // 1. Check if player dies or continues to be alive
            if (_characterManager.CharacterHealth.CurrentHealth > HarmfulTileDamage)
                _drownPending = true;
            else
                _characterManager.CharacterAnimation.Reappear();
        }
        #endregion
        #region Dissappeared Callbacks
        /// <summary>
        /// Follows the same sequence as Drown_Enter but plays FallToVoid and does not move the
        /// body; it raises OnCharacterDrown as well.
        /// </summary>
        private void Dissappeared_Enter()
        {
            // 1. Stop character movement and stop combat moves.
            _characterManager.CharacterCombat.ResetCombatStatus();
            _characterManager.CharacterController.ResetControllerStatus();
            // 2. Play fall animation.
            _characterManager.CharacterAnimation.FallToVoid();
            // 3. Tell camera to start zooming.
            if (OnCharacterDrown != null)
                OnCharacterDrown(_characterManager.Parent.PlayerWorldPosition.CurrentPosition);
        }
        private void Dissappeared_LateUpdate()
        {
            // Waits for one full pass of FallToVoid while the game is playing.
            if (GameManager.State == GameManager.States.Playing)
            {
                var stateInfo = _characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0);
                if (stateInfo.IsName("FallToVoid"))
                    if (_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                        ChangeState(States.Normal);
            }
        }
        private void Dissappeared_Exit()
        {
            // Same rule as Drown_Exit: above 0.25 health, the tile hit follows in Normal_Enter.
            _realmPlayer.Reappear();
            // 1. Check if player dies or continues to be alive
            if (_characterManager.CharacterHealth.CurrentHealth > HarmfulTileDamage)
                _drownPending = true;
            else
                _characterManager.CharacterAnimation.Reappear();
        }
        #endregion
    }
}
