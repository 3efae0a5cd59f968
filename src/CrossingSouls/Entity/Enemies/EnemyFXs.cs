/*
 * Pre-warms object pools for an enemy's hit, blocking and death effects, then spawns those effects
 * from the pools at the enemy's position. Each spawn is placed on the ShadowLevel of the
 * ObjectWorldPosition on the same object, so effects land on the enemy's layer.
 */
using UnityEngine;

namespace CrossingSouls.Entity.Enemies 
{
    public class EnemyFXs : EntityFXs
    {
        [Header("Combat")]
        [SerializeField] protected GameObject[] hitEffectPrefabs;
        [SerializeField] protected GameObject blockingParticlesPrefab;

        [Header("Deads")]
        [SerializeField] protected GameObject waterSplashPrefab;
        [SerializeField] protected GameObject fallingSmokePrefab;

        protected override void Awake()
        {
            base.Awake();

            // Each non-null prefab gets a pool of 2. A prefab left empty in the inspector gets no
            // pool, and the matching spawn method still passes it to GetPooledPrefab.
            if (waterSplashPrefab != null)
            {
                PoolingManager.CreatePool(waterSplashPrefab, 2, false);
            }

            if (fallingSmokePrefab != null)
            {
                PoolingManager.CreatePool(fallingSmokePrefab, 2, false);
            }

            for (int i = 0; i < hitEffectPrefabs.Length; i++)
            {
                if (hitEffectPrefabs[i] != null)
                {
                    PoolingManager.CreatePool(hitEffectPrefabs[i], 2, false);
                }
            }
        }

        public void InstantiateWaterSplashPrefab()
        {
            PoolingManager.GetPooledPrefab(waterSplashPrefab, transform.position, GetComponent<ObjectWorldPosition>().ShadowLevel);
        }

        public void InstantiateFallingSmokePrefab()
        {
            PoolingManager.GetPooledPrefab(fallingSmokePrefab, transform.position, GetComponent<ObjectWorldPosition>().ShadowLevel);
        }

        public void InstantiateBlockingParticlesPrefab()
        {
             PoolingManager.GetPooledPrefab(blockingParticlesPrefab, transform.position, GetComponent<ObjectWorldPosition>().ShadowLevel);
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so any index from 0 to Length
        /// - 1 can be picked; with 3 prefabs it returns index 0, 1 or 2. An empty array gives null,
        /// and a null entry in the array is returned as it is.
        /// </summary>
        public GameObject GetRandomHitPrefab()
        {
            if (hitEffectPrefabs.Length > 0)
            {
                return hitEffectPrefabs[Random.Range(0, hitEffectPrefabs.Length)];
            }
            return null;
        }
    }

}//=====================================================================================
