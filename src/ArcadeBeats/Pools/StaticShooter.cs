using UnityEngine;

namespace ArcadeBeats.Pools
{
    /// <summary>
    /// A shooter that does not move: each Shoot() takes a projectile from the pool (made on first use) at this object's
    /// position and sends it along the set direction (ChrisTutorial's pitching, on an animation event).
    /// </summary>
    public class StaticShooter : MonoBehaviour
    {
        public GameObject projectilePrefab;
        public Vector2 direction = Vector2.down;
        public float speed = 5f;
        public float shadowOffset;
        public int level;

        public void Shoot()
        {
            if (projectilePrefab != null)
            {
                Projectile.Instantiate(projectilePrefab, transform.position, direction.normalized * speed, shadowOffset, level);
            }
        }
    }
}
