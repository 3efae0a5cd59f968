/*
 * Runs a boss's bullet patterns in the arcade plane game, each started through one of the public
 * ShootBurstV2 to V7 methods with a duration in seconds. Each pattern coroutine loops until that
 * duration passes, may turn spawn transforms, starts a one-volley Shoot coroutine on each pass and
 * plays a sound. Those coroutines take bullets from the prefab pool at the spawn transforms.
 * Rotations cached in Awake are written back when a pattern ends, so later patterns start from the
 * same aim. While enabled, the object listens for arcade state changes and slides up when the
 * state becomes Won.
 */
using System;
using UnityEngine;
using DG.Tweening;

namespace CrossingSouls.Arcade.Planes
{
    public class OhRusBehaviour : MonoBehaviour
    {
        #region Inspector

        [SerializeField]
        GameObject shotPrefab;

        [SerializeField]
        GameObject rocketPrefab;

        [SerializeField]
        Transform christarget;

        [SerializeField]
        Transform shotspawnthree;

        [SerializeField]
        Transform leftShotSpawn;

        [SerializeField]
        Transform centreShotSpawn;

        [SerializeField]
        Transform rightShotSpawn;

        [SerializeField]
        Transform zeroShotSpawn;

        [SerializeField]
        Transform twentytwoShotSpawn;

        [SerializeField]
        Transform fourtyfiveShotSpawn;

        [SerializeField]
        Transform sixtysevenShotSpawn;

        [SerializeField]
        Transform ninetyShotSpawn;

        [SerializeField]
        Transform hundredtwelveShotSpawn;

        [SerializeField]
        Transform hundredthirtyfiveShotSpawn;

        [SerializeField]
        Transform hundredfiftysevenShotSpawn;

        [SerializeField]
        Transform minushundredeightyShotSpawn;

        [SerializeField]
        Transform minushundredfiftysevenShotSpawn;

        [SerializeField]
        Transform minushundredthirtyfiveShotSpawn;

        [SerializeField]
        Transform minushundredtwelveShotSpawn;

        [SerializeField]
        Transform minusninetyShotSpawn;

        [SerializeField]
        Transform minussixtysevenShotSpawn;

        [SerializeField]
        Transform minusfourtyfiveShotSpawn;

        [SerializeField]
        Transform minustwentytwoShotSpawn;

        [SerializeField]
        Transform ShotCircle;

        [SerializeField]
        Transform ShotCircle2;

        [SerializeField]
        Transform zeroShotSpawn2;

        [SerializeField]
        Transform twentytwoShotSpawn2;

        [SerializeField]
        Transform fourtyfiveShotSpawn2;

        [SerializeField]
        Transform sixtysevenShotSpawn2;

        [SerializeField]
        Transform ninetyShotSpawn2;

        [SerializeField]
        Transform hundredtwelveShotSpawn2;

        [SerializeField]
        Transform hundredthirtyfiveShotSpawn2;

        [SerializeField]
        Transform hundredfiftysevenShotSpawn2;

        [SerializeField]
        Transform minushundredeightyShotSpawn2;

        [SerializeField]
        Transform minushundredfiftysevenShotSpawn2;

        [SerializeField]
        Transform minushundredthirtyfiveShotSpawn2;

        [SerializeField]
        Transform minushundredtwelveShotSpawn2;

        [SerializeField]
        Transform minusninetyShotSpawn2;

        [SerializeField]
        Transform minussixtysevenShotSpawn2;

        [SerializeField]
        Transform minusfourtyfiveShotSpawn2;

        [SerializeField]
        Transform minustwentytwoShotSpawn2;

        [SerializeField]
        Transform rocketlauncherright;

        [SerializeField]
        Transform rocketlauncherleft;

        [SerializeField]
        AudioClip shotAudioClip;

        [SerializeField]
        AudioClip rocketLaunchAudioClip;

        #endregion

        #region Private vars

        ArcadeManager _arcadeManager;
        Transform _playerTransform;
        Animator _OhRusAnim;
        AudioSource _audioSource;

