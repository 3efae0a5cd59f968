/*
 * Spawns the right and left enemy prefabs at their spawn points every 10 seconds from Start, for
 * as long as this component runs. Each tick checks the arcade state once and spawns nothing unless
 * it is Playing. The game state is not checked here, unlike in ShipManagerBehaviour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CrossingSouls.Arcade.Planes
{
    public class ShipSpawnBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject enemyShipRight;
        [SerializeField] private GameObject enemyShipLeft;
        [SerializeField] private Transform spawnPointRight;
        [SerializeField] private Transform spawnPointLeft;

        private ArcadeManager _arcadeManager;

        private void Awake()
        {
            _arcadeManager = ArcadeManager.Instance;
        }

        // Use this for initialization
        void Start()
        {
            StartCoroutine(this.InstantiateShips());
        }

        // Update is called once per frame
        void Update()
        {
        }

        IEnumerator InstantiateShips()
        {
            // The first pair is attempted while Start runs, so spawning begins at once if play is
            // already under way.
            while (true)
            {
                StartCoroutine(this.ShootV1(1));
                yield return new WaitForSeconds(10);
            }
        }

        IEnumerator ShootV1(int ships)
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (var i = 0; i < ships; i++)
                {
                    Instantiate(this.enemyShipRight, this.spawnPointRight.position, this.spawnPointRight.rotation);
                    Instantiate(this.enemyShipLeft, this.spawnPointLeft.position, this.spawnPointLeft.rotation);
                    yield return new WaitForSeconds(0f);
                }
            }
        }
    }
}
