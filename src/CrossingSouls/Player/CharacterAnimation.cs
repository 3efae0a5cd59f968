/*
 * Drives the character's Animator and sprite from gameplay state. Init caches the CharacterManager
 * on this object, the RealmPlayer on the parent and the controller's clip list, and it must run
 * before LateUpdate. Each frame, LateUpdate pushes the grounded, idle and vertical-velocity
 * parameters, scales and fades the shadow, and refreshes facing when
 * CharacterCanUpdateViewDirection allows it. Facing left is shown by mirroring the sprite
 * transform's x scale to -1, and UpdateFlip keeps that scale in step with the stored last view
 * direction. The Raise*, PushCharacter and AttackAnimationStatus methods receive animation events
 * and act only for the dominant clip of a blend.
 */
using System;
using System.Collections;
using CrossingSouls.Entity.Core;
using CrossingSouls.TileDev;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityToolbag;

namespace CrossingSouls.Player
{
    public class CharacterAnimation : CacheBehaviour
    {
        /// <summary>
        /// Exposes the animator field inherited from the base class, so other components set speed
        /// and read clips through it.
        /// </summary>
        public Animator Animator { get { return animator; } }
        public Transform myTarget;

        ////

        protected RealmPlayer _realmPlayer;
        protected CharacterManager _characterManager;
        protected AnimationClip[] _animatorClips;

        /// <summary>
        /// True only when the sprite's x scale is exactly -1, which is what Flip produces from a
        /// scale of 1; any other scale reads as facing right.
        /// </summary>
        protected bool IsFacingLeft
        {
            get
            {
                return _realmPlayer.PlayerWorldPosition.SpriteTransform.localScale.x == -1;
            }
        }

        ////

        public virtual void Init()
        {
            _characterManager = GetComponent(typeof(CharacterManager)) as CharacterManager;
            _realmPlayer = transform.parent.GetComponent(typeof(RealmPlayer)) as RealmPlayer;

            // Cached once so GetAnimatorClip can search it without querying the controller on each
            // call; a controller assigned later is not reflected here.
            _animatorClips = Animator.runtimeAnimatorController.animationClips;
        }

        protected virtual void Awake()
        {

        }
        /// <summary>
        /// Re-enabling restores a grounded idle baseline and clears triggers, because a trigger set
        /// while the object was inactive would otherwise stay pending and fire on the next enable.
        /// </summary>
        protected virtual void OnEnable()
        {
            animator.SetBool("Grounded", true);
            animator.SetBool("Idle", true);
            animator.SetFloat("VerticalVelocity", 0f);
            animator.SetBool("Resting", false);
            animator.SetInteger("Attack", 0);

            animator.ResetTrigger("Die");
            animator.ResetTrigger("Reappear");
            animator.ResetTrigger("Damaged");
            animator.ResetTrigger("Drown");
            animator.ResetTrigger("FallToVoid");
        }
        protected virtual void Start()
        {
        }
        protected virtual void Update()
        {
        }
        protected virtual void FixedUpdate()
        {
        }
        protected virtual void LateUpdate()
        {
            // Shadow
            AnimateShadow();

            // Grounded Animation Variables
            bool isGrounded = _characterManager.CharacterController.State == CSCharacterController.States.Grounded ||
                _characterManager.CharacterController.State == CSCharacterController.States.Resting ||
                _characterManager.CharacterController.State == CSCharacterController.States.Special;

            // Resting and Special count as grounded for the Animator, while InAir and any other
            // controller state do not.
            animator.SetBool("Grounded", isGrounded);
            // Idle is the inverse of CharacterIsMoving, so a grounded character standing still has
            // both Grounded and Idle true.
            animator.SetBool("Idle", !_characterManager.CharacterController.CharacterIsMoving());

            animator.SetFloat("VerticalVelocity", _realmPlayer.CSRigidbody.VerticalVelocity);

            // Update View Direction
            if (CharacterCanUpdateViewDirection())
            {
                // Skipped during attacks, damage, death, resting, forbidden movement or outside
                // the Playing state, so the sprite keeps the facing it had when that state began.
                UpdateViewDirection();
            }
        }
        protected virtual void OnDisable()
        {

        }

