using UnityEngine;
using UnityToolbag;

namespace CrossingSouls.Arcade.Bikes
{
    /// <summary>
    /// An obstacle of the bike chase. Enabling it arms it (Default); the first player or enemy contact
    /// disables it and plays its hit (and its smoke's). Each kind overrides the contact with its own reaction.
    /// </summary>
    public class ArcadeObstacle : CacheBehaviour
    {
        public enum ArcadeObstacleStatus
        {
            Disabled = 0,
            Selected,
            Default
        }

        public Animator smoke;

        public ArcadeObstacleStatus Status { get; set; }

        protected virtual void OnEnable()
        {
            Status = ArcadeObstacleStatus.Default;
        }

        protected virtual void OnTriggerEnter2D(Collider2D col)
        {
            if (col.CompareTag("ArcadePlayer") || col.CompareTag("Enemy"))
            {
                if (Status == ArcadeObstacleStatus.Default)
                {
                    Status = ArcadeObstacleStatus.Disabled;
                    if (smoke)
                    {
                        smoke.SetTrigger("Hit");
                    }
                    if (animator)
                    {
                        animator.SetTrigger("Hit");
                    }
                }
            }
        }
    }
}
