/*
 * Adds a dash special move, a short window for chaining a dash after it, and a slingshot hook
 * state to the character controller. CheckSpecialMovement picks a floor tile ahead and sets
 * DashingMovement, which zeroes gravity, shows the trail, spends energy and enters InAir. It then
 * pushes the body to the tile, and the force's callback clears DashingMovement. InAir_Exit opens a
 * 0.25 s window in which a grounded dash is allowed again. A Slingshot calls HookToSlingshot to
 * enter Special, Special_Update fixes the launch distance, and SlingshotTakeOff flies the parabola
 * that returns to Grounded. OnEnable and ResetControllerStatus clear the same dash and slingshot
 * fields.
 */
using System.Collections.Generic;
using CrossingSouls.HUD;
using CrossingSouls.TileDev;
using UnityEngine;

namespace CrossingSouls.Player {
    public class CharlieController : CSCharacterController {
        [Header("Dash")]
        public float dashTime;

        private DashTrail _dashTrail;
        /// <summary>
        /// Gravity scale from before a dash. It is only overwritten when the current scale is
        /// non-zero, so a second true assignment cannot store zero over the real value.
        /// </summary>
        private float _gravityScaleBackup;
        private CharlieHook _slingshotUI;
        private Slingshot _slingshot;
        /// <summary>
        /// Launch distance chosen in Special_Update and consumed by SlingshotTakeOff; Special_Exit
        /// resets it to zero.
        /// </summary>
        private float _slingshotDistance;
        /// <summary>
        /// Latches the first SpecialMove press while hooked, so later presses in the same Special
        /// state are ignored.
        /// </summary>
        private bool _slingshotUsed;

        /// <summary>
        /// True only while the dash force is moving the body; the force's completion callback
        /// clears it.
        /// </summary>
        private bool _dashingMovement;
        /// <summary>
        /// True from dash start until InAir_Exit. It outlives DashingMovement so InAir_LateUpdate
        /// can let the Dash Finish animation play before grounding.
        /// </summary>
        private bool _dashingState;
        /// <summary>
        /// Opened by InAir_Exit after a dash. It lets CharacterCanDoSpecialMovement pass on the
        /// ground while movement is still locked, and closes after 0.25 s or when the next dash
        /// starts.
        /// </summary>
        private bool _canChainEvade;
        private float _canChainEvadeTimer;