        /// <summary>
        /// Spawn rotations captured in Awake, before any pattern turns the transforms; V2 writes
        /// these back to the left and right spawns when it ends.
        /// </summary>
        Quaternion _leftShotSpawn;
        Quaternion _rightShotSpawn;

        /// <summary>
        /// The same for the two shot circles, which V3 to V6 restore when they end.
        /// </summary>
        Quaternion _shotCircle;
        Quaternion _shotCircle2;

        GameObject bullet;

        /// <summary>
        /// Pairs of (volleys, seconds to wait before the next pair) consumed by ShootBurst. One
        /// pass fires 3+2+7+3 = 15 triple volleys over 1+3+3+2 = 9 seconds.
        /// </summary>
        Tuple<int, int>[] _burstConfiguration = new Tuple<int, int>[] {
            new Tuple<int, int> (3, 1),
            new Tuple<int, int> (2, 3),
            new Tuple<int, int> (7, 3),
            new Tuple<int, int> (3, 2)
        };
        #endregion

        void OnEnable()
        {
            // Removing the handler first means enabling again never leaves it registered twice.
            ArcadeManager.statedChanged -= Statechanged;
            ArcadeManager.statedChanged += Statechanged;
        }

        void OnDisable()
        {
            // Unsubscribing here stops the static event from reaching a disabled boss.
            ArcadeManager.statedChanged -= Statechanged;
        }

        void Awake()
        {
            // Throws if no object tagged ArcadePlayer exists when this awakes; V6 reads this
            // transform on every pass.
            _playerTransform = GameObject.FindWithTag("ArcadePlayer").transform;
            _OhRusAnim = GetComponent<Animator>();
            _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
            _leftShotSpawn = leftShotSpawn.rotation;
            _rightShotSpawn = rightShotSpawn.rotation;
            _shotCircle = ShotCircle.rotation;
            _shotCircle2 = ShotCircle2.rotation;
        }

        void Start()
        {
            // Every Shoot coroutine reads _arcadeManager, so the public ShootBurst methods must
            // not be called before Start has run.
            _arcadeManager = Singleton<ArcadeManager>.Instance;
        }

        /// <summary>
        /// Triple shot from the left, centre and right spawns, used by ShootBurst.
        /// </summary>
        private System.Collections.IEnumerator Shoot(int shoots)
        {
            // The Playing check runs once, when the coroutine starts; a state change mid-loop does
            // not stop the remaining volleys.
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (int i = 0; i < shoots; ++i)
                {
                    InstanciateBullet(shotPrefab, leftShotSpawn);
                    InstanciateBullet(shotPrefab, centreShotSpawn);
                    InstanciateBullet(shotPrefab, rightShotSpawn);

                    // Shoot(3) fires triple volleys at 0, 0.4 and 0.8 seconds; the last wait only
                    // delays the coroutine's end.
                    yield return new WaitForSeconds(0.4f);
                }
            }
        }

