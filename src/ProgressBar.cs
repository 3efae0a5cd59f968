/*
 * Fills a slider by one whole unit per second of play. The start time is taken on the first
 * Playing frame. Each frame where progressTime seconds have passed since then bumps progressTime
 * by one and writes it to the slider, so the slider's maximum sets how long the bar takes to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    private float timer;
    private bool flag;

    private int progressTime;

    private Slider _progressBar;
    private CrossingSouls.Arcade.ArcadeManager _arcadeManager;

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

    private void Awake()
    {
        _arcadeManager = CrossingSouls.Arcade.ArcadeManager.Instance;
        _progressBar = GetComponent<Slider>();
    }

    void Update()
    {
        if (_arcadeManager.State == CrossingSouls.Arcade.ArcadeManager.States.Playing)
        {
            this.timer = this.TimeSetter();

            if (this.progressTime + this.timer <= Time.time)
            {
                this.progressTime++;
                this._progressBar.value = progressTime;
            }
        }
    }
}
