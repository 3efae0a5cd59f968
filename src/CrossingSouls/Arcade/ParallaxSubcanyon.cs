/*
 * Moves a piece each frame at its speed, scaled by frame time and the ArcadeManager's
 * speedMultiplier. Once the piece has fallen to the vertical limit it is destroyed rather than
 * looped.
 */
using UnityEngine;
namespace CrossingSouls.Arcade
{
    public class ParallaxSubcanyon : MonoBehaviour
    {
        [SerializeField]
        [Header("Configuration")]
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

        // Update is called once per frame
        void Update()
        {
            if (!pause)
            {
                // Only y is tested. Destroy takes effect after this frame, so the move below still
                // runs one last time.
                if (transform.position.y <= deletedAtPosition.y)
                {
                    Destroy(this.gameObject);
                }

                transform.Translate(speed * Time.deltaTime * _arcadeManager.speedMultiplier);
            }
        }
    }
}
