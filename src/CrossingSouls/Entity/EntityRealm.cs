/*
 * Keeps an object in step with the current realm. While enabled it listens for realm and
 * active-character changes. It applies the current realm on enable, if the GameManager is awake,
 * and again in Start, routing the Duat realm to OnDuatConnection and any other realm to
 * OnLivingConnection. Subclasses supply all three handlers, and on a first enable the realm
 * handler can run twice, so each should cope with a repeated call.
 */
using UnityEngine;
using CrossingSouls.Player;

namespace CrossingSouls.Entity
{
    /// <summary>
    /// This class is to differentiate entities that can change realms
    /// </summary>
    public abstract class EntityRealm :MonoBehaviour
    {
        #region Events
        #endregion
        #region Attributes
        /// <summary>
        /// This serialized realm is only read and written through the realm property; the routing
        /// below uses the realm value it is passed.
        /// </summary>
        [SerializeField] private Realms _realm;
        #region Private
        private ObjectWorldPosition _objectWorldPosition;
        #endregion
        #endregion
        #region Properties
        #region Getters
        public Realms realm { set { _realm = value; } get { return _realm; } }
        public ObjectWorldPosition ObjectWorldPosition
        {
            get
            {
                if (_objectWorldPosition == null)
                {
                    _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
                }
                return _objectWorldPosition;
            }
        }
        #endregion
        #endregion
        #region Builtin Methods
        public virtual void Awake() { }
        public virtual void OnEnable() {
            // Removing before adding keeps exactly one subscription through repeated enables, and
            // removing a handler that was never added does nothing.
            RealmManager.OnRealmChanged -= OnRealmChange;
            RealmManager.OnRealmChanged += OnRealmChange;

            PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChanged;
            PlayerManager.OnActiveCharacterChanged += OnActiveCharacterChanged;

            // On first activation the GameManager may not be ready yet, so the realm is applied
            // here only when it is awake. Start applies it again without that check.
            if (GameManager.IsAwake)
            {
                OnRealmChange(GameManager.RealmManager.ActiveRealm);
            }
        }
        public virtual void Start()
        {
            OnRealmChange(GameManager.RealmManager.ActiveRealm);
        }
		public virtual void OnDisable() {
            // Both events are static, so without this unsubscribe a disabled object would go on
            // receiving changes.
            RealmManager.OnRealmChanged -= OnRealmChange;
            PlayerManager.OnActiveCharacterChanged -= OnActiveCharacterChanged;
        }
        #endregion
        #region Private Methods must be overide by children

        private void OnRealmChange(Realms newRealm)
        {
            // Every realm other than Duat is treated as the living realm.
            if (newRealm == Realms.Duat)
            {
                OnDuatConnection();
            }
            else
            {
                OnLivingConnection();
            }
        }
        protected abstract void OnActiveCharacterChanged(CharacterManager newCharacter);
        protected abstract void OnDuatConnection();
        protected abstract void OnLivingConnection();
        #endregion
        #region Public Methods
        #endregion
    }
}
