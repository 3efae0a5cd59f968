/*
 * Adds wall climbing to the player controller through the Special state. In Grounded and InAir,
 * pressing Interact while CharacterCanStartToClimb holds switches to Special, which zeroes
 * gravity, grants invulnerability and snaps the body to its tile's top. Each Special frame drains
 * energy, drops the hero on empty energy, a Gap tile or the special-move button, and otherwise
 * moves him. Sideways motion goes through the rigidbody and vertical motion through the sprite
 * height. Reaching a Climbing_Start tile runs FinishClimbing, which pulls the hero onto the ledge,
 * moves him to the new level and returns to Grounded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace CrossingSouls.Player
{
    public partial class ChrisController : CSCharacterController
    {
        [Header("Climbing")]
        [SerializeField]
        private float climbEnergyCost;
        /// <summary>
        /// Neighbour tiles in the current input direction. CalculateNextClimbingTiles refreshes
        /// them, and the collision handling and the ledge check read them.
        /// </summary>
        private TileDev.Tile _nextHorizontalTile;
        private TileDev.Tile _nextVerticalTile;
        private float _gravityScaleBackup;
        /// <summary>
        /// True while FinishClimbing runs, so running out of energy during the pull-up does not
        /// drop the hero. Special_Exit clears it.
        /// </summary>
        private bool _finishingClimbing;

        public override void Init()
        {
            base.Init();
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _characterManager.CharacterDamage.DamageArea.enabled = true;
        }


        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {

            // While climbing, the base Update is skipped entirely. Only the tile under the grab
            // zone's centre, the resting timer and the grab zone are kept current.
            if (State == States.Special)
            {
                _climbingTile = _tileManager.GetTile(_grabZone.center);

                if (!CharacterCanMove())
                {
                    _restingTimer = 0.0f;
                }
                UpdateGrabZone();
            }
            else
            {
                base.Update();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        private bool CharacterCanStartToClimb()
        {
            if(_climbingTile == null)
            {
                _climbingTile = _tileManager.GetTile(_grabZone.center);
            }

            // Every condition must hold: movement is allowed, the tile underfoot is marked
            // Climbing_Start on the climbing layer, and a Climb tile sits under the grab zone and
            // overlaps it. Special moves must also be enabled.
            return CharacterCanMove()
                && (_realmPlayer.CSRigidbody.CurrentTile.GetTileSubtype(_tileManager.ClimbingLayer()) == TileDev.TileSubtype.Climbing_Start)
                && (_climbingTile.GetTileType(_tileManager.ClimbingLayer()) == TileDev.TileType.Climb)
                && (_climbingTile.Bounds.Intersects(_grabZone))
                && _characterManager.canSpecialMove;
        }

        private void CheckClimbingStart()
        {
            if (GameManager.InputDeviceController.PlayerInputProfile.Interact.WasPressed)
            {
                if (CharacterCanStartToClimb())
                {
                    ChangeState(States.Special);
                }
            }
        }

        public override bool CharacterCanDoSpecialMovement()
        {
            // In Special the result is always true, because the OR below overrides everything
            // before it. In any other state it needs the base check, the Grounded state and zero
            // altitude.
            bool value = base.CharacterCanDoSpecialMovement();
            value &= State == States.Grounded;
            value &= State != States.InAir;

            value |= State == States.Special;

            if (State != States.Special)
            {
                value &= State != States.Special;
                TileDev.TileType tileType = _realmPlayer.CSRigidbody.CurrentTile.GetTileType(_playerWorldPosition.ShadowLevel);
                value &= tileType != TileDev.TileType.Harmful && tileType != TileDev.TileType.Wall;
                value &= _playerWorldPosition.Altitude == 0;
            }

            return value;
        }

        #region <Grounded>
        protected override void Grounded_Enter()
        {
            base.Grounded_Enter();
        }

        protected override void Grounded_Update()
        {
            base.Grounded_Update();
            CheckClimbingStart();
        }

        protected override void Grounded_Exit()
        {
            base.Grounded_Exit();
        }
        #endregion

        #region <InAir>
        protected override void InAir_Enter()
        {
            base.InAir_Enter();
        }

        protected override void InAir_Update()
        {
            // Outside Playing and GameOver, the airborne update does nothing, so neither falling
            // logic nor a climb start runs.
            if(GameManager.State == GameManager.States.Playing || GameManager.State == GameManager.States.GameOver)
            {
                base.InAir_Update();
                CheckClimbingStart();
            }
        }

        protected override void InAir_Exit()
        {
            base.InAir_Exit();
        }
        #endregion

        #region <Resting>
        protected override void Resting_Enter()
        {
            base.Resting_Enter();
        }

        protected override void Resting_Update()
        {
            base.Resting_Update();
        }

        protected override void Resting_LateUpdate()
        {
            base.Resting_LateUpdate();
        }

        protected override void Resting_Exit()
        {
            base.Resting_Exit();
        }
        #endregion

        #region <Special>
        protected override void Special_Enter()
        {
            base.Special_Enter();

            if (GameManager.State == GameManager.States.Playing)
            {
                HUD.HUDController.ActionNotification.HideNotification(_interactiveClimbing);

                // Gravity is saved and set to zero so the body does not fall while hanging on the
                // wall. Special_Exit puts the saved value back.
                _gravityScaleBackup = _realmPlayer.CSRigidbody.gravityScale;
                _realmPlayer.CSRigidbody.gravityScale = 0.0f;
                _characterManager.CharacterDamage.SetInvulnerability(true);
                StartClimbing();
            }
        }

        protected override void Special_Update()
        {
            base.Special_Update();
            if (GameManager.State == GameManager.States.Playing)
            {
                // Energy drains continuously: a cost of 10 at 60 frames per second takes about
                // 0.17 per frame. Climbing itself moves at a quarter of movementSpeed.
                _characterManager.CharacterHealth.UpdateEnergy(-climbEnergyCost * Time.deltaTime);
                CheckIfShouldFall();
                CheckSpecialMovement();
                CheckClimbMovement(movementSpeed * 0.25f);
            }
        }

        protected override void Special_Exit()
        {
            base.Special_Exit();
            _characterManager.CharacterDamage.SetInvulnerability(false);
            _realmPlayer.CSRigidbody.gravityScale = _gravityScaleBackup;
            _finishingClimbing = false;
        }

        #endregion

        #region <Evade>
        protected override void Evade_Enter()
        {
            base.Evade_Enter();
        }

        protected override void Evade_Update()
        {
            base.Evade_Update();
        }

        protected override void Evade_LateUpdate()
        {
            base.Evade_LateUpdate();
        }

        protected override void Evade_Exit()
        {
            base.Evade_Exit();
        }
        #endregion
        protected void StartClimbing()
        {
            float posX;
            float posY;

            posX = _realmPlayer.CSRigidbody.CurrentPosition.x;
            // Keeps x and sets y so the shadow's top edge meets the current tile's top edge. For
            // example, a tile centre y of 3 with extent 0.32 and a shadow extent of 0.1 gives
            // 3.22.
            posY = _realmPlayer.CSRigidbody.CurrentTile.WorldPosition.y + _realmPlayer.CSRigidbody.CurrentTile.Bounds.extents.y - _playerWorldPosition.ShadowRenderer.bounds.extents.y;

            Vector2 pos = new Vector2(posX, posY);

            _realmPlayer.CSRigidbody.TraslateTo(pos, _playerWorldPosition.ShadowLevel);
        }

        protected void CheckIfShouldFall()
        {
            // Drops into InAir when energy is used up, unless the pull-up is running, or when the
            // tile under the grab zone is a Gap.
            if ((_characterManager.CharacterHealth.CurrentEnergy <= 0.0f && !_finishingClimbing) || _climbingTile.GetTileType(_tileManager.ClimbingLayer()) == TileDev.TileType.Gap)
            {
                ChangeState(States.InAir);
            }
        }

        protected override void CheckSpecialMovement()
        {
            base.CheckSpecialMovement();
            if (CharacterCanMove())
            {
                if (GameManager.InputDeviceController.PlayerInputProfile.SpecialMove.WasPressed)
                {
                    ChangeState(States.InAir);
                }
            }
        }

        protected void CheckClimbMovement(float speed)
        {
            if (CharacterCanMove() && _realmPlayer.MovementDirection != Vector2.zero)
            {
                // Only the x part goes into the rigidbody velocity. The y part raises or lowers
                // the sprite height by hand, so the body's ground position stays put on vertical
                // climbs. With speed 1, up input and a 0.02 s frame, the height grows by 0.02.
                Vector2 newVelocity = _realmPlayer.MovementDirection * speed;
                CalculateNextClimbingTiles(_realmPlayer.CSRigidbody.MovementDirection);
                HandleNextClimbingTiles(ref newVelocity);
                _realmPlayer.CSRigidbody.SetVelocity(Vector2.right * newVelocity.x, CSRigidbody.CollisionTypes.Everything);
                _playerWorldPosition.SpriteHeight += newVelocity.y * Time.deltaTime;
                CheckIfLanded();
                CheckIfClimbedFinished();

                return;
            }

            _realmPlayer.CSRigidbody.SetVelocity(Vector2.zero, CSRigidbody.CollisionTypes.Everything);
        }

        protected void CalculateNextClimbingTiles(Vector2 movementDirection)
        {
            // The (int) cast truncates toward zero, so a component such as 0.7 gives offset 0 and
            // the lookup returns a tile in the current row or column. Only a full ±1 reaches a
            // neighbour.
            _nextVerticalTile = _tileManager.GetTile(_climbingTile.X, _climbingTile.Y + (int)movementDirection.y);
            _nextHorizontalTile = _tileManager.GetTile(_climbingTile.X + (int)movementDirection.x, _climbingTile.Y);
        }

        protected void HandleNextClimbingTiles(ref Vector2 velocity)
        {
            // Bounds is a struct, so this is a copy. It is shifted by one frame of velocity to
            // test where the grab zone would be, without moving the real one.
            Bounds grabZoneTemp = _grabZone;

            grabZoneTemp.center += (Vector3)(velocity * Time.deltaTime);

            // The vertical tile is handled before the horizontal one. Both handlers get velocity
            // by reference and may change it before CheckClimbMovement applies it.
            HandleVerticalCollision(_nextVerticalTile, grabZoneTemp, ref velocity);
            HandleHorizontalCollision(_nextHorizontalTile, grabZoneTemp, ref velocity);
        }

        protected void CheckIfLanded()
        {
            if (_playerWorldPosition.SpriteHeight < 0.0f)
            {
                _playerWorldPosition.SpriteHeight = 0.0f;
                ChangeState(States.Grounded);
            }
        }

        protected void CheckIfClimbedFinished()
        {
            // The climb finishes only when the grab zone already overlaps the next tile in the
            // vertical direction and that tile is marked Climbing_Start.
            if (_nextVerticalTile != null && _grabZone.Intersects(_nextVerticalTile.Bounds))
            {
                if (_nextVerticalTile.GetTileSubtype(_tileManager.ClimbingLayer()) == TileDev.TileSubtype.Climbing_Start)
                {
                    StartCoroutine(FinishClimbing());
                }
            }
        }

        protected IEnumerator FinishClimbing()
        {
            _finishingClimbing = true;
            _characterManager.CharacterController.MovementForbidden = true;

            Vector2 currentPos = _realmPlayer.CSRigidbody.CurrentPosition;
            Vector3 targetPosition = new Vector3(currentPos.x, _nextVerticalTile.WorldPosition.y);

            ((ChrisAnimation)_characterManager.CharacterAnimation).FinishClimbing();

            // For 0.6 seconds the sprite rises at 35% of movementSpeed per second while the
            // pull-up animation plays. With movementSpeed 4, that adds about 0.84.
            float count = 0.0f;
            while (count < 0.6f)
            {
                count += Time.deltaTime;
                _playerWorldPosition.SpriteHeight += movementSpeed * 0.35f * Time.deltaTime;
                yield return null;
            }

            float height = targetPosition.y - _realmPlayer.PlayerWorldPosition.CurrentPosition.y;
            // The height gained becomes whole levels by truncating height / 0.64 and adding the
            // current shadow level. A rise of 1.5 gives 2, so from level 1 the hero ends on level
            // 3.
            int newLevel = (int)(height / 0.64f) + _realmPlayer.PlayerWorldPosition.ShadowLevel;

            _realmPlayer.CSRigidbody.TraslateTo(targetPosition, newLevel);

            // Any leftover positive sprite height is cleared, since the body now sits on the new
            // level itself.
            if (_realmPlayer.PlayerWorldPosition.SpriteHeight > 0.0f)
            {
                _realmPlayer.PlayerWorldPosition.SpriteHeight = 0.0f;
            }

            // Returning to Grounded leaves Special, whose exit restores gravity and vulnerability.
            // Only after that is movement allowed again, and the hero is turned to face up.
            ChangeState(States.Grounded);
            _realmPlayer.SetLastViewDirection(ViewingDirections.Up);
            _characterManager.CharacterController.MovementForbidden = false;
        }
    }
}