        public bool DashingMovement {
            get { return _dashingMovement; }
            private set {
                if (value) {
                    // Backs up the gravity scale only when it is non-zero, then zeroes it so the
                    // dash travels flat.
                    if (_realmPlayer.CSRigidbody.gravityScale != 0) {
                        _gravityScaleBackup = _realmPlayer.CSRigidbody.gravityScale;
                    }
                    _realmPlayer.CSRigidbody.gravityScale = 0;
                } else {
                    // Restores whatever the backup holds; it is zero if no non-zero scale was ever
                    // recorded.
                    _realmPlayer.CSRigidbody.gravityScale = _gravityScaleBackup;
                }
                _dashingMovement = value;
                _dashTrail.SetEnabled(value);
                // Only starting a dash has these side effects: movement is locked through
                // DashingState, jumpEnergyCost is spent, and the state becomes InAir so the InAir
                // handlers drive the dash. Ending a dash only restores gravity and hides the
                // trail.
                if (value) {
                    DashingState = value;
                    this._characterManager.CharacterHealth.UpdateEnergy(-jumpEnergyCost);
                    if (State != States.InAir) {
                        ChangeState(States.InAir);
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors its value into MovementForbidden, so clearing it also unlocks movement unless a
        /// caller locks it again afterwards, as InAir_Exit does.
        /// </summary>
        public bool DashingState {
            get { return _dashingState; }
            private set {
                _dashingState = value;
                MovementForbidden = value;
            }
        }
        /// <summary>
        /// True from the launch press in Special_Update until SlingshotTakeOff. While it is true,
        /// CharacterCanLeaveSlingshot is false, so releasing Aim cannot abort the launch.
        /// </summary>
        public bool Slingshooting {
            get; private set;
        }

        public override void Init () {
            base.Init();
            // The DashingMovement setter calls the trail without a null check, so Init must have
            // run before any dash.
            _dashTrail = _characterManager.transform.Find("Sprite/DashTrail").GetComponent(typeof(DashTrail)) as DashTrail;
        }

        protected override void Awake() {
            base.Awake();
        }

        protected override void OnEnable() {
            base.OnEnable();
            // Looked up once on the first enable and kept for later enables.
            if (_slingshotUI == null) {
                _slingshotUI = _characterManager.transform.Find("Sprite/Slingshot Canvas").GetComponent(typeof(CharlieHook)) as CharlieHook;
            }
            // Assigns the backing fields directly instead of going through DashingMovement, so no
            // gravity change, trail toggle or energy cost happens during the reset.
            MovementForbidden = false;
            _dashingMovement = false;
            _dashingState = false;
            _canChainEvade = false;
            _canChainEvadeTimer = 0f;
            Slingshooting = false;
            _slingshotUsed = false;
            _slingshot = null;
            _slingshotDistance = 0f;
            _slingshotUsed = false;
            if(_slingshotUI != null) {
                _slingshotUI.Hide();
            }
            if(_dashTrail != null) {
                _dashTrail.SetEnabled(false);
            }
        }

        protected override void Start() {
            base.Start();
        }

        protected override void Update () {
            // While hooked to a slingshot, and during the slingshot flight that follows, the base
            // Update is not run at all.
            if (State != States.Special) {
                base.Update();
            }
        }

        protected override void OnDisable() {
            base.OnDisable();
        }

        /// <summary>
        /// All six conditions are ANDed: Playing, Charlie active, alive, grounded, undamaged and
        /// canSpecialMove.
        /// </summary>
        private bool CharacterCanHook() {
            bool result = GameManager.State == GameManager.States.Playing;
            result &= _characterManager.CharacterName == CharacterNames.Charlie;
            result &= _characterManager.CharacterHealth.State == CharacterHealth.States.Alive;
            result &= _characterManager.CharacterController.State == States.Grounded;
            result &= _characterManager.CharacterDamage.State == CharacterDamage.States.Normal;
            result &= _characterManager.canSpecialMove;
            return result;
        }

        /// <summary>
        /// Starts from CharacterCanMove and widens it with two cases: mid-dash in the air, and the
        /// grounded chain window, which passes even while movement is locked. The checks that
        /// follow are ANDed on and can veto any of these cases; any positive energy is enough.
        /// </summary>
        public override bool CharacterCanDoSpecialMovement() {
            bool result = CharacterCanMove();
            result |= State == States.InAir && DashingState;
            result |= _canChainEvade && State == States.Grounded;
            result &= _characterManager.canSpecialMove;
            // SpriteHeight must be exactly zero, so a dash cannot begin while the sprite is
            // raised.
            result &= _realmPlayer.PlayerWorldPosition.SpriteHeight == 0f;
            result &= _characterManager.CharacterHealth.CurrentEnergy > 0f;
            result &= _characterManager.CharacterHealth.State == CharacterHealth.States.Alive;
            return result;
        }
        public bool CharacterCanHookToSlingshot() {
            bool result = CharacterCanDoSpecialMovement();
            // The second term lets a damaged character hook when the special-move checks fail. The
            // DashingMovement check then blocks hooking mid-dash in either case.
            result |= !CharacterCanDoSpecialMovement() && _characterManager.CharacterDamage.State == CharacterDamage.States.Damaged;
            result &= DashingMovement == false;
            return result;
        }
        public bool CharacterCanLeaveSlingshot() {
            return Slingshooting == false;
        }

        /// <summary>
        /// Same field reset as OnEnable, done after the base reset.
        /// </summary>
        public override void ResetControllerStatus() {
            base.ResetControllerStatus();
            MovementForbidden = false;
            _dashingMovement = false;
            _dashingState = false;
            _canChainEvade = false;
            _canChainEvadeTimer = 0f;
            Slingshooting = false;
            _slingshotUsed = false;
            _slingshot = null;
            _slingshotDistance = 0f;
            _slingshotUsed = false;
            if(_slingshotUI != null) {
                _slingshotUI.Hide();
            }
            if(_dashTrail != null) {
                _dashTrail.SetEnabled(false);
            }
        }

        #region STATE METHODS

        protected override void Grounded_Enter () {
            base.Grounded_Enter();
        }

        protected override void Grounded_Update () {
            // The window only counts time while Playing, so a pause does not use it up. Once more
            // than 0.25 s has passed, the window closes and movement is unlocked.
            if(_canChainEvade && GameManager.State == GameManager.States.Playing) {
                _canChainEvadeTimer += Time.deltaTime;
                if(_canChainEvadeTimer > 0.25f) {
                    _canChainEvade = false;
                    MovementForbidden = false;
                }
            }
            base.Grounded_Update();
        }

        protected override void Grounded_Exit () {
            base.Grounded_Exit();
        }

        protected override void InAir_Enter () {
            base.InAir_Enter();
        }

        protected override void InAir_Update () {
            // During a dash the base air update is suppressed; InAir_LateUpdate decides when it
            // runs.
            if(DashingState == false) {
                base.InAir_Update();
            }
        }

        /// <summary>
        /// Ends a dash by reading animator layer 0. During Dash.Dashing Start nothing happens.
        /// During Dash.Dashing Finish the normal air update runs and a new dash is checked, so a
        /// dash can chain before landing. Once the animator has left Dash and the force has
        /// finished, the state switches to Grounded.
        /// </summary>
        private void InAir_LateUpdate() {
            if(DashingState && GameManager.State == GameManager.States.Playing) {
                if(_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Dash.Dashing Start")) {
                    // DO NOTHING HERE
                } else if(_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Dash.Dashing Finish")) {
                    base.InAir_Update();
                    CheckSpecialMovement();
                } else if(_characterManager.CharacterAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Dash") == false && DashingMovement == false) {
                    ChangeState(States.Grounded);
                }
            }
        }

        protected override void InAir_Exit () {
            base.InAir_Exit();
            // The DashingState setter has just cleared MovementForbidden, so it is set back to
            // true. This keeps the player still during the chain window until Grounded_Update
            // closes it.
            if(DashingState) {
                DashingState = false;
                _canChainEvade = true;
                _canChainEvadeTimer = 0f;
                MovementForbidden = true;
            }
        }

        protected override void Resting_Enter () {
            base.Resting_Enter();
        }

        protected override void Resting_Update () {
            base.Resting_Update();
        }

        protected override void Resting_LateUpdate () {
            base.Resting_LateUpdate();
        }

        protected override void Resting_Exit () {
            base.Resting_Exit();
        }

        /// <summary>
        /// Needs _slingshot already assigned, which HookToSlingshot does before ChangeState. The
        /// body is moved to the takeoff point, turned toward the landing zone, and the pointer UI
        /// is shown at the slingshot's speed.
        /// </summary>
        protected override void Special_Enter () {
            base.Special_Enter();
            StopPlayer(0.05f);
            _realmPlayer.CSRigidbody.TraslateTo(_slingshot.takeoffPosition, -1);
            (_characterManager.CharacterAnimation as CharlieAnimation).ToggleSlingshot(true);
            _realmPlayer.SetLastViewDirection(_slingshot.DirectionToLandingZone());
            _characterManager.CharacterAnimation.UpdateViewDirection();
            _slingshotUI.Show(_slingshot.pointerSpeed);
        }

        protected override void Special_Update () {
            base.Special_Update();
            // Only the first press counts. CheckPointer chooses between the exact distance and a
            // random 0.4 to 0.75 of it. Example: with 5 units from takeoff to landing, a miss
            // gives 2 to 3.75.
            if(GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.WasPressed && _slingshotUsed == false && GameManager.State == GameManager.States.Playing) {
                _slingshotUsed = true;
                float distance = 0;
                if(_slingshotUI.CheckPointer()) {
                    distance = _slingshot.DistanceToLandingZone(true);
                } else {
                    distance = _slingshot.DistanceToLandingZone(false);
                }
                _slingshotDistance = distance;
                // Only triggers the slingshot animation; the actual launch waits for
                // SlingshotTakeOff.
                Slingshooting = true;
                (_characterManager.CharacterAnimation as CharlieAnimation).Slingshot();
            }
        }

        /// <summary>
        /// Runs on every exit from Special, including the Grounded change after landing or
        /// LeaveSlingshot, and clears the per-hook data.
        /// </summary>
        protected override void Special_Exit () {
            base.Special_Exit();
            (_characterManager.CharacterAnimation as CharlieAnimation).ToggleSlingshot(false);
            _slingshotUI.Hide();
            _slingshot = null;
            _slingshotDistance = 0f;
            _slingshotUsed = false;
        }
        /// <summary>
        /// Must run while still in Special with _slingshot set. It hides the UI, removes the ropes,
        /// ends Slingshooting and flies a parabola along the landing direction over
        /// _slingshotDistance in travelingTime. The state stays Special during the flight until the
        /// callback changes to Grounded, which runs Special_Exit.
        /// </summary>
        public void SlingshotTakeOff() {
            _slingshotUI.Hide();
            _slingshot.DisableCharlieHook();
            Slingshooting = false;
            _realmPlayer.CSRigidbody.AddParaboleForce(_slingshot.DirectionToLandingZone(), _slingshotDistance, _slingshot.travelingTime,
                                                      1f, CSRigidbody.CollisionTypes.Everything, null, () => {
                ChangeState(States.Grounded);
            });
        }

        protected override void Evade_Enter () {
            base.Evade_Enter();
        }

        protected override void Evade_Update () {
            base.Evade_Update();
        }

        protected override void Evade_LateUpdate () {
            base.Evade_LateUpdate();
        }

        protected override void Evade_Exit () {
            base.Evade_Exit();
        }

        #endregion

        /// <summary>
        /// A dash needs a SpecialMove press that passes CharacterCanDoSpecialMovement while Aim is
        /// not held; holding Aim is what hooks to a Slingshot.
        /// </summary>
        protected override void CheckSpecialMovement() {
            if(GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.WasPressed) {
                if(CharacterCanDoSpecialMovement()) {
                    if(GameManager.InputDeviceController.PlayerInputProfile.Aim.State == false) {
                        if(_canChainEvade) {
                            _canChainEvade = false;
                        }
                        StopPlayerImmediately();
                        // The stick replaces the view direction only when it is non-zero and
                        // differs, so with the stick released the dash goes where the character
                        // already faces.
                        if(_characterManager.Parent.LastViewDirection != GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Value.normalized
                           && GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Value != Vector2.zero) {
                            _characterManager.Parent.SetLastViewDirection(GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Value.normalized);
                        }
                        // The candidate is the tile jumpForce units ahead along the view
                        // direction. Example: facing (1,0) with jumpForce 2 from (3,4), the tile
                        // at (5,4) is probed.
                        Tile tileInDistance = _tileManager.GetTile(_realmPlayer.PlayerWorldPosition.CurrentPosition + _characterManager.Parent.LastViewDirection * jumpForce);
                        // A missing tile, or one that is not floor on the current shadow level,
                        // triggers the fallback search.
                        if(tileInDistance == null ||
                            tileInDistance.GetTileType(_realmPlayer.PlayerWorldPosition.ShadowLevel) != TileType.Floor) {
                            Tile newTileSelected = tileInDistance;
                            // The tile could be invalid because of a collision, look for a valid tile arround of it using the collider's radius.
                            newTileSelected = TileManager.SelectValidTileArroundOf(tileInDistance,
                                _realmPlayer.PlayerWorldPosition.ShadowLevel, _realmPlayer.CSRigidbody.collisionLayer.value);
                            // If the tile is still not valid, look for a valid tile arround the edge of the area.
                            if(newTileSelected == null || newTileSelected.GetTileType(_realmPlayer.PlayerWorldPosition.ShadowLevel) != TileType.Floor) {
                                // Keeps the last neighbor that is floor, has no collider over it,
                                // and is at least 75% as far as the original tile, so the dash is
                                // not cut much short. Example: with the original 4 units away, a
                                // neighbor at 3 units qualifies and one at 2.9 does not.
                                Tile[] neighbors = TileManager.GetExternalNeighborhoods(tileInDistance, _tileManager);
                                foreach(Tile t in neighbors) {
                                    if(t != null) {
                                        float startingDistance = (tileInDistance.WorldPosition - _realmPlayer.PlayerWorldPosition.CurrentPosition).magnitude;
                                        float targetDistance = (t.WorldPosition - _realmPlayer.PlayerWorldPosition.CurrentPosition).magnitude;
                                        if(targetDistance >= startingDistance * 0.75f &&
                                            t.GetTileType(_realmPlayer.PlayerWorldPosition.ShadowLevel) == TileType.Floor &&
                                            !TileManager.IsColliderOverTileNonAlloc(t, _realmPlayer.PlayerWorldPosition.ShadowLevel, _realmPlayer.CSRigidbody.collisionLayer.value)) {
                                            newTileSelected = t;
                                        }
                                    }
                                }
                            }
                            // Only take the selected tile when it is in sight of the player.
                            if(Tk2dPhysics.SignOfView(_tileManager, _realmPlayer.PlayerWorldPosition.CurrentPosition,
                                    newTileSelected.WorldPosition, _realmPlayer.PlayerWorldPosition.ShadowLevel,
                                    _realmPlayer.CSRigidbody.collisionLayer, "Wall")) {
                                // If the fallback is not in sight past walls, the original
                                // candidate is kept.
                                tileInDistance = newTileSelected;
                            }
                        }
                        // Dash vector and its length, from the current position to the chosen
                        // tile's world position.
                        Vector2 targetPosition = (tileInDistance.WorldPosition - _realmPlayer.PlayerWorldPosition.CurrentPosition);
                        float distance = targetPosition.magnitude;
                        // Set before the force starts so gravity is zeroed, energy is spent and
                        // the state is InAir. The completion callback clears stick input, stops
                        // the player and ends the movement, leaving DashingState for
                        // InAir_LateUpdate to finish.
                        DashingMovement = true;
                        _realmPlayer.SetLastViewDirection(targetPosition);
                        _characterManager.CharacterAnimation.UpdateViewDirection();
                        (_characterManager.CharacterAnimation as CharlieAnimation).Dash();
                        _realmPlayer.CSRigidbody.AddHorizontalForce(targetPosition, distance, dashTime, CSRigidbody.CollisionTypes.Everything, () => {
                            GameManager.InputDeviceController.PlayerInputProfile.LeftStick.ClearInputState();
                            StopPlayerImmediately();
                            DashingMovement = false;
                        });
                    }
                }
            }
        }

        protected override void CheckIfGrounded() {
            // A dash starts at SpriteHeight zero, so without the DashingMovement check it would be
            // grounded as soon as this check runs.
            if(_playerWorldPosition.SpriteHeight <= 0f && State == States.InAir && DashingMovement == false) {
                ChangeState(States.Grounded);
            }
        }

        public void HookToSlingshot(Slingshot slingshot) {
            // Stored before the state change because Special_Enter reads it.
            _slingshot = slingshot;
            ChangeState(States.Special);
        }
        public void LeaveSlingshot() {
            // Does nothing when not hooked. Otherwise the change to Grounded runs Special_Exit,
            // which hides the UI and the slingshot pose.
            if(_slingshot == null)
                return;
            _slingshot = null;
            ChangeState(States.Grounded);

        }
    }
}
