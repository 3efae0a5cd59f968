/*
 * Gives game code static access to the HUD's damage effect, enemy health, notifications and player
 * panels, held by one singleton whose fields are assigned in the Unity inspector.
 */
using CrossingSouls.HUD.Notifications;
using UnityEngine;

namespace CrossingSouls.HUD
{
    [Prefab("UI/HUD",true, true)]
    public class HUDController : Singleton<HUDController>
    {
        /// <summary>
        /// These fields stay null unless set in the inspector, and the matching static property
        /// then returns null.
        /// </summary>
        [SerializeField] DamageEffect _damageEffect = null;
        [SerializeField] EnemyHealth _enemyHealth = null;
        [SerializeField] ActionNotification _actionNotification = null;
        [SerializeField] EventNotification _eventNotification = null;
        [SerializeField] PlayersHUD _playerHUD = null;

        #region "Properties"
        /// <summary>
        /// Each property goes through Instance on every call instead of caching the reference.
        /// </summary>
        public static DamageEffect DamageEffect { get { return Instance._damageEffect; } }
        public static EnemyHealth EnemyHealth { get { return Instance._enemyHealth; } }
        public static ActionNotification ActionNotification { get { return Instance._actionNotification; } }
        public static EventNotification EventNotification { get { return Instance._eventNotification; } }
        public static PlayersHUD PlayersHUD { get { return Instance._playerHUD; } }

        #endregion
        /// <summary>
        /// Enables or disables the singleton's whole game object in one call.
        /// </summary>
        public static void SetActive(bool state)
        {
            Instance.gameObject.SetActive(state);
        }
    }
}
