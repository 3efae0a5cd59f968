/*
 * Holds timed obstacle events set in the Inspector, each pairing a time with a UnityEvent to
 * raise.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace CrossingSouls.Arcade.Races
{
    public class RacesObstaclesManager : MonoBehaviour
    {
        public ShotInfo[] shotInfo;

        private ArcadeManager _arcadeManager;
        private bool flag = false;

        /// <summary>
        /// Returns Time.time on the first call only; flag is never cleared, so every later call
        /// returns 0.
        /// </summary>
        private float TimeSetter()
        {
            float t = 0f;
            if (!flag)
            {
                flag = true;
                t = Time.time;
            }

            return t;
        }

        [Serializable]
        public struct ShotInfo
        {
            public float time;
            public UnityEvent enemyEvent;
        }
    }
}
