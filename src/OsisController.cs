/*
 * Drives the boss chase run. The controller moves right each frame while the game is playing, and
 * it speeds up while the player is at least 23 units away. It copies the player's level onto its
 * own world position and runs a constant camera shake. It also offers calls to tween the tagged
 * boss, hide and stop it, restart it, or end the run by completing the quest and loading the
 * teleport destination.
 */
using CrossingSouls;
using CrossingSouls.Player;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class OsisController : MonoBehaviour
{
	[SerializeField]
	private float speed;
	[SerializeField]
	private ConstantShakePreset shakePreset;
	[SerializeField]
	private TeleportInfo teleport;
	[SerializeField, QuestPopup(true)]
	private string questName;

	private GameObject _osis;
	private ObjectWorldPosition _owp;
	/// <summary>
	/// Working speed: it grows while the player lags and falls back to the base speed field once
	/// the player is within range. Zero halts movement in Update.
	/// </summary>
	private float _speed;

	private void Awake() 
	{
		_osis = GameObject.FindGameObjectWithTag("Boss");
		_owp = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
		_speed = speed;
	}

	private void OnEnable() 
	{
		Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.PlayerWorldPosition.OnObjectCurrentLevelChanged -= OnPlayerChangeLevel;
		Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.PlayerWorldPosition.OnObjectCurrentLevelChanged += OnPlayerChangeLevel;
		// Applies the player's current level right away, because the event only reports later
		// changes.
		OnPlayerChangeLevel(Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.PlayerWorldPosition.ShadowLevel);
	}

	private void Start() 
	{
		Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ConstantShake(shakePreset);
	}

	private void OnDisable() 
	{
		Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.PlayerWorldPosition.OnObjectCurrentLevelChanged -= OnPlayerChangeLevel;
	}

	private void Update()
	{
		if(_speed > 0 && GameManager.State == GameManager.States.Playing)
		{
			if (Vector2.Distance(transform.position, Singleton<PlayerManager>.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentPosition) >= 23)
			{
				// The increase happens per frame. With a base of 5, a player 30 units away makes
				// the speed 5.75, then 6.5 on the next frame, until the gap drops under 23.
				_speed += 0.75f;
			}
			else
			{
				_speed = speed;
			}
			transform.Translate(transform.right * _speed * Time.deltaTime);
		}
	}

	/// <summary>
	/// Called from outside
	/// </summary>
	/// <param name="position"></param>
	/// <param name="time"></param>
	public void MoveOsis(Vector3 position, float time, float speed = 0, float scale = 1)
	{
		_osis.transform.DOMove(position, time).SetEase(Ease.InOutQuad);
		_osis.transform.localScale = new Vector3(scale, 1, 1);
		this.speed = speed;
	}

	public void Stop() 
	{
		_speed = 0;
		_osis.SetActive(false);
	}

	public void SetSpeed(float speed)
	{
		_speed = speed;
		_osis.SetActive(true);
	}

	public void FinishRun()
	{
		// The quest is completed and the shake is faded out before the teleport load begins.
		QuestLog.SetQuestState(questName, QuestState.Success);
		Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.StopConstantShaking(0.3f);
		GameManager.SceneController.LoadLevelByID(teleport.teleportDestination, teleport.onlySceneName, false, 1.5f, 1.5f, null);
	}

	private void OnPlayerChangeLevel(int level)
	{
		_owp.CurrentLevel = level;
		_owp.ShadowLevel = level;
	}
}
