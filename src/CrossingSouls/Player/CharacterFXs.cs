/*
 * Spawns pooled visual effects around the player: dust for walking, landing, jumping and dashing,
 * plus a water splash, falling smoke, hit effects and strike balls. Stun stars are a single object
 * that is shown or hidden in place. Awake creates a pool for each assigned prefab through the
 * singleton PrefabPoolingManager. Each Instantiate method takes an instance from its pool at a
 * position and the player's shadow level. Init must run before any Instantiate method, since they
 * all read the RealmPlayer it finds.
 */
using UnityEngine;

namespace CrossingSouls.Player
{
    public class CharacterFXs : UnityToolbag.CacheBehaviour
    {
        #region Serialized Fields
        [SerializeField][Header("Controller")]
        private GameObject walkingDustPrefab;
        [SerializeField]
        private GameObject landingDustPrefab;
        [SerializeField]
        private GameObject jumpingDustPrefab;
        [SerializeField]
        private GameObject dashingDustPrefab;
        [SerializeField][Header("Deads")]
        private GameObject waterSplashPrefab;
        [SerializeField]
        private GameObject fallingSmokePrefab;
        [SerializeField][Header("Combat")]
        private GameObject hitEffectPrefab;
        [SerializeField]
        private GameObject strikeBallPrefab;
        [SerializeField]
        private GameObject stunStars;
        #endregion

        protected RealmPlayer _realmPlayer;
        protected PrefabPoolingManager _poolingManager;

        /// <summary>
        /// Fetches the singleton on first use, so Awake can create pools before Init runs.
        /// </summary>
        public PrefabPoolingManager PoolingManager
        {
            get
            {
                if (_poolingManager == null)
                    _poolingManager = Singleton<PrefabPoolingManager>.Instance;
                return _poolingManager;
            }
        }

        public virtual void Init()
        {
            // Unlike CharacterDamage, which climbs two levels, the RealmPlayer is taken from the
            // direct parent.
            _realmPlayer = transform.parent.GetComponent(typeof(RealmPlayer)) as RealmPlayer;
        }
        /// <summary>
        /// Prefabs left unassigned get no pool. Each pool is created with a count of three, or five
        /// for dashing dust.
        /// </summary>
        protected virtual void Awake()
        {
            if (walkingDustPrefab != null) PoolingManager.CreatePool(walkingDustPrefab, 3, true);
            if (landingDustPrefab != null) PoolingManager.CreatePool(landingDustPrefab, 3, true);
            if (jumpingDustPrefab != null) PoolingManager.CreatePool(jumpingDustPrefab, 3, true);
            if (dashingDustPrefab != null) PoolingManager.CreatePool(dashingDustPrefab, 5, true);
            if (waterSplashPrefab != null) PoolingManager.CreatePool(waterSplashPrefab, 3, true);
            if (fallingSmokePrefab != null) PoolingManager.CreatePool(fallingSmokePrefab, 3, true);
            if (hitEffectPrefab != null) PoolingManager.CreatePool(hitEffectPrefab, 3, true);
            if (strikeBallPrefab != null) PoolingManager.CreatePool(strikeBallPrefab, 3, true);
        }
        

        public void InstantiateWalkingDustPrefab()
        {
            // Dust appears only when SpriteHeight is 0 or below, so a character raised above the
            // ground, as in a jump, leaves no walking dust.
            if (_realmPlayer.PlayerWorldPosition.SpriteHeight <= 0)
                PoolingManager.GetPooledPrefab(walkingDustPrefab,
                    _realmPlayer.PlayerWorldPosition.CurrentPosition,
                    _realmPlayer.PlayerWorldPosition.ShadowLevel);
        }

        public void InstantiateLandingDustPrefab()
        {
            PoolingManager.GetPooledPrefab(landingDustPrefab,
                _realmPlayer.PlayerWorldPosition.CurrentPosition,
                _realmPlayer.PlayerWorldPosition.ShadowLevel);
        }

        public void InstantiateJumpingDustPrefab()
        {
            PoolingManager.GetPooledPrefab(jumpingDustPrefab,
                _realmPlayer.PlayerWorldPosition.CurrentPosition,
                _realmPlayer.PlayerWorldPosition.ShadowLevel);
        }

        public void InstantiateDashingDustPrefab()
        {
            // Same ground check as the walking dust.
            if (_realmPlayer.PlayerWorldPosition.SpriteHeight <= 0)
                PoolingManager.GetPooledPrefab(dashingDustPrefab,
                    _realmPlayer.PlayerWorldPosition.CurrentPosition,
                    _realmPlayer.PlayerWorldPosition.ShadowLevel);
        }


        public void InstantiateWaterSplashPrefab()
        {
            
            // Placed at the transform position rather than at PlayerWorldPosition.CurrentPosition,
            // unlike the dust effects; falling smoke does the same.
            PoolingManager.GetPooledPrefab(waterSplashPrefab,
                (Vector2)_realmPlayer.transform.position,
                _realmPlayer.PlayerWorldPosition.ShadowLevel);
        }

        public void InstantiateFallingSmokePrefab()
        {
            PoolingManager.GetPooledPrefab(fallingSmokePrefab,
                (Vector2)_realmPlayer.transform.position,
                _realmPlayer.PlayerWorldPosition.ShadowLevel);
        }

        public void InstantiateHitEffectPrefab(Vector2 position)
        {
            // The caller gives the position; only the shadow level comes from the player.
            PoolingManager.GetPooledPrefab(hitEffectPrefab, position, _realmPlayer.PlayerWorldPosition.ShadowLevel);
        }

        public void InstantiateStrikeBallPrefab(Vector2 position)
        {
            PoolingManager.GetPooledPrefab(strikeBallPrefab, position, _realmPlayer.PlayerWorldPosition.ShadowLevel);
        }

        public void ToggleStun(bool status)
        {
            // The stun stars have no pool; one object is shown or hidden.
            stunStars.SetActive(status);
        }
    }
}
