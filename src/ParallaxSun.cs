/*
 * Slides the sun down to a set local height over the arcade bike level's length in seconds,
 * starting the first time the arcade manager reports the Playing state.
 */
using CrossingSouls.Arcade;
using CrossingSouls.Arcade.Bikes;
using DG.Tweening;
using UnityEngine;

public class ParallaxSun : MonoBehaviour
{
	[SerializeField]
	private float endYPosition;
	private ArcadeBikesManager _arcadeManager;
	/// <summary>
	/// Set once and never cleared, so the sun tween starts only once per instance.
	/// </summary>
	private bool _alreadyTweening;

	private void Awake()
	{
		_arcadeManager = (ArcadeBikesManager) Singleton<ArcadeManager>.Instance;
	}

	private void Update()
	{
		if (_arcadeManager.State == ArcadeManager.States.Playing && !_alreadyTweening)
			StartSunSet();
	}

	private void StartSunSet()
	{
		_alreadyTweening = true;
		transform.DOLocalMoveY(endYPosition, _arcadeManager.levelSecondsLength);
	}
}
