/*
 * Sets the attached body's velocity to the serialized speed scaled by the arcade manager's
 * speedMultiplier, once in Start and again every frame, so any change to the multiplier takes
 * effect on the next frame.
 */
namespace CrossingSouls.Arcade
{
    using UnityEngine;
    using UnityToolbag;

    public class MoverArcadeRaces : CacheBehaviour
    {
        [SerializeField]
        private Vector2 speed;

        private ArcadeManager _arcadeManager;

        private void Awake()
        {
            _arcadeManager = Singleton<ArcadeManager>.Instance;   
        }

        private void Start() 
        {
            rigidbody2D.velocity = speed * _arcadeManager.speedMultiplier;
        }

        private void Update()
        {
            rigidbody2D.velocity = speed * _arcadeManager.speedMultiplier;
        }
    }
}