        ////

        public virtual bool CharacterCanUpdateViewDirection()
        {
            // Each &= narrows the result, and one failing condition makes the method return false;
            // unlike LateUpdate's grounded check, Resting is not accepted here.
            bool can = true;

            can &= GameManager.State == GameManager.States.Playing;
            can &= _characterManager.CharacterCombat.State != CharacterCombat.States.Attacking;
            can &= _characterManager.CharacterHealth.State == CharacterHealth.States.Alive;
            can &= _characterManager.CharacterDamage.State == CharacterDamage.States.Normal;
            can &= _characterManager.CharacterController.State == CSCharacterController.States.Grounded || _characterManager.CharacterController.State == CSCharacterController.States.InAir || _characterManager.CharacterController.State == CSCharacterController.States.Special;
            can &= !_characterManager.CharacterController.MovementForbidden;

            return can;
        }

        public virtual void SetCharacterViewDirection(ViewingDirections direction)
        {
            // The direction is stored first so the flip and the animator parameters below read the
            // new value.
            _realmPlayer.SetLastViewDirection(direction);
            if (direction == ViewingDirections.Left)
            {
                // UpdateViewDirection calls UpdateFlip again; that second call finds the scale
                // already matching and changes nothing.
                UpdateFlip();
            }
            UpdateViewDirection();
        }

        ////

        //  https://forum.unity.com/threads/change-animation-speed-and-pause-to-a-certain-frame.366028/#post-3301583
        /// Gets the animator clip clip.
        /// https://docs.unity3d.com/ScriptReference/AnimationClip.html
        public AnimationClip GetAnimatorClip(string clipName)
        {
            // Linear search by clip name that returns the first match, or null when no clip has
            // that name; it relies on Init having filled _animatorClips.
            for (int i = 0; i < _animatorClips.Length; i++)
            {
                if (_animatorClips[i].name == clipName)
                {
                    return _animatorClips[i];
                }
            }

            return null;
        }

        public void PauseClip(int frames = 0)
        {
            // Zero freezes the Animator until Resumeclip sets speed back to 1, while a nonzero
            // count freezes it only for that many frames.
            if (frames == 0)
            {
                Animator.speed = 0;
            }
            else
            {
                // The coroutine restores speed by itself, and calling Resumeclip while it runs
                // resumes playback early; the coroutine still sets speed to 1 when it ends.
                StartCoroutine(PauseClipCoroutine(frames));
            }
        }

        public void Resumeclip()
        {
            Animator.speed = 1;
        }

        private IEnumerator PauseClipCoroutine(int frameCount)
        {
            Animator.speed = 0;

            // Each yield waits one frame, so with frameCount 3 the speed stays 0 for three frames
            // before being reset; a negative count sets 0 and then 1 in the same frame.
            while (frameCount > 0)
            {
                frameCount--;
                yield return null;
            }

            Animator.speed = 1;
        }

        ////

        protected void UpdateFlip()
        {
            if (!IsFacingLeft)
            {
                // The -0.45 threshold keeps slightly leftward directions facing right: x = -0.7
                // flips to the left, while x = -0.3 keeps or restores the right.
                if (_realmPlayer.LastViewDirection.x <= -0.45f)
                {
                    Flip();
                }
            }
            // IsFacingLeft is read again after the first block, so a flip made there is seen and
            // not undone: after flipping for x = -0.7, the test x > -0.45 is false.
            if (IsFacingLeft)
            {
#pragma warning disable RECS0018 // Comparison of floating point numbers with equality operator
                if (_realmPlayer.LastViewDirection.x > -0.45f)
#pragma warning restore RECS0018 // Comparison of floating point numbers with equality operator
                {
                    Flip();
                }
            }
        }

        protected void Flip()
        {
            Vector3 scaleFactor = _realmPlayer.PlayerWorldPosition.SpriteTransform.localScale;
            // Negating rather than assigning keeps the scale's magnitude and only toggles its
            // sign, so each call alternates the facing.
            scaleFactor.x *= -1;
            _realmPlayer.PlayerWorldPosition.SpriteTransform.localScale = scaleFactor;
        }

