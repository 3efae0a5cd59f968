/*
 * Keeps one gramophone music player alive across scene loads. It plays its clip, marks the
 * gramophone quest as succeeded and applies a constant camera shake, then reapplies the shake and
 * re-registers with the save manager after every later scene load while active. Loading the main
 * menu destroys it, which stops both the shake and the audio. The only saved state is whether it
 * is active.
 */
using CrossingSouls.SaveSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using PixelCrushers.DialogueSystem;
using Com.LuisPedroFonseca.ProCamera2D;
using VoxelBusters.RuntimeSerialization;

[RequireComponent(typeof(AudioSource))]
[RuntimeSerializable]
public class ShakeAndMusic : MonoBehaviour, IRuntimeSerializable,
	IRuntimeSerializableActivator
{
	public AudioClip gramofonoClip;
	public ConstantShakePreset shake;
	private AudioSource _audioSource;
	private bool _isDuplicate;
	string _uniqueID = "ShakeAndMusic";

	private void Awake()
	{
		_audioSource = GetComponent(typeof(AudioSource)) as AudioSource;

		// The count includes this instance, so any copy beyond the first destroys itself and a
		// scene that already holds the object does not start a second player.
		if(FindObjectsOfType(typeof(ShakeAndMusic)).Length > 1)
		{
			_isDuplicate = true;
			Destroy(gameObject);
		}
	}

	void Start()
	{
		SerializedManager.Add(UniqueID, this);
		DontDestroyOnLoad(this);
		_audioSource.clip = gramofonoClip;
		_audioSource.Play();
		QuestLog.SetQuestState("Gramophone_enabled", QuestState.Success);

		GameManager.CSCamera.ConstantShake(shake);
	}

	private void OnEnable()
	{
		// Removing the handler before adding it keeps a re-enabled object from receiving each
		// scene load twice.
		SceneManager.sceneLoaded -= OnSceneLoaded;
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	private void OnDisable()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	private void OnSceneLoaded(UnityEngine.SceneManagement.Scene newScene, LoadSceneMode loadMode)
	{
		if(isActiveAndEnabled)
		{
			if(newScene.name == "MainMenu")
				Destroy(gameObject);
			else
			{
				SerializedManager.Add(UniqueID, this);
				GameManager.CSCamera.ConstantShake(shake);
			}	
		}
	}
	
	private void OnDestroy() 
	{
		if (_isDuplicate)
			return;
		// The shake stops over a quarter of a second.
		GameManager.CSCamera.StopShaking(0.25f);
		_audioSource.Stop();
	}

	//==============================
	// CONSTRUCTOR
	//==============================

	public static object CreateInstance(RuntimeSerializationInfo _info)
	{
		ShakeAndMusic _object = FindObjectOfType(typeof(ShakeAndMusic)) as ShakeAndMusic;

		if (_object == null)
		{
			_object = Instantiate(Resources.Load<GameObject>("Levels/lv04/lv04_ShakeAndMusic")).GetComponent<ShakeAndMusic>(); 
		}
		
		return _object;
	}

	#region IRuntimeSerializable Implementation
	public string UniqueID { get { return _uniqueID; } }

	public void WriteSerializationData (RuntimeSerializationInfo _info)
	{
		// Only the active flag is saved, and reading it back just activates or deactivates the
		// object.
		_info.AddValue <bool> ("_isActive", isActiveAndEnabled);
	}
	
	public object ReadSerializationData (RuntimeSerializationInfo _info)
	{
		gameObject.SetActive(_info.GetValue <bool> ("_isActive"));
		
		return this;
	}
	#endregion
}
