/*
 * Spawns the up and down enemy prefabs at their spawn points every 10 seconds, starting when Start
 * runs and never stopping while the component is active. A tick that finds the arcade outside
 * Playing is skipped without shifting the timing, so spawns stay on the 10-second grid from Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CrossingSouls.Arcade.Planes
{
    public class ShipSpawnUpDown : MonoBehaviour
    {
        [SerializeField] private GameObject enemyShipUp;
        [SerializeField] private GameObject enemyShipDown;
        [SerializeField] private Transform spawnPointUp;
        [SerializeField] private Transform spawnPointDown;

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
                    Instantiate(this.enemyShipUp, this.spawnPointUp.position, this.spawnPointUp.rotation);
                    Instantiate(this.enemyShipDown, this.spawnPointDown.position, this.spawnPointDown.rotation);
                    // With ships at 1, this zero-second wait only ends the coroutine a frame
                    // later; it does not space out spawns.
                    yield return new WaitForSeconds(0f);
                }
            }
        }
    }
}
