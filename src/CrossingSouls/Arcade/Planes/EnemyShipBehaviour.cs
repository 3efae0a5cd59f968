/*
 * Drives one enemy ship. It flies straight down at 4 units per second and destroys itself 5
 * seconds after it is created. After a 0.25 s delay it fires a shot from its shooter point every
 * timeBetweenShots seconds. Shots spawn only while the arcade is Playing and the game is in its
 * Arcade state.
 */
using System.Collections;
using UnityEngine;

namespace CrossingSouls.Arcade.Planes
{
    public class EnemyShipBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject shotPrefab;
        [SerializeField] private Transform shooter;
        [SerializeField] private float timeBetweenShots;

        private ArcadeManager _arcadeManager;
        private Rigidbody2D _rigidbody;

        private void Awake()
        {
            // The 5 s lifetime is scheduled at creation and does not depend on any game state.
            Destroy(this.gameObject, 5f);
            _arcadeManager = ArcadeManager.Instance;
            _rigidbody = GetComponent<Rigidbody2D>();
        }

        // Use this for initialization
        void Start()
        {
            StartCoroutine(this.ShootBurstV1());
            _rigidbody.velocity = new Vector2(0f, -4f);
        }

        // Update is called once per frame
        void Update()
        {
        }

        IEnumerator ShootBurstV1()
        {
            yield return new WaitForSeconds(0.25f);

            while (true)
            {
                StartCoroutine(this.ShootV1(1));
                yield return new WaitForSeconds(this.timeBetweenShots);
            }
        }

        /// <summary>
        /// Each burst spawns up to shoots shots 0.5 s apart, using the shooter's position and
        /// rotation. The arcade state is checked once per burst, and the game state is checked
        /// before every shot.
        /// </summary>
        IEnumerator ShootV1(int shoots)
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (var i = 0; i < shoots && GameManager.State == GameManager.States.Arcade; i++)
                {
                    Instantiate(this.shotPrefab, this.shooter.position, this.shooter.rotation);
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }
    }
}