        ////

        public virtual void UpdateViewDirection()
        {
            // The animator parameters are written only while the object is active in the
            // hierarchy, but the flip below still runs because it only touches a transform.
            if (gameObject.activeInHierarchy)
            {
                animator.SetFloat("HorizontalAxis", _realmPlayer.LastViewDirection.x);
                animator.SetFloat("VerticalAxis", _realmPlayer.LastViewDirection.y);
            }

            UpdateFlip();
        }

        public void ToggleResting(bool status)
        {
            animator.SetBool("Resting", status);
        }

        public void Jump()
        {
            animator.SetTrigger("Jump");
        }

        public void RaiseJumpingDust(AnimationEvent evnt = null)
        {
            // A null event means a direct call from code and always spawns dust; from an animation
            // event, only a clip with more than half the blend weight spawns it, so two blended
            // clips that both carry the event produce one effect.
            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                _characterManager.CharacterFXs.InstantiateJumpingDustPrefab();
            }
        }

        public void RaiseLandingDust(AnimationEvent evnt = null)
        {
            // Same null-or-dominant-clip gate as RaiseJumpingDust.
            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                _characterManager.CharacterFXs.InstantiateLandingDustPrefab();
            }
        }

        public void RaiseWalkingDust(AnimationEvent evnt = null)
        {
            // Same gate; with walk clips blended by direction, only the heavier clip raises dust.
            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                _characterManager.CharacterFXs.InstantiateWalkingDustPrefab();
            }
        }

        public void RaiseDashingDust(AnimationEvent evnt = null)
        {
            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                _characterManager.CharacterFXs.InstantiateDashingDustPrefab();
            }
        }

        protected virtual void AnimateShadow()
        {
            // While airborne, the shadow shrinks and fades with the character's local height y.
            // Scale is 1.35 - y clamped to 0.7..1 and alpha is 1 - y clamped to 0.3..1, so y = 0.5
            // gives scale 0.85 and alpha 0.5, and y = 0 gives scale 1 and alpha 1.
            if (_characterManager.CharacterController.State == CSCharacterController.States.InAir)
            {
                _realmPlayer.PlayerWorldPosition.ShadowTransform.localScale = new Vector3(Mathf.Clamp(1.35f - _characterManager.transform.localPosition.y, 0.7f, 1f), Mathf.Clamp(1.35f - _characterManager.transform.localPosition.y, 0.7f, 1f), _realmPlayer.PlayerWorldPosition.ShadowTransform.localScale.z);
                _realmPlayer.PlayerWorldPosition.ShadowRenderer.color = new Color(1f, 1f, 1f, Mathf.Clamp(1f - _characterManager.transform.localPosition.y, 0.3f, 1f));
            }
            else if (_characterManager.CharacterController.State == CSCharacterController.States.Grounded && _realmPlayer.PlayerWorldPosition.ShadowTransform.localScale != Vector3.one)
            {
                // Reset only when the scale differs from one, so a grounded character does not
                // rewrite the shadow every frame; the Resting and Special states match neither
                // branch and keep the last shadow values.
                _realmPlayer.PlayerWorldPosition.ShadowTransform.localScale = Vector3.one;
                _realmPlayer.PlayerWorldPosition.ShadowRenderer.color = Color.white;
            }

            // A void tile at the shadow level hides the shadow. Other harmful tiles leave its
            // enabled state as it is, so a shadow hidden by Drown stays hidden over water.
            if (_realmPlayer.CSRigidbody.CurrentTile.GetTileType(_realmPlayer.PlayerWorldPosition.ShadowLevel) == TileType.Harmful)
            {
                if (_realmPlayer.CSRigidbody.CurrentTile.GetTileSubtype(_realmPlayer.PlayerWorldPosition.ShadowLevel) == TileSubtype.Void)
                {
                    _realmPlayer.PlayerWorldPosition.ShadowRenderer.enabled = false;
                }
            }
            else if (_characterManager.CharacterHealth.State != CharacterHealth.States.Dead)
            {
                // Any non-harmful tile shows the shadow again unless the character is dead.
                _realmPlayer.PlayerWorldPosition.ShadowRenderer.enabled = true;
            }
        }

        /// <summary>
        ///     Attack(int attackType) parameters check
        ///     https://forum.unity3d.com/threads/how-to-make-an-enum-public-and-be-able-to-assign-a-value.508627/#post-3334639
        /// </summary>
        public void Attack(int attackType)
        {
            //  The integer type help to identify which `ViewingDirection`
            //  animation clip has been called.
            animator.SetInteger("Attack", attackType);
        }

        public void PushCharacter(AnimationEvent evnt)
        {
            // Fires the melee push only from the clip holding more than half the blend weight;
            // unlike the Raise methods, there is no path for a direct call without an event.
            if (evnt.animatorClipInfo.weight > 0.5f)
            {
                _characterManager.CharacterCombat.CombatType.PushCharacter();
            }
        }

        /// <summary>
        /// Private, but still reachable as an animation event, which Unity dispatches by method
        /// name.
        /// </summary>
        private void AttackAnimationStatus(AnimationEvent evnt)
        {
            AnimatorClipInfo animatorClipInfo = evnt.animatorClipInfo;

            if (animatorClipInfo.weight > 0.5f)
            {
                ViewingDirections attackDirection = ViewingDirections.None;

                // The attack direction comes from the clip name, tested in the order Up, Right,
                // Down, Left. A name containing both Up and Left resolves to Up, and a name
                // matching none passes ViewingDirections.None.
                string animationClipName = evnt.animatorClipInfo.clip.name;

                if ((animationClipName).Contains("Up"))
                {
                    attackDirection = ViewingDirections.Up;
                }
                else if ((animationClipName).Contains("Right"))
                {
                    // A clip whose name contains Right reports Left when it plays with the sprite
                    // mirrored.
                    if (IsFacingLeft)
                    {
                        attackDirection = ViewingDirections.Left;
                    }
                    else
                    {
                        attackDirection = ViewingDirections.Right;
                    }
                }
                else if ((animationClipName).Contains("Down"))
                {
                    attackDirection = ViewingDirections.Down;
                }
                else if ((animationClipName).Contains("Left"))
                {
                    attackDirection = ViewingDirections.Left;
                }

                // The event's int parameter is forwarded unchanged as the frame-window status.
                _characterManager.CharacterCombat.CombatType.AttackAnimationStatus(evnt.intParameter, attackDirection);
            }
        }


        public void ToggleExhausted(bool status)
        {
            animator.SetBool("Exhausted", status);
            // Advancing the Animator by one frame's delta makes the new Exhausted value take
            // effect now instead of at the next regular update; it also moves playback forward by
            // that delta.
            animator.Update(Time.deltaTime);
        }

        public void Die()
        {
            animator.SetTrigger("Die");
        }

        public void Reappear()
        {
            animator.SetTrigger("Reappear");
        }

        public void Drown()
        {
            // The shadow is hidden before the trigger fires. AnimateShadow re-enables it only on a
            // non-harmful tile, so it stays hidden while the character is in harmful water.
            _realmPlayer.PlayerWorldPosition.ShadowRenderer.enabled = false;
            animator.SetTrigger("Drown");
            _characterManager.CharacterFXs.InstantiateWaterSplashPrefab();
        }

        public void FallToVoid()
        {
            // Hidden as in Drown; a void tile also keeps it disabled in AnimateShadow.
            _realmPlayer.PlayerWorldPosition.ShadowRenderer.enabled = false;
            animator.SetTrigger("FallToVoid");
        }

        public void RaiseFallingSmoke(AnimationEvent evnt)
        {
            // Same weight gate as the other Raise methods, though here the event parameter has no
            // default and must be passed.
            if ((evnt == null) || ((evnt != null) && evnt.animatorClipInfo.weight > 0.5f))
            {
                _characterManager.CharacterFXs.InstantiateFallingSmokePrefab();
            }
        }

        public void Damaged()
        {
            animator.SetTrigger("Damaged");
        }
    }
}
