/*
 * Adds object pushing to the base character controller's state machine. StartPushingObject stores
 * the object and enters the Special state. Special_Enter linecasts from the shadow toward the
 * object's interactive area, works out a facing from the contact normal, moves the character
 * beside the object and starts the push animation. Special_Update then turns directional input on
 * the facing's axis into MoveDistance calls, whose callbacks tween the character along with the
 * object. FinishPushingObject, or the object becoming null, returns to Grounded, and Special_Exit
 * undoes what Special_Enter changed. The shared state is _pushableObject, which is cleared on
 * enable, on disable and on reset.
 */
using CrossingSouls.HazardsV2;
using CrossingSouls.TileDev;
using UnityEngine;
using DG.Tweening;

namespace CrossingSouls.Player
{
    public class BigJoeController : CSCharacterController
    {
        /// <summary>
        /// Reused hit buffer for LinecastNonAlloc in Special_Enter. It holds at most four hits, so
        /// any further hits are dropped, and it is cleared after each use so the next linecast sees
        /// null colliders in its unused slots.
        /// </summary>
        private RaycastHit2D[] _interactiveAreas = new RaycastHit2D[4];

        /// <summary>
        /// Stick threshold saved in Special_Enter before it is overwritten, and written back in
        /// Special_Exit.
        /// </summary>
        private float _stickThresholdBackup;

        /// <summary>
        /// Object being pushed. It is set by StartPushingObject, and both Special_Enter and
        /// Special_Update dereference it.
        /// </summary>
        private PushableObject _pushableObject;
        /// <summary>
        /// Facing worked out from the contact normal. It decides which input axis Special_Update
        /// reads, and Special_Exit resets it to None.
        /// </summary>
        private ViewingDirections _pushViewDirection = ViewingDirections.None;

        #region Init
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

            // Drops any push left over from before the component was disabled, so re-enabling does
            // not resume it.
            _pushableObject = null;
        }

        protected override void Start()
        {
            base.Start();
        }
        #endregion
        #region Updates
        protected override void Update()
        {
            base.Update();
        }


        protected override void OnDisable()
        {
            base.OnDisable();
            _pushableObject = null;
        }
        #endregion

        #region StateLogic
        #region Overrides
        public override bool CharacterCanMove()
        {
            bool value = base.CharacterCanMove();
            // Stops normal movement while pushing. This also blocks evading through
            // CharacterCanEvade and starting a second push through CharacterCanPushObject.
            value &= State != States.Special;
            return value;
        }

        public override bool CharacterCanDoSpecialMovement()
        {
            // This character never performs the special movement.
            return false;
        }

        public override bool CharacterCanEvade()
        {
            // A regular evade needs movement to be allowed, the canEvade flag, energy above zero
            // and the Grounded state.
            bool value = CharacterCanMove() && _characterManager.canEvade && _characterManager.CharacterHealth.CurrentEnergy > 0 && State == States.Grounded && State != States.InAir && State != States.Special;
            // During an attack only the canEvade flag counts, so an attack can be evaded out of
            // even with zero energy or outside Grounded.
            value |= _characterManager.CharacterCombat.State == CharacterCombat.States.Attacking && _characterManager.canEvade;
            return value;
        }

        public override void ResetControllerStatus()
        {
            // Kills DOTween tweens on the player transform, such as the push slides from
            // Special_Update, so they do not keep moving the character after the reset.
            _realmPlayer.transform.DOKill();
            if (_pushableObject != null)
            {
                _pushableObject.ResetStatus();
            }
            // Does nothing when no object is held. Otherwise it clears the object and forces
            // Grounded before the base reset runs.
            FinishPushingObject();
            base.ResetControllerStatus();
        }

        #region Grounded
        protected override void Grounded_Enter()
        {
            base.Grounded_Enter();
        }

        protected override void Grounded_Update()
        {
            base.Grounded_Update();
        }

        protected override void Grounded_Exit()
        {
            base.Grounded_Exit();
        }
        #endregion
        #region InAir
        protected override void InAir_Enter()
        {
            base.InAir_Enter();
        }

        protected override void InAir_Update()
        {
            base.InAir_Update();
        }

        protected override void InAir_Exit()
        {
            base.InAir_Exit();
        }
        #endregion
        #region Resting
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
        #endregion


        #region Interactions

        public void StartPushingObject(PushableObject pushableObject)
        {
            // Fails while already in Special, because CharacterCanMove is then false, so a second
            // push cannot replace the current one.
            if (CharacterCanPushObject())
            {
                // Assigned before ChangeState because Special_Enter reads
                // _pushableObject.InteractiveArea.
                _pushableObject = pushableObject;
                ChangeState(States.Special);
            }
        }

