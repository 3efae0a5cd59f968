/*
 * Shows the arcade speedMultiplier on a slider. The slider's object is activated while the state
 * is the enum's zero value. During Playing the slider shows the multiplier plus up to 0.05 of
 * random jitter each frame. On GameOver a one-second tween of _actualValue toward zero is started
 * once, and the slider shows that value.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Speedometer : MonoBehaviour
{
    private Slider _progressBar;
    private CrossingSouls.Arcade.ArcadeManager _arcadeManager;
    private float _actualValue;
    private Tween _gameOverTween;

    private void Awake()
    {
        _arcadeManager = CrossingSouls.Arcade.ArcadeManager.Instance;
        _progressBar = GetComponent<Slider>();

    }

    void Update()
    {
        if (_arcadeManager.State == 0)
        {
            _progressBar.gameObject.SetActive(true);
        }

        if (_arcadeManager.State == CrossingSouls.Arcade.ArcadeManager.States.Playing)
        {
            _gameOverTween?.Kill();
            _gameOverTween = null;
            this._actualValue = _arcadeManager.speedMultiplier;
            this._progressBar.value = this._actualValue + Random.Range(0f, 0.05f);
        }

        if (_arcadeManager.State == CrossingSouls.Arcade.ArcadeManager.States.GameOver)
        {
            if (_gameOverTween == null)
            {
                _gameOverTween = DOTween.To(() => _actualValue, x => _actualValue = x, 0, 1f);
            }
            this._progressBar.value = this._actualValue;
        }
    }
}
