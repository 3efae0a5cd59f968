/*
 * Scrolls a background piece every frame at its speed, scaled by frame time and the
 * ArcadeManager's speedMultiplier. Each axis snaps back to its start coordinate once it passes a
 * limit, so the piece loops without end. Awake must find the ArcadeManager before Update reads its
 * multiplier. Staph nudges a downward vertical speed toward zero.
 */
using UnityEngine;
namespace CrossingSouls.Arcade
{
    public class ParallaxLoopRaces : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField]
        public Vector2 speed;
        [SerializeField]
        public bool pause;
        [SerializeField]
        Vector2 createdAtPosition;
        [SerializeField]
        Vector2 deletedAtPosition;

        private ArcadeManager _arcadeManager;

        private void Awake()
        {
            _arcadeManager = FindObjectOfType(typeof(ArcadeManager)) as ArcadeManager;
        }

        private void Start()
        {
        }

        void Update()
        {
            if (!pause)
            {
                // The sign of the speed on an axis decides which side of the limit counts as
                // passed, and a zero speed never wraps. Example: with speed.x -2,
                // deletedAtPosition.x -20 and createdAtPosition.x 20, once x reaches -20 it jumps
                // back to 20.
                if (speed.x < 0.0f)
                {
                    if ((transform.position.x <= deletedAtPosition.x))
                    {
                        transform.position = new Vector3(createdAtPosition.x, transform.position.y, transform.position.z);
                    }
                }
                else if (speed.x > 0.0f)
                {
                    if (transform.position.x >= deletedAtPosition.x)
                    {
                        transform.position = new Vector3(createdAtPosition.x, transform.position.y, transform.position.z);
                    }
                }

                if (speed.y < 0.0f)
                {
                    if ((transform.position.y <= deletedAtPosition.y))
                    {
                        transform.position = new Vector3(transform.position.x, createdAtPosition.y, transform.position.z);
                    }
                }
                else if (speed.y > 0.0f)
                {
                    if (transform.position.y >= deletedAtPosition.y)
                    {
                        transform.position = new Vector3(transform.position.x, createdAtPosition.y, transform.position.z);
                    }
                }
                transform.Translate(speed * Time.deltaTime * _arcadeManager.speedMultiplier);
            }
        }

        public void Staph()
        {
            // Each call adds 0.2 only while speed.y is zero or below, so -1 becomes -0.8. It also
            // cancels any pending Invoke of this method.
            if (speed.y <= 0.0f)
            {
                speed.y = speed.y + 0.2f;
                CancelInvoke("Staph");
            }
        }
    }
}
