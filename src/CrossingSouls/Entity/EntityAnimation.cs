/*
 * Base animation component for entities. It looks up and caches the Sprite child, Animator,
 * EntityController, EntityFXs and InteractiveArea on first use. It tracks facing by mirroring the
 * sprite's x scale, and each LateUpdate matches that facing to the controller's ViewDirection.
 * Animation-event hooks spawn dust effects through EntityFXs, and MeaningfulEvent forwards named
 * clip events to subscribers of OnImportantClipEvent.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CrossingSouls.Entity
{
    public class EntityAnimation : MonoBehaviour
    {
        #region Delegates
        public delegate void AnimatorEvent(string info);
        #endregion

        #region Attributes
        #region Public
        /// <summary>
        /// When false, UpdateFlip returns at once, so facing and the controller's ViewDirection
        /// stay unchanged.
        /// </summary>
        public bool canFlip = true;
        #endregion
        #region Private
        /// <summary>
        /// This must match the sign of the sprite's x scale. Flip changes both together to keep
        /// them in step.
        /// </summary>
        private bool _facingLeft;
        #endregion
        #region Protected
        protected SpriteRenderer _sprite;
        protected Animator _animator;
        protected EntityController _entityController;
        protected EntityFXs _entityFXs;
        protected Transform _interactiveAreaTransform;
        #endregion
        #endregion

        #region Properties
        #region Getters
        public bool isFacingLeft { get { return _facingLeft; } }
        public SpriteRenderer Sprite
        {
            get
            {
                // Unity's null check also treats a destroyed component as null, so any of these
                // cached lookups is re-run after its target is destroyed. A missing "Sprite" child
                // throws here.
                if (_sprite == null) { _sprite = transform.Find("Sprite").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer; }
                return _sprite;
            }
        }
        public Animator Animator
        {
            get
            {
                if (_animator == null) { _animator = GetComponent(typeof(Animator)) as Animator; }
                return _animator;
            }
        }
        public EntityController EntityController
        {
            get
            {
                if (_entityController == null) { _entityController = GetComponent(typeof(EntityController)) as EntityController; }
                return _entityController;
            }
        }
        public EntityFXs EntityFXs
        {
            get
            {
                if (_entityFXs == null) { _entityFXs = GetComponentInChildren(typeof(EntityFXs)) as EntityFXs; }
                return _entityFXs;
            }
        }
        public Transform InteractiveAreaTransform
        {
            get
            {
                if (_interactiveAreaTransform == null) { _interactiveAreaTransform = transform.Find("InteractiveArea"); }
                return _interactiveAreaTransform;
            }
        }
        public bool FacingLeft { get { return _facingLeft; } }
        #endregion
        #endregion

        #region Events
        public event AnimatorEvent OnImportantClipEvent;
        #endregion

        #region Unity Methods
        protected virtual void Awake()
        {

        }

        protected virtual void OnEnable() { }

        protected virtual void Start()
        {
            // Only a scale of exactly -1 is detected. With _facingLeft already true,
            // UpdateFlip(Vector2.left) does not flip again and only points the controller's
            // ViewDirection left.
            if (Sprite.transform.localScale.x == -1)
            {
                _facingLeft = true;
                UpdateFlip(Vector2.left);
            }
        }

        protected virtual void Update() { }

        protected virtual void FixedUpdate() { }

        /// <summary>
        /// Runs after every Update of the frame, so facing follows this frame's final velocity.
        /// </summary>
        protected virtual void LateUpdate() { UpdateViewDirection(); }

        protected virtual void OnDisable() { }

        #endregion
        #region Protected Methods
        protected virtual void UpdateViewDirection() { UpdateFlip(this.EntityController.ViewDirection); }
        #endregion
        #region Public Methods

        public void UpdateFlip(Vector2 directionToView)
        {
            if (!canFlip)
            {
                return;
            }
            // The EntityController getter replaces ViewDirection with the normalised velocity
            // while moving, so what is assigned here lasts only while the entity is stationary.
            if (this.EntityController.ViewDirection != directionToView)
            {
                this.EntityController.ViewDirection = directionToView;
            }
            // A direction with x equal to 0, such as (0,1), keeps the current facing.
            if (!_facingLeft && directionToView.x < 0)
            {
                Flip();
            }
            if (_facingLeft && directionToView.x > 0)
            {
                Flip();
            }
        }

        public void Flip()
        {
            _facingLeft = !_facingLeft;
            Vector3 sc = Sprite.transform.localScale;
            // This mirrors whatever scale is set, so 2 becomes -2 and back again.
            sc.x = sc.x * -1;
            Sprite.transform.localScale = sc;
        }

        #region FXs
        public void RaiseWalkingDust(AnimationEvent evnt = null)
        {
            // Unity's bool conversion is false when no EntityFXs component was found, and the
            // error is logged instead.
            if (this.EntityFXs)
            {
                // A direct call with no event always spawns dust. An event spawns it only if its
                // clip's blend weight is above 0.5, so blended walk clips do not both spawn dust.
                if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
                {
                    this.EntityFXs.InstantiateWalkingDustPrefab();
                }
            }
            else
            {
                Debug.LogErrorFormat("No se encontro EntityFXs en el gameObject {0} de la escena {1}, asegurase de que el objecto tiene el componente", this.name, SceneManager.GetActiveScene().name);
            }
        }

        public void RaiseJumpingDust(AnimationEvent evnt = null)
        {
            if (this.EntityFXs)
            {
                if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
                {
                    this.EntityFXs.InstantiateJumpingDustPrefab();
                }
            }
            else
            {
                Debug.LogErrorFormat("No se encontro EntityFXs en el gameObject {0} de la escena {1}, asegurase de que el objecto tiene el componente", this.name, SceneManager.GetActiveScene().name);
            }
        }

        public void RaiseLandingDust(AnimationEvent evnt = null)
        {
            if (this.EntityFXs)
            {
                if (evnt == null || (evnt != null && evnt.animatorClipInfo.weight > 0.5f))
                {
                    this.EntityFXs.InstantiateLandingDustPrefab();
                }
            }
            else
            {
                Debug.LogErrorFormat("No se encontro EntityFXs en el gameObject {0} de la escena {1}, asegurase de que el objecto tiene el componente", this.name, SceneManager.GetActiveScene().name);
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// If there are no subscribers, the event is not raised.
        /// </summary>
        public void MeaningfulEvent(string info) { if (OnImportantClipEvent != null) { OnImportantClipEvent(info); } }
        #endregion
        #endregion
    }
}