        public void FinishPushingObject()
        {
            // The early return lets ResetControllerStatus call this every time without forcing
            // Grounded when nothing is being pushed.
            if (_pushableObject == null)
            {
                return;
            }
            _pushableObject = null;
            ChangeState(States.Grounded);
        }
        /// <summary>
        /// Gets the push view direction.
        /// </summary>
        /// <returns>The push view direction.</returns>
        /// <param name="hit">Hit.</param>
        private ViewingDirections GetPushViewDirection(RaycastHit2D hit)
        {
            // Maps the contact normal to the side the character faces. A normal of (0,1) means the
            // contact is on the object's top face, so the character faces Down; (1,0) gives Left.
            // Only exact unit axis normals match, so a corner normal such as (0.7,0.7) gives None.
            if (hit.normal.x == 0)
            {
                if (hit.normal.y == 1)
                    return ViewingDirections.Down;
                if (hit.normal.y == -1)
                    return ViewingDirections.Up;
            }
            else if (hit.normal.x == 1)
                return ViewingDirections.Left;
            else if (hit.normal.x == -1)
                return ViewingDirections.Right;

            // Special_Update handles None like Up and Down, so only vertical input is read.
            return ViewingDirections.None;
        }

        private bool CharacterCanPushObject()
        {
            return CharacterCanMove();
        }


        /// <summary>
        /// Moves the big joe to the interactive area of the object he's going to push.
        /// </summary>
        /// <param name="pushingDirection">Pushing direction.</param>
        /// <param name="hit">Hit.</param>
        private void PlaceCharacterToPush(ViewingDirections pushingDirection, RaycastHit2D hit)
        {
            // Stays zero for a None facing, which matches no case, so the character is not moved.
            Vector2 pos = Vector2.zero;
            // Samples the tile 0.34 units out from the contact point along the normal, on the
            // character's side of the object. Its world position gives the coordinate across the
            // push axis, so the character lines up with that tile row or column.
            Tile leftRailTile = _tileManager.GetTile(hit.point + hit.normal.normalized * 0.34f);
            // The object's Type as an integer times one tile in world units; a Type value of 2
            // gives two tile widths. It is added only in the Down and Left cases, where the
            // character stands above or to the right of the object's position, so the object's
            // span lies in between.
            var pushableLate = (int)_pushableObject.Type * Utils.PixelsToUnits(Utils.tileDimension);
            switch (pushingDirection)
            {
                case ViewingDirections.Up:
                    // Facing Up puts the character below the object, one shadow half-height under
                    // its y.
                    pos = new Vector2(leftRailTile.WorldPosition.x, _pushableObject.transform.position.y - _playerWorldPosition.ShadowRenderer.bounds.extents.y);
                    _realmPlayer.CSRigidbody.TraslateTo(pos, _playerWorldPosition.ShadowLevel);
                    break;

                case ViewingDirections.Right:
                    // Facing Right puts the character left of the object, one shadow half-width
                    // back and then 0.08 units closer.
                    pos = new Vector2(_pushableObject.transform.position.x - _playerWorldPosition.ShadowRenderer.bounds.extents.x + 0.08f, leftRailTile.WorldPosition.y);
                    _realmPlayer.CSRigidbody.TraslateTo(pos, _playerWorldPosition.ShadowLevel);
                    break;

                case ViewingDirections.Down:
                    // Facing Down puts the character above the object, past its span by one shadow
                    // half-height.
                    pos = new Vector2(leftRailTile.WorldPosition.x, _pushableObject.transform.position.y + _playerWorldPosition.ShadowRenderer.bounds.extents.y + pushableLate);
                    _realmPlayer.CSRigidbody.TraslateTo(pos, _playerWorldPosition.ShadowLevel);
                    break;

                case ViewingDirections.Left:
                    // Facing Left puts the character right of the object, past its span by one
                    // shadow half-width and then 0.08 units closer.
                    pos = new Vector2(_pushableObject.transform.position.x + _playerWorldPosition.ShadowRenderer.bounds.extents.x + pushableLate - 0.08f, leftRailTile.WorldPosition.y);
                    _realmPlayer.CSRigidbody.TraslateTo(pos, _playerWorldPosition.ShadowLevel);
                    break;
            }
        }
        #endregion

