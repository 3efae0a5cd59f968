/*
 * Spawns enemy ship pairs on demand. Each public ShipSpawn method starts a wave coroutine that
 * starts a spawn coroutine and waits 7 seconds, repeating while 7 seconds have not passed since
 * the wave began. Wave 1 spawns the right and left prefabs, wave 2 spawns enemyShip at both side
 * points with its shooters turned sideways, and wave 3 spawns the up and down prefabs. Spawns only
 * happen while the arcade is Playing and the game is in its Arcade state.
 */
using System.Collections;
using UnityEngine;

namespace CrossingSouls.Arcade.Planes
{
    public class ShipManagerBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject enemyShipRight;
        [SerializeField] private GameObject enemyShipLeft;
        [SerializeField] private GameObject enemyShip;
        [SerializeField] private GameObject enemyShipUp;
        [SerializeField] private GameObject enemyShipDown;
        [SerializeField] private Transform spawnPointRight;
        [SerializeField] private Transform spawnPointLeft;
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
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void ShipSpawn1()
        {
            StartCoroutine(this.V1());
        }

        public void ShipSpawn2()
        {
            StartCoroutine(this.V2());
        }

        public void ShipSpawn3(float time)
        {
            StartCoroutine(this.V3(time));

        }

        IEnumerator V1()
        {
            var t = Time.time;

            // The first pass always runs. The 7 s wait resumes at or after t + 7, so a second pass
            // happens only on an exact match: with t at 20, ships spawn at 20 and the loop ends on
            // resuming at 27.02.
            while (t + 7 >= Time.time)
            {
                StartCoroutine(this.ShootV1(1));
                yield return new WaitForSeconds(7);
            }
        }

        IEnumerator ShootV1(int ships)
        {
            // The arcade state is checked once when the spawn coroutine starts, and the game state
            // is checked before each pair; with ships at 1, that means one pair.
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (var i = 0; i < ships && GameManager.State == GameManager.States.Arcade; i++)
                {
                    Instantiate(this.enemyShipRight, this.spawnPointRight.position, this.spawnPointRight.rotation);
                    Instantiate(this.enemyShipLeft, this.spawnPointLeft.position, this.spawnPointLeft.rotation);

                    yield return new WaitForSeconds(0.2f);
                }
            }
        }

        IEnumerator V2()
        {
            var t = Time.time;

            while (t + 7 >= Time.time)
            {
                StartCoroutine(this.ShootV2(1));
                yield return new WaitForSeconds(7);
            }
        }
        IEnumerator ShootV2(int ships)
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (var i = 0; i < ships && GameManager.State == GameManager.States.Arcade; i++)
                {
                    var enemyShipRightClone = Instantiate(this.enemyShip, this.spawnPointRight.position, this.spawnPointRight.rotation);
                    // Each clone must hold an EnemyShipBehaviour whose object has a Shooter child.
                    // Turning that child by -90 and 90 degrees about z changes the rotation the
                    // ship's shots are created with.
                    enemyShipRightClone.GetComponentInChildren<EnemyShipBehaviour>().transform.Find("Shooter").Rotate(new Vector3(0, 0, -90));

                    var enemyShipLeftClone = Instantiate(this.enemyShip, this.spawnPointLeft.position, this.spawnPointLeft.rotation);
                    enemyShipLeftClone.GetComponentInChildren<EnemyShipBehaviour>().transform.Find("Shooter").Rotate(new Vector3(0, 0, 90));

                    yield return new WaitForSeconds(0.2f);
                }
            }
        }

        IEnumerator V3(float time)
        {
            var t = Time.time;
            while (t + 7 >= Time.time)
            {
                StartCoroutine(this.ShootV3(1));
                yield return new WaitForSeconds(7);
            }
        }

        IEnumerator ShootV3(int ships)
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (var i = 0; i < ships && GameManager.State == GameManager.States.Arcade; i++)
                {
                    Instantiate(this.enemyShipUp, this.spawnPointUp.position, this.spawnPointUp.rotation);
                    Instantiate(this.enemyShipDown, this.spawnPointDown.position, this.spawnPointDown.rotation);

                    yield return new WaitForSeconds(0f);
                }
            }
        }
    }
}
