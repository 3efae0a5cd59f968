/*
 * Configurable interactive object. One use marks it used and, depending on its flags, starts a
 * conversation, plays an animator state or swaps a sprite, activates another object, and invokes a
 * UnityEvent. Besides _isUsed, the save data holds the animator's current state hash. Loading a
 * used object jumps that state to its end and reapplies the sprite.
 */
using UnityEngine;
using VoxelBusters.RuntimeSerialization;
using PixelCrushers.DialogueSystem;
using CrossingSouls.Player;

using UnityEngine.Events;

namespace CrossingSouls
{
    [RuntimeSerializable(false)]
    public class InteractiveObjectEvent : InteractiveObject
    {
        public bool useAnimator = false;
        [AnimatorStatesPopup]
        public string animState;

        public bool useSprite = false;
        public Sprite sprite;

        public bool useDialogue = false;
        public DialogueSelector.DialogueUIType dialogueType;
        [ConversationPopup]
        public string conversation;

        public bool activeOther = false;
        public GameObject otherInteractive;

        public bool useUnityEvent = false;
        public UnityEvent unityEvent = null;

        /// <summary>
        /// Filled only when saving, from layer 0 of the animator, and read back when loading.
        /// </summary>
        protected int _currentAnimatorStateHash;
        protected Animator _animator;
        protected SpriteRenderer _spriteRenderer;

        #region Basic logic methods
        protected override void Awake()
        {
            base.Awake();
            _animator = GetComponent(typeof(Animator)) as Animator;
            // Requires a child named "Sprite" that has a SpriteRenderer.
            _spriteRenderer = transform.Find("Sprite").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
        }
        #endregion

        #region Interactive methods
        public override void OnUse()
        {
            // The base runs before _isUsed is set, so its reuse gate still sees the previous
            // value.
            base.OnUse();

            // Cambiamos a estatus de usado para que no nos vuelva a aparecer la notificación en pantalla
            _isUsed = true;

            // Si está activo el diálogo activamos el diálogo
            if (useDialogue && !string.IsNullOrEmpty(conversation) && !DialogueManager.IsConversationActive)
            {
                DialogueManager.Instance.GetComponent<DialogueSelector>().Select(dialogueType);
                DialogueLua.SetVariable("Character", Singleton<PlayerManager>.Instance.ActiveCharacter.CharacterName.ToString());
                DialogueManager.StartConversation(conversation, Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.InteractiveArea.transform, _interactiveArea.transform);
            }

            // Activamos la animación del objeto seleccionado
            if (useAnimator)
            {
                _animator.Play(animState);
            }
            else if(useSprite)
            {
                _spriteRenderer.sprite = sprite;
            }

            // Activamos otro objeto de la escena
            if (activeOther && otherInteractive != null)
            {
                otherInteractive.SetActive(true);
            }

            // Activamos el evento unity
            if (useUnityEvent && unityEvent != null)
            {
                unityEvent.Invoke();
            }
        }
        #endregion

        #region IRuntimeSerializable
        public override void WriteSerializationData(RuntimeSerializationInfo info)
        {
            base.WriteSerializationData(info);

            if (_animator != null)
            {
                // Without an Animator, the previously held hash (zero unless loaded) is saved
                // instead.
                _currentAnimatorStateHash = _animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
            }

            info.AddValue<int>("_currentAnimatorStateHash", _currentAnimatorStateHash, false);
        }

        public override object ReadSerializationData(RuntimeSerializationInfo info)
        {

            // Read here because the restore below needs it before the base call. The base then
            // reads the same key again.
            _isUsed = info.GetValue<bool>("_isUsed", false);
            _currentAnimatorStateHash = info.GetValue<int>("_currentAnimatorStateHash", false);

            if (_isUsed)
            {
                if (_animator != null)
                {
                    // Layer -1 plays the first state matching the hash, and normalized time 1
                    // jumps to its end, so the object loads already showing its finished
                    // animation.
                    _animator.Play(_currentAnimatorStateHash, -1, 1f);
                }
                // Unlike OnUse, the sprite is applied here even when an Animator exists.
                if (useSprite)
                {
                    transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite = sprite;
                }
            }

            return base.ReadSerializationData(info);
        }
        #endregion
    }
}
