/*
 * Runs a timed list of enemy events. Once the arcade state is Playing, each shotInfo entry invokes
 * its UnityEvent in array order, when its time in seconds has passed since the first Playing
 * frame. After the last entry fires, the arcade state becomes FinalStretch, which ends the checks
 * here.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CrossingSouls.Arcade.Planes
{
    public class EnemiesManager : MonoBehaviour
    {
        [Serializable]
        public struct ShotInfo
        {
            public float time;
            public UnityEvent enemyEvent;
        }

        public ShotInfo[] shotInfo;

        private ArcadeManager _arcadeManager;

        private float timer;
        private int index;
        private bool flag;

        private void Awake()
        {
            _arcadeManager = ArcadeManager.Instance;
        }

        private void Update()
        {
            if (_arcadeManager.State == ArcadeManager.States.Playing)
            {
                // The start time is taken once, on the first Playing frame, and kept for the rest
                // of the run.
                this.timer = this.TimeSetter();

                this.index = Mathf.Clamp(this.index, 0, this.shotInfo.Length - 1);
                var actualShotInfo = this.shotInfo[this.index];

                // At most one entry fires per frame. With a start of 10 and a time of 3, the entry
                // fires on the first frame at or after 13.
                if (actualShotInfo.time + this.timer <= Time.time && this.index < this.shotInfo.Length)
                {
                    this.index++;
                    actualShotInfo.enemyEvent.Invoke();
                }

                if (this.index >= this.shotInfo.Length)
                {
                    _arcadeManager.State = ArcadeManager.States.FinalStretch;
                }
            }
        }

        private float TimeSetter()
        {
            var output = this.timer;

            if (!this.flag)
            {
                this.flag = true;
                output = Time.time;
            }

            return output;
        }
    }
}
