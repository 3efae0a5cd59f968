/*
 * Makes a platform that is solid and visible only for characters from the Duat realm, built on the
 * base Platform's InitPlatform and RestoreTiles calls. A Normal platform plays its appear
 * animation at start. A Looper platform instead runs an endless coroutine that alternates its
 * disappear and appear animations. Realm changes show or hide the sprite, and changes of active
 * character switch the tiles on or off. Trigger callbacks record whether a Duat character stands
 * in the child interactive area. That flag decides whether the visible Duat character's
 * CSRigidbody is switched off or back on.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls.Player;

namespace CrossingSouls.HazardsV2 {
    public sealed class DuatPlatform : Platform {

        public enum DuatPlatformType { Normal, Looper };

        [SerializeField] private DuatPlatformType duatPlatformType;
        [SerializeField] private float delay;
        [SerializeField] private float timeActived;
        [SerializeField] private float timeDisabled;

        /// <summary>
        /// Collider of the child named "InteractiveArea", resized in Awake to cover the platform's
        /// tiles.
        /// </summary>
        private BoxCollider2D _interactiveArea;
        private Animator _animator;
        private Material _material;
        /// <summary>
        /// Set only while the active character is from the Duat; read when switching characters and
        /// when a Looper disappears.
        /// </summary>
        private bool _isDuatCharacterInside;

        protected override void Awake() {
            base.Awake();
            // Reading .material gives this renderer its own material instance, which is why
            // OnDestroy destroys it.
            _material = _objectWorldPosition.SpriteRenderer.material;
            _material.SetFloat("IsDuat", 1);
            _animator = GetComponent(typeof(Animator)) as Animator;
            _interactiveArea = (transform.FindChild("InteractiveArea").GetComponent(typeof(BoxCollider2D)) as BoxCollider2D);
            // The area is size tiles of 0.64 units on each side; for example, size 3 gives 1.92 x
            // 1.92.
            _interactiveArea.size = new Vector2(0.64f * (int)size, 0.64f * (int)size);
            // Odd sizes are shifted by half a tile on both axes: size 3 gives an offset of (0.32,
            // 0.32), and size 2 gives zero.
            _interactiveArea.offset = Vector2.one * ((int)size % 2) * 0.32f;
        }

        protected override void Start() {
            base.Start();
            // A Looper's visibility is driven entirely by Loop. Other platforms appear at once but
            // only become solid if a Duat character is active.
            if (duatPlatformType == DuatPlatformType.Looper) StartCoroutine(Loop());
            else {
                _animator.SetTrigger("Appear");
                InitDuatPlatform();
            }
        }

        protected override void OnDestroy() {
            // Frees the per-renderer material copy made in Awake.
            if (_material != null) Destroy(_material);
        }

        protected override void OnRealmChangeHandler(Realms newRealm) {
            switch (newRealm) {
                case Realms.Living:
                    RestoreTiles();
                    _objectWorldPosition.SpriteRenderer.enabled = false;
                    break;
                case Realms.Duat:
                    if (duatPlatformType == DuatPlatformType.Looper) {
                    }
                    else if (PlayerManager.IsActiveCharacterFromDuat()) InitPlatform();
                    
                    // In the Duat the sprite is shown for every type, even when the tiles stay
                    // off.
                    _objectWorldPosition.SpriteRenderer.enabled = true;
                    break;
            }
        }
        protected override void OnActiveCharacterChangedHandler(CharacterManager newCharacter) {
            if (newCharacter.Parent.Realm == Realms.Living) {
                // Switching to a Living character while a Duat character stands on the platform in
                // the Duat realm turns off that visible Duat character's CSRigidbody.
                if (_isDuatCharacterInside && GameManager.RealmManager.isDuatRealm && Singleton<PlayerManager>.Instance.DuatCharacters.VisibleCharacter != null) Singleton<PlayerManager>.Instance.DuatCharacters.VisibleCharacter.Parent.CSRigidbody.enabled = false;
                RestoreTiles();
            }
            else {
                if (duatPlatformType == DuatPlatformType.Normal) InitPlatform();
                else if (_animator.GetCurrentAnimatorStateInfo(0).IsTag("Idle")) InitPlatform();
                if (newCharacter == Singleton<PlayerManager>.Instance.DuatCharacters.VisibleCharacter) Singleton<PlayerManager>.Instance.DuatCharacters.VisibleCharacter.Parent.CSRigidbody.enabled = true;
            }
        }
        private void OnTriggerEnter2D(Collider2D other) {
            if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") && PlayerManager.IsActiveCharacterFromDuat()) _isDuatCharacterInside = true;
        }

        private void OnTriggerExit2D(Collider2D other) {
            if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea") && PlayerManager.IsActiveCharacterFromDuat()) _isDuatCharacterInside = false;
        }

        /// <summary>
        /// Timeline with delay 1, timeActived 2 and timeDisabled 1: the platform disappears at 3 s,
        /// reappears at 4 s, disappears again at 6 s, and so on without end.
        /// </summary>
        private IEnumerator Loop() {
            yield return new WaitForSeconds(delay);
            float platformTime = timeDisabled + timeActived;
            yield return new WaitForSeconds(timeActived);
            while (true) {
                float time = Time.time;
                while (time + platformTime > Time.time) {
                    _animator.SetTrigger("Disappear");
                    // When the platform vanishes under a Duat character whose rigidbody was turned
                    // off, the rigidbody is turned back on.
                    if (_isDuatCharacterInside && Singleton<PlayerManager>.Instance.DuatCharacters.VisibleCharacter != null && !Singleton<PlayerManager>.Instance.DuatCharacters.VisibleCharacter.Parent.CSRigidbody.enabled) Singleton < PlayerManager >.Instance.DuatCharacters.VisibleCharacter.Parent.CSRigidbody.enabled = true;
                    yield return new WaitForSeconds(timeDisabled);
                    _animator.SetTrigger("Appear");
                    yield return new WaitForSeconds(timeActived);
                }
            }
        }

        private void RestoreDuatPlatform() {
            if (PlayerManager.IsActiveCharacterFromDuat()) RestoreTiles();
        }

        /// <summary>
        /// Keeps the tiles off unless the active character belongs to the Duat.
        /// </summary>
        private void InitDuatPlatform() {
            if (PlayerManager.IsActiveCharacterFromDuat()) InitPlatform();
        }
    }
}
