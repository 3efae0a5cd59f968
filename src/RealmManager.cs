/*
 * Holds the active realm, broadcasts every change through the static OnRealmChanged event, sets
 * the controller light to match, and rate-limits toggling. After a toggle, switching stays blocked
 * until the DuatCamera animator's current clip has played. That camera is found through the main
 * camera and looked up again on each scene change.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class RealmManager : MonoBehaviour
{
	#region OnRealmChanged Delegate

	public delegate void ChangeRealmHandler(Realms newRealm);

	public static event ChangeRealmHandler OnRealmChanged;

	#endregion

	private Realms _activeRealm;

	private DuatCamera _duatCamera;

	private bool _canSwicthRealm = true;

	public Realms ActiveRealm
	{
		get { return _activeRealm; }
		set
		{
			// Every assignment raises the event, even when the value is unchanged, so listeners
			// must tolerate repeats.
			_activeRealm = (Realms)Utils.Modulo ((int)value, 2);

			if (OnRealmChanged != null)
				OnRealmChanged (_activeRealm);
			if (_activeRealm == Realms.Duat)
				InControl.InputManager.ActiveDevice.SetLightColor (Color.magenta);
			else
				InControl.InputManager.ActiveDevice.ResetLightColor ();
		}
	}

	public bool isLivingRealm { get { return ActiveRealm == Realms.Living; } }

	public bool isDuatRealm { get { return ActiveRealm == Realms.Duat; } }

	public bool canSwitchRealm { get { return _canSwicthRealm; } }

	public DuatCamera DuatCamera
	{
		get
		{
			if (_duatCamera == null)
				_duatCamera = Camera.main.GetComponentInChildren (typeof(DuatCamera)) as DuatCamera;

			return _duatCamera;
		}
	}

	//Callbacks Subcription
	void OnEnable ()
	{
		SceneManager.activeSceneChanged -= ActiveSceneChanged;
		SceneManager.activeSceneChanged += ActiveSceneChanged;
	}

	void OnDisable ()
	{
		SceneManager.activeSceneChanged -= ActiveSceneChanged;
	}

	void ActiveSceneChanged (Scene arg0, Scene arg1)
	{
		_duatCamera = Camera.main.GetComponentInChildren (typeof(DuatCamera)) as DuatCamera;
	}

	public void Init ()
	{
		transform.SetParent (GameManager.Instance.transform);
		ActiveRealm = Realms.Living;
	}

	/// <summary>
	/// Toggles the realm between Living and Duat
	/// </summary>
	public void ToggleRealm ()
	{
		if (_canSwicthRealm)
		{
			_canSwicthRealm = false;

			// ++ reads the realm, adds one and writes through the setter, where the Modulo step
			// with 2 decides the resulting realm.
			ActiveRealm++;
                        
			StartCoroutine (ResetCanSwitch ());
		}
	}

	private IEnumerator ResetCanSwitch ()
	{

		// Waiting to the end of the frame lets the animator enter the state set through IsDuat
		// before its clip length is read.
		yield return new WaitForEndOfFrame ();

		yield return new WaitForSeconds (DuatCamera.Animator.GetCurrentAnimatorClipInfo (0) [0].clip.length);

		_canSwicthRealm = true;

	}
}