        private System.Collections.IEnumerator ShootV2(int shoots)
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (int i = 0; i < shoots; ++i)
                {
                    // Two bullets per volley. V2 always passes 1, so the 0.1 second wait only
                    // keeps the coroutine alive after spawning.
                    InstanciateBullet(shotPrefab, leftShotSpawn);
                    InstanciateBullet(shotPrefab, rightShotSpawn);

                    yield return new WaitForSeconds(0.1f);
                }
            }
        }

        private System.Collections.IEnumerator ShootV3(int shoots)
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (int i = 0; i < shoots; ++i)
                {
                    // Eight bullets per volley, from the first spawn set only.
                    InstanciateBullet(shotPrefab, twentytwoShotSpawn);
                    InstanciateBullet(shotPrefab, sixtysevenShotSpawn);
                    InstanciateBullet(shotPrefab, hundredtwelveShotSpawn);
                    InstanciateBullet(shotPrefab, hundredfiftysevenShotSpawn);
                    InstanciateBullet(shotPrefab, minushundredfiftysevenShotSpawn);
                    InstanciateBullet(shotPrefab, minushundredtwelveShotSpawn);
                    InstanciateBullet(shotPrefab, minussixtysevenShotSpawn);
                    InstanciateBullet(shotPrefab, minustwentytwoShotSpawn);

                    yield return new WaitForSeconds(0.5f);
                }
            }
        }

        private System.Collections.IEnumerator ShootV4(int shoots)
        {

            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (int i = 0; i < shoots; ++i)
                {
                    // Twelve bullets from each of the two spawn sets, 24 per volley.
                    InstanciateBullet(shotPrefab, twentytwoShotSpawn);
                    InstanciateBullet(shotPrefab, fourtyfiveShotSpawn);
                    InstanciateBullet(shotPrefab, sixtysevenShotSpawn);
                    InstanciateBullet(shotPrefab, hundredtwelveShotSpawn);
                    InstanciateBullet(shotPrefab, hundredthirtyfiveShotSpawn);
                    InstanciateBullet(shotPrefab, hundredfiftysevenShotSpawn);
                    InstanciateBullet(shotPrefab, minushundredfiftysevenShotSpawn);
                    InstanciateBullet(shotPrefab, minushundredthirtyfiveShotSpawn);
                    InstanciateBullet(shotPrefab, minushundredtwelveShotSpawn);
                    InstanciateBullet(shotPrefab, minussixtysevenShotSpawn);
                    InstanciateBullet(shotPrefab, minusfourtyfiveShotSpawn);
                    InstanciateBullet(shotPrefab, minustwentytwoShotSpawn);

                    InstanciateBullet(shotPrefab, twentytwoShotSpawn2);
                    InstanciateBullet(shotPrefab, fourtyfiveShotSpawn2);
                    InstanciateBullet(shotPrefab, sixtysevenShotSpawn2);
                    InstanciateBullet(shotPrefab, hundredtwelveShotSpawn2);
                    InstanciateBullet(shotPrefab, hundredthirtyfiveShotSpawn2);
                    InstanciateBullet(shotPrefab, hundredfiftysevenShotSpawn2);
                    InstanciateBullet(shotPrefab, minushundredfiftysevenShotSpawn2);
                    InstanciateBullet(shotPrefab, minushundredthirtyfiveShotSpawn2);
                    InstanciateBullet(shotPrefab, minushundredtwelveShotSpawn2);
                    InstanciateBullet(shotPrefab, minussixtysevenShotSpawn2);
                    InstanciateBullet(shotPrefab, minusfourtyfiveShotSpawn2);
                    InstanciateBullet(shotPrefab, minustwentytwoShotSpawn2);
                    yield return new WaitForSeconds(0.4f);
                }
            }
        }

        private System.Collections.IEnumerator ShootV5(int shoots)
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (int i = 0; i < shoots; ++i)
                {
                    // Four bullets from each spawn set, eight per volley.
                    InstanciateBullet(shotPrefab, zeroShotSpawn);
                    InstanciateBullet(shotPrefab, ninetyShotSpawn);
                    InstanciateBullet(shotPrefab, minushundredeightyShotSpawn);
                    InstanciateBullet(shotPrefab, minusninetyShotSpawn);

                    InstanciateBullet(shotPrefab, zeroShotSpawn2);
                    InstanciateBullet(shotPrefab, ninetyShotSpawn2);
                    InstanciateBullet(shotPrefab, minushundredeightyShotSpawn2);
                    InstanciateBullet(shotPrefab, minusninetyShotSpawn2);

                    yield return new WaitForSeconds(1);

                }
            }
        }

        private System.Collections.IEnumerator ShootV6(int shoots)
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (int i = 0; i < shoots; ++i)
                {
                    InstanciateBullet(shotPrefab, minushundredtwelveShotSpawn);
                    InstanciateBullet(shotPrefab, minusninetyShotSpawn);
                    InstanciateBullet(shotPrefab, minussixtysevenShotSpawn);

                    yield return new WaitForSeconds(0.35f);
                }
            }
        }

        private System.Collections.IEnumerator ShootV7(int shoots)
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                for (int i = 0; i < shoots; ++i)
                {
                    // Two rockets per volley. With shoots above 1, each pair follows the previous
                    // one after 6 seconds.
                    InstanciateBullet(rocketPrefab, rocketlauncherleft);
                    InstanciateBullet(rocketPrefab, rocketlauncherright);

                    yield return new WaitForSeconds(6f);
                }
            }
        }

        private System.Collections.IEnumerator ShootBurst(params Tuple<int, int>[] waitBetweenBursts)
        {
            // Each pair starts Shoot with Item1 volleys and, without waiting for them to finish,
            // waits Item2 whole seconds before the next pair.
            foreach (Tuple<int, int> tupla in waitBetweenBursts)
            {
                StartCoroutine(Shoot(tupla.Item1));
                yield return new WaitForSeconds(tupla.Item2);
            }
            // Restarting itself with _burstConfiguration, whatever pairs it was first given, keeps
            // the burst cycle going until this object's coroutines are stopped.
            StartCoroutine(ShootBurst(_burstConfiguration));
        }

        /// <summary>
        /// Each entry point starts its pattern for the given number of seconds and returns at once,
        /// so calling two together runs both patterns at the same time.
        /// </summary>
        public void ShootBurstV2(float time)
        {
            StartCoroutine(V2(time));
        }

        public void ShootBurstV3(float time)
        {
            StartCoroutine(V3(time));
        }

        public void ShootBurstV4(float time)
        {
            StartCoroutine(V4(time));
        }

        public void ShootBurstV5(float time)
        {
            StartCoroutine(V5(time));
        }

        public void ShootBurstV6(float time)
        {
            StartCoroutine(V6(time));
        }

        public void ShootBurstV7(float time)
        {
            StartCoroutine(RocketLaunch(time));
        }

        private System.Collections.IEnumerator V2(float time)
        {
            // Swings the left spawn to z 180 and the right to z 0 over 1.5 seconds, back and forth
            // endlessly with in-out easing, while the loop below fires.
            DG.Tweening.Tweener left = leftShotSpawn.transform.DORotate(new Vector3(0, 0, 180), 1.5f, RotateMode.Fast)
                .SetEase(DG.Tweening.Ease.InOutQuad)
                .SetLoops(-1, DG.Tweening.LoopType.Yoyo);
            DG.Tweening.Tweener right = rightShotSpawn.transform.DORotate(new Vector3(0, 0, 0), 1.5f, RotateMode.Fast)
                .SetEase(DG.Tweening.Ease.InOutQuad)
                .SetLoops(-1, DG.Tweening.LoopType.Yoyo);
            float t = Time.time;
            // Runs while no more than time seconds have passed, and at least once for any
            // non-negative time. With time 3 and the 0.15 second wait, there are roughly 20
            // volleys.
            while (t + time >= Time.time)
            {
                StartCoroutine(ShootV2(1));
                PlayAudioClip(shotAudioClip);
                yield return new WaitForSeconds(0.15f);
            }
            // Kill(false) stops the endless yoyo tweens where they are without jumping to their
            // end; the cached rotations then put both spawns back.
            left.Kill(false);
            right.Kill(false);
            leftShotSpawn.rotation = _leftShotSpawn;
            rightShotSpawn.rotation = _rightShotSpawn;
        }

        private System.Collections.IEnumerator V3(float time)
        {
            float t = Time.time;
            while (t + time >= Time.time)
            {
                // Turns ShotCircle 5 degrees per pass, about 25 degrees per second with the 0.2
                // second wait.
                ShotCircle.transform.Rotate(new Vector3(0, 0, 5));

                StartCoroutine(ShootV3(1));
                PlayAudioClip(shotAudioClip);
                yield return new WaitForSeconds(0.2f);
            }
            // Restoring matters because later patterns also use ShotCircle and would otherwise
            // inherit its last angle.
            ShotCircle.rotation = _shotCircle;
        }

        private System.Collections.IEnumerator V4(float time)
        {
            float t = Time.time;
            while (t + time >= Time.time)
            {
                // Both circles turn the same way, 10 degrees per 0.45 second pass.
                ShotCircle.transform.Rotate(new Vector3(0, 0, 10));
                ShotCircle2.transform.Rotate(new Vector3(0, 0, 10));

                StartCoroutine(ShootV4(1));
                PlayAudioClip(shotAudioClip);
                yield return new WaitForSeconds(0.45f);
            }
            ShotCircle.rotation = _shotCircle;
            ShotCircle2.rotation = _shotCircle2;
        }

        private System.Collections.IEnumerator V5(float time)
        {
            float t = Time.time;
            while (t + time >= Time.time)
            {
                // The circles turn in opposite directions, 7 degrees each per 0.2 second pass.
                ShotCircle.transform.Rotate(new Vector3(0, 0, 7));
                ShotCircle2.transform.Rotate(new Vector3(0, 0, -7));

                StartCoroutine(ShootV5(1));
                PlayAudioClip(shotAudioClip);
                yield return new WaitForSeconds(0.2f);
            }
            ShotCircle.rotation = _shotCircle;
            ShotCircle2.rotation = _shotCircle2;
        }

        private System.Collections.IEnumerator V6(float time)
        {
            float t = Time.time;
            while (t + time >= Time.time)
            {
                Vector3 playerPos = _playerTransform.position;
                // Angle from ShotCircle to the player in degrees; a player straight above gives
                // 90, which becomes a rotation about the z axis.
                Vector3 vectorToTarget = _playerTransform.position - ShotCircle.position;
                float angle = Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg;
                Quaternion q = Quaternion.AngleAxis(angle, Vector3.forward);
                // Unity clamps the Slerp factor to 1, so with frames longer than 0.002 seconds the
                // circle snaps straight to the player's direction each pass (at 60 fps the factor
                // is about 8.3).
                ShotCircle.rotation = Quaternion.Slerp(ShotCircle.rotation, q, Time.deltaTime * 500);
                
                StartCoroutine(ShootV6(1));
                PlayAudioClip(shotAudioClip);
                yield return new WaitForSeconds(0.25f);
            }
            ShotCircle.rotation = _shotCircle;
        }

        /// <summary>
        /// Spawns nothing itself: every 5 seconds it sets the RocketLaunch animator trigger and
        /// plays the launch clip.
        /// </summary>
        private System.Collections.IEnumerator RocketLaunch(float time)
        {
            float t = Time.time;
            while (t + time >= Time.time)
            {
                _OhRusAnim.SetTrigger("RocketLaunch");
                PlayAudioClip(rocketLaunchAudioClip);
                yield return new WaitForSeconds(5);
            }
        }

        private void Statechanged(ArcadeManager.States state)
        {
            if (state == ArcadeManager.States.Won)
            {
                // On Won the boss eases its local Y to 30 over 4 seconds; other states are
                // ignored.
                transform.DOLocalMoveY(30f, 4f).SetEase(DG.Tweening.Ease.InOutQuad);
            }
        }


        void InstanciateBullet(GameObject prefab, Transform firepoint)
        {
            // Only the x and y of the firepoint are passed to the pool.
            GameObject bullet = Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(prefab, (Vector2)firepoint.position, 0);
            // Setting the rotation between deactivating and reactivating means the bullet's enable
            // callbacks run with the firepoint's rotation already in place, whether or not the
            // pool handed it out active.
            bullet.SetActive(false);
            bullet.transform.rotation = firepoint.rotation;
            bullet.SetActive(true);
        }

        void PlayAudioClip(AudioClip audioClip)
        {
            // Reassigning the clip and calling Play on the one source restarts it, so each shot
            // sound cuts off the previous one.
            _audioSource.clip = audioClip;
            _audioSource.Play();
        }


    }
}
