/*
 * Spawns a pair of enemyShip clones at the right and left points every 10 seconds from Start,
 * without end. Each clone's Shooter child is turned sideways: -90 degrees about z on the right, 90
 * on the left. A tick that falls while the arcade is not Playing spawns nothing, but the loop
 * keeps running and tries again 10 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CrossingSouls.Arcade.Planes
{
    public class ShipSpawn2 : MonoBehaviour
    {
        [SerializeField] private GameObject enemyShip;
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
            StartCoroutine(InstantiateShips());
        }

        // Update is called once per frame
        void Update()
        {
        }

        IEnumerator InstantiateShips()
        {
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
                    var enemyShipRightClone = Instantiate(this.enemyShip, this.spawnPointRight.position, this.spawnPointRight.rotation);
                    // The clone needs an EnemyShipBehaviour whose object has a child named
                    // Shooter. The rotation is applied right after creation, before that ship's
                    // Start begins its shooting.
                    enemyShipRightClone.GetComponentInChildren<EnemyShipBehaviour>().transform.Find("Shooter").Rotate(new Vector3(0, 0, -90));

                    var enemyShipLeftClone = Instantiate(this.enemyShip, this.spawnPointLeft.position, this.spawnPointLeft.rotation);
                    enemyShipLeftClone.GetComponentInChildren<EnemyShipBehaviour>().transform.Find("Shooter").Rotate(new Vector3(0, 0, 90));

                    yield return new WaitForSeconds(0f);
                }
            }
        }
    }
}