        #region Special
        protected override void Special_Enter()
        {
            base.Special_Enter();
            StopPlayer(0.05f);
            _stickThresholdBackup = GameManager.InputDeviceController.PlayerInputProfile.LeftStick.StateThreshold;
            // The raised threshold of 0.9 stays in force for the whole push, until Special_Exit
            // restores the saved value.
            GameManager.InputDeviceController.PlayerInputProfile.LeftStick.StateThreshold = 0.9f;
            // Casts from the shadow to the centre of the interactive area against layer 10 only
            // (mask 1 << 10 = 1024), writing hits into the buffer.
            int amountInteractiveAreas = Physics2D.LinecastNonAlloc(_playerWorldPosition.ShadowTransform.position, _pushableObject.InteractiveArea.bounds.center, _interactiveAreas, 1 << 10);
            if (amountInteractiveAreas > 0)
            {
                // Walks the whole buffer rather than only the first amountInteractiveAreas
                // entries, which is why null colliders are skipped. Each Pushable-tagged hit
                // repeats the placement, so the last such hit decides the facing.
                foreach (RaycastHit2D hit in _interactiveAreas)
                {
                    if (hit.collider != null)
                    {
                        if (hit.transform.tag == "Pushable")
                        {
                            _pushViewDirection = GetPushViewDirection(hit);
                            PlaceCharacterToPush(_pushViewDirection, hit);
                            ((BigJoeAnimation)_characterManager.CharacterAnimation).SetCharacterViewDirection(_pushViewDirection);
                            ((BigJoeAnimation)_characterManager.CharacterAnimation).StartPushing();
                            // Turns off the parent's interactive area for the whole push;
                            // Special_Exit turns it back on.
                            _characterManager.Parent.InteractiveArea.gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                // With no contact, the push ends at once without moving the character or starting
                // the animation.
                ChangeState(States.Grounded);
            }
            // Empties the buffer so the null-collider check stays valid on the next push.
            System.Array.Clear(_interactiveAreas, 0, _interactiveAreas.Length);
        }

        protected override void Special_Update()
        {
            base.Special_Update();
            // FinishPushingObject can clear the object from outside, and this returns the
            // character to Grounded when it does.
            if (_pushableObject == null)
                ChangeState(States.Grounded);
            // Input is read only while the game is in the Playing state.
            if (GameManager.State == GameManager.States.Playing)
            {
                // Up, Down and None facings read only vertical input; Left and Right read only
                // horizontal input. Within an axis, Up or Right is checked first and wins when
                // both keys are pressed.
                if (_pushViewDirection == ViewingDirections.None || _pushViewDirection == ViewingDirections.Up || _pushViewDirection == ViewingDirections.Down)
                {
                    if (GameManager.InputDeviceController.PlayerInputProfile.Up.IsPressed)
                    {
                        // Asks the object to move one step up. The callback receives the push
                        // time, and its flag is true when the input points away from the facing,
                        // which is a pull. The character tweens to its shadow position plus 0.64
                        // up, plus the constant 0.64 offset used in all four cases; a shadow at
                        // (3,2) gives a target of (3,3.28).
                        _pushableObject.MoveDistance(0, 1, _pushViewDirection, (pushViewDirection, pushTime) =>
                        {
                            ((BigJoeAnimation)_characterManager.CharacterAnimation).Push(_pushViewDirection == ViewingDirections.Down, pushTime);
                            _realmPlayer.transform.DOMove(_playerWorldPosition.ShadowTransform.position + (Vector3.up * 0.64f) + (Vector3.up * 0.64f), pushTime).SetEase(Ease.InOutSine);
                        }
                        );
                    }
                    else if (GameManager.InputDeviceController.PlayerInputProfile.Down.IsPressed)
                    {
                        // Same as above, moving down; the flag is true when facing Up.
                        _pushableObject.MoveDistance(0, -1, _pushViewDirection, (pushViewDirection, pushTime) =>
                        {
                            ((BigJoeAnimation)_characterManager.CharacterAnimation).Push(_pushViewDirection == ViewingDirections.Up, pushTime);
                            _realmPlayer.transform.DOMove(_playerWorldPosition.ShadowTransform.position + (Vector3.down * 0.64f) + (Vector3.up * 0.64f), pushTime).SetEase(Ease.InOutSine);
                        }
                        );
                    }
                }
                else if (_pushViewDirection == ViewingDirections.Right || _pushViewDirection == ViewingDirections.Left)
                {
                    if (GameManager.InputDeviceController.PlayerInputProfile.Right.IsPressed)
                    {
                        // Same pattern on the x axis, moving right; the flag is true when facing
                        // Left.
                        _pushableObject.MoveDistance(1, 0, _pushViewDirection, (pushViewDirection, pushTime) =>
                        {
                            ((BigJoeAnimation)_characterManager.CharacterAnimation).Push(_pushViewDirection == ViewingDirections.Left, pushTime);
                            _realmPlayer.transform.DOMove(_playerWorldPosition.ShadowTransform.position + (Vector3.right * 0.64f) + (Vector3.up * 0.64f), pushTime).SetEase(Ease.InOutSine);
                        }
                        );
                    }
                    else if (GameManager.InputDeviceController.PlayerInputProfile.Left.IsPressed)
                    {
                        // Moving left; the flag is true when facing Right.
                        _pushableObject.MoveDistance(-1, 0, _pushViewDirection, (pushViewDirection, pushTime) =>
                        {
                            ((BigJoeAnimation)_characterManager.CharacterAnimation).Push(_pushViewDirection == ViewingDirections.Right, pushTime);
                            _realmPlayer.transform.DOMove(_playerWorldPosition.ShadowTransform.position + (Vector3.left * 0.64f) + (Vector3.up * 0.64f), pushTime).SetEase(Ease.InOutSine);
                        }
                        );
                    }
                }
            }
        }

        protected override void Special_Exit()
        {
            base.Special_Exit();
            // Undoes Special_Enter: turns the interactive area back on, stops the push animation,
            // clears the facing and restores the stick threshold.
            _characterManager.Parent.InteractiveArea.gameObject.SetActive(true);
            ((BigJoeAnimation)_characterManager.CharacterAnimation).FinishPushing();
            _pushViewDirection = ViewingDirections.None;
            GameManager.InputDeviceController.PlayerInputProfile.LeftStick.StateThreshold = _stickThresholdBackup;
        }
        #endregion

        #region Evade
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
        #endregion
    }
}
