/*
 * Drives an enemy ship that launches rocketPrefab from its shooter point every timeBetweenShots
 * seconds, starting at once. It destroys itself 8 seconds after creation. Launches only happen
 * while the arcade is Playing and the game is in its Arcade state, checked per burst.
 */
using UnityEngine;
using System.Collections;

namespace CrossingSouls.Arcade.Planes
{
    public class EnemyShipUpDown : MonoBehaviour
    {
        [SerializeField] private GameObject rocketPrefab;
        [SerializeField] private Transform shooter;
        [SerializeField] private float timeBetweenShots;

        private ArcadeManager _arcadeManager;
        private Transform _playerTransform;

        private void Awake()
        {
            Destroy(this.gameObject, 8f);
            // An object tagged ArcadePlayer must exist when the ship is created. Each rocket is
            // given that player's rotation, not its direction from the ship.
            _playerTransform = GameObject.FindWithTag("ArcadePlayer").transform;
            _arcadeManager = ArcadeManager.Instance;
        }

        // Use this for initialization
        void Start()
        {
            StartCoroutine(this.ShootBurstV1());
        }

        // Update is called once per frame
        void Update()
        {
        }

        IEnumerator ShootBurstV1()
        {
            while (true)
            {
                StartCoroutine(this.ShootV1(1));
                yield return new WaitForSeconds(this.timeBetweenShots);
            }
        }

        IEnumerator ShootV1(int shoots)
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (var i = 0; i < shoots && GameManager.State == GameManager.States.Arcade; i++)
                {
                    Instantiate(this.rocketPrefab, this.shooter.position, this._playerTransform.rotation);
                    yield return new WaitForSeconds(0f);

                }
            }
        }
    }
}
