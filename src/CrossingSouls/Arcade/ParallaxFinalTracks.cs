/*
 * Each frame, unless pause is set, copies the vertical speed of the ParallaxLoopRaces found in the
 * scene into this component's public speed.
 */
namespace CrossingSouls.Arcade
{
    using UnityEngine;

    public class ParallaxFinalTracks : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField]
        public Vector2 speed;
        [SerializeField]
        public bool pause;
        [SerializeField]
        private Vector2 createdAtPosition;
        [SerializeField]
        private Vector2 deletedAtPosition;

        private ParallaxLoopRaces _parallax;

        private void Awake()
        {
            // The lookup happens once in Awake, and Update reads from it without a null check, so
            // a ParallaxLoopRaces must exist in the scene.
            _parallax = (ParallaxLoopRaces)FindObjectOfType(typeof(ParallaxLoopRaces)) as ParallaxLoopRaces;
        }

        private void Update()
        {
            if(!pause)
            {
                speed.y = _parallax.speed.y;
            }
        }
    }
}
