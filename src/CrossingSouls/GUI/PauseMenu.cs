/*
 * Opens and closes the in-game pause menu and navigates its nested panels. Update acts only when
 * no other window is above it on GUIController.windows. While closed, it calls Show once CanPause
 * and ShouldPause both agree; while open, a Pause or Cancel press backs out one panel or calls
 * Hide. Show caches the game state, switches mixer snapshots, pushes itself as a window and opens
 * firstPanel. Hide restores the state and the active scene's snapshots and deactivates every panel
 * on _stack. Awake wires menu sounds into every EventTrigger under panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CrossingSouls.Player;
using UnityEngine.EventSystems;
using CrossingSouls.Audio;
using UnityEngine.SceneManagement;

namespace CrossingSouls.GUI
{
	public class PauseMenu : MonoBehaviour, IWindows
	{
		//The main Panel that contains all elements of the PauseMenu
		public		GameObject					panel;
		
		//Info about the Chapter being played
		public		Text						chapterTitle;
		
		//Audio
		[Header ("AudioClip")]
		public		AudioClip					onSubmit;
		public		AudioClip					onSelected;
		public		AudioClip					onValueChange;
		public		AudioClip					onBack;

		public		GameObject					firstPanel;

		public		Transform[]                 PS4MenuOptionsToDisable;
		public		Transform[]                 MACMenuOptionsToDisable;
		
		private		AudioSource					_audioSource;
		/// <summary>
		/// The game state at the moment Show ran, restored by Hide.
		/// </summary>
		private		GameManager.States			_cacheState;
		
		/// <summary>
		/// Panels opened since Show. Only the top one is kept active.
		/// </summary>
		private		Stack<GameObject>			_stack;

		/// <summary>
		/// The open state is the root panel's own active flag, so visibility and IsActive are the
		/// same value.
		/// </summary>
		public		bool						IsActive
		{
			get
			{
				return panel.activeSelf;
			}
			set
			{
				panel.SetActive (value);
			}
		}
		
		private void Awake ()
		{
			_stack 		 = new Stack<GameObject> ();
			_audioSource = GetComponent(typeof(AudioSource)) as AudioSource;

			SetupEvents(panel.transform);
		}
		
		private void Start()
		{

        }
		
		private void Update()
		{
			// Another window on top of GUIController.windows blocks all pause handling. An empty
			// stack, or this menu on top, lets it through.
			if (GUIController.windows.Count > 0 && GUIController.windows.Peek () != this)		return;

			if (IsActive)
			{
				if (GameManager.InputDeviceController.InventoryPauseInputProfile.Pause.WasPressed || GameManager.InputDeviceController.InventoryPauseInputProfile.Cancel.WasPressed)
				{
					// Example: firstPanel plus an options panel gives Count 2, so a press returns
					// to firstPanel. At Count 1 the same press closes the menu.
					if (_stack.Count > 1)				GoBack ();
					else								Hide();
				}
			}
			else if (CanPause() && ShouldPause())
			{
				Show();
			}
		}
		
		/// <summary>
		/// Returns panel itself if it has a T, whether or not it is active. Otherwise it searches
		/// children depth-first and accepts a match only if its GameObject is active in the
		/// hierarchy, returning null if none is found.
		/// </summary>
		private Transform GetFirst<T>(Transform panel)
		{
			if (panel.GetComponent<T>() != null)		return panel;
			
			for (int i = 0; i < panel.childCount; i++)
			{
				Transform t = GetFirst<T>(panel.GetChild (i));
				if (t != null && t.gameObject.activeInHierarchy)		return t;
			}
			
			return null;
		}
		
		public void OpenPanel(GameObject panel)
		{
			// The previous panel is hidden but stays on the stack for GoBack.
			if (_stack.Count > 0)					_stack.Peek ().gameObject.SetActive (false);
			
			_stack.Push (panel);
			panel.SetActive (true);
			
			// Selection happens only when the found selectable also has an EventTrigger. Disabling
			// the trigger around the call keeps its Select entry from playing onSelected for this
			// automatic selection.
			Transform t = GetFirst<Selectable>(panel.transform);
			if (t)
			{
				EventTrigger e = t.GetComponent (typeof(EventTrigger)) as EventTrigger;
				if (e)
				{
					e.enabled = false;
					EventSystem.current.SetSelectedGameObject (t.gameObject);
					e.enabled = true;
				}
			}
		}
		
		public void GoBack()
		{
			// Needs at least two entries, because Peek throws on an empty stack. Update calls
			// GoBack only when Count > 1.
			_stack.Pop ().gameObject.SetActive (false);
			_stack.Peek ().gameObject.SetActive (true);

			// Unlike OpenPanel's search, this takes the revealed panel's first child. As there, it
			// is selected only if it has an EventTrigger, which is muted during the call.
			GameObject go = _stack.Peek().transform.GetChild(0).gameObject;
			if (go)
			{
				EventTrigger e = go.GetComponent (typeof(EventTrigger)) as EventTrigger;
				if (e)
				{
					e.enabled = false;
					EventSystem.current.SetSelectedGameObject (go.gameObject);
					e.enabled = true;
				}
			}
		}

		public void Exit()
		{
			// Hide runs first, so the cached state and scene snapshots are restored before the
			// main menu loads.
			Hide ();
			GameManager.SceneController.LoadLevel ("MainMenu", false, GameManager.States.MainMenu, 1f);
		}
		
		public void ExitDesktop()
		{
			Application.Quit();
		}

		public void Show()
		{
			// The early return ensures the window is pushed only once per opening.
			if (IsActive)			return;

			SceneInfo sceneInfo = FindObjectOfType<SceneInfo>();
			if (sceneInfo != null)
			{
				chapterTitle.transform.parent.gameObject.SetActive(true);
				chapterTitle.font = i18n.GetFont(i18n.LanguageFontEnum.Menus);
				chapterTitle.text = i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, "_Chapter") + " " + sceneInfo.chapterNum+" - "+i18n.GetLocalizedText(i18n.LocalizedDatabaseEnum.Menu, sceneInfo.chapterName);
			}
			else
			{
				chapterTitle.transform.parent.gameObject.SetActive(false);
			}
			
			Audio.AudioManager.Instance.MusicAmbienceMixer.FindSnapshot("Pause-Inventory").TransitionTo (0.25f);
			Audio.AudioManager.Instance.SFXMixer.FindSnapshot("Pause").TransitionTo (0.25f);

			// Clearing before OpenPanel makes firstPanel the bottom entry, so a press at Count 1
			// closes the menu.
			_stack.Clear();
			
			IsActive = true;
			GUIController.windows.Push (this);
			
			OpenPanel(firstPanel);
			
			GameManager.IncontrolInputModule.focusOnMouseHover = true;
			
			// The state is cached so Hide can return to it. It is switched to IngameMenu only if
			// not already there.
			_cacheState = GameManager.State;
			if (_cacheState != GameManager.States.IngameMenu)			GameManager.ChangeState(GameManager.States.IngameMenu);
		}
		
		public void Hide()
		{
			// Update reaches Hide only while this menu is the top window, so the Pop below removes
			// this menu.
			if (!IsActive)				return;
			
			GUIController.windows.Pop ();
			GameManager.IncontrolInputModule.focusOnMouseHover = false;
			
			GameManager.ChangeState(_cacheState);
			
			EventSystem.current.SetSelectedGameObject (null);
			
			IsActive = false;

			SceneAudioInfo info;
			Scene scene = SceneManager.GetActiveScene();
			info = AudioManager.GetSceneAudioInfo(scene.name);
			
			// Falls back to the "Default" snapshot when the active scene has no audio info or
			// lacks that snapshot.
			string snapshotBackground = (info != null && info.SnapshotBackground) ? info.SnapshotBackground.name : "Default";
			string snapshotSFX = (info != null && info.SnapshotSFX) ? info.SnapshotSFX.name : "Default";
			
			AudioManager.Instance.MusicAmbienceMixer.FindSnapshot(snapshotBackground).TransitionTo(0.25f);
			AudioManager.Instance.SFXMixer.FindSnapshot(snapshotSFX).TransitionTo(0.25f);

			// Every panel opened since Show is deactivated, not just the top one, so the next Show
			// starts with all of them hidden.
			foreach (GameObject item in _stack)
			{
				item.SetActive ( false);
			}
			
			_stack.Clear();
		}

		private bool CanPause()
		{
			// Pausing is allowed while Playing with a living player, or in Arcade at any time.
			return ((GameManager.State == GameManager.States.Playing && PlayerManager.PlayerIsAlive) || GameManager.State == GameManager.States.Arcade);
		}
		
		private bool ShouldPause()
		{
			// A Pause press on either the player or the arcade profile opens the menu. Otherwise
			// it also opens when the active InControl device reports not attached while the device
			// type is Xbox or PlayStation.
			if (GameManager.InputDeviceController.PlayerInputProfile.Pause.WasPressed ||
				GameManager.InputDeviceController.ArcadeInputProfile.Pause.WasPressed)			return true;
			
			if (!InControl.InputManager.ActiveDevice.IsAttached)
			{
                if ((GameManager.InputDeviceController.DeviceType == InputProfileController.DeviceTypeEnum.Xbox	||
					 GameManager.InputDeviceController.DeviceType == InputProfileController.DeviceTypeEnum.PlayStation))
                {
                    return true;
                }
            }
			return false;
		}

		private void SetupEvents(Transform panel)
		{
			// The four Entry objects below are shared by every trigger. Buttons get Select, Submit
			// and Cancel; HorizontalSwapper objects also get Move. An object with both components
			// receives the shared entries twice.
			List<EventTrigger> triggers = new List<EventTrigger>(Utils.GetAllComponentsInHierarchy<EventTrigger>(panel));

			//	ON CANCEL
            EventTrigger.Entry OnCancel = new EventTrigger.Entry();
			OnCancel.eventID = EventTriggerType.Cancel;
			OnCancel.callback.AddListener(delegate {
				PlayAudio(onBack);
			});
			
			//	ON SELECT
			EventTrigger.Entry entryOnEnter = new EventTrigger.Entry();
			entryOnEnter.eventID = EventTriggerType.Select;
			entryOnEnter.callback.AddListener(delegate {
				PlayAudio(onSelected);
			});
			
			//	ON SUMBIT
			EventTrigger.Entry entryOnSumbit = new EventTrigger.Entry();
			entryOnSumbit.eventID = EventTriggerType.Submit;
			entryOnSumbit.callback.AddListener(delegate {
				PlayAudio(onSubmit);
			});
			
			//	ON MOVE
			EventTrigger.Entry OnMove = new EventTrigger.Entry();
			OnMove.eventID = EventTriggerType.Move;
			// Only left and right moves play onValueChange. Up and down navigation plays nothing
			// from this entry.
			OnMove.callback.AddListener(delegate(BaseEventData e) {
				AxisEventData c = e as AxisEventData;
				if (c.moveDir == MoveDirection.Left || c.moveDir == MoveDirection.Right)
				{
					PlayAudio(onValueChange);
				}
			});
			
			foreach (EventTrigger trigger in triggers)
			{
				if (trigger.GetComponent<Button>())
				{
					trigger.triggers.Add(entryOnEnter);
					trigger.triggers.Add(entryOnSumbit);
					trigger.triggers.Add(OnCancel);
				}
				
				if (trigger.GetComponent<CrossingSouls.UI.HorizontalSwapper>())
				{
					trigger.triggers.Add(entryOnEnter);
					trigger.triggers.Add(entryOnSumbit);
					trigger.triggers.Add(OnMove);
					trigger.triggers.Add(OnCancel);     
				}
			}
		}
		
		/// <summary>
		/// Stopping and replacing the clip means a new event cuts off the previous sound instead of
		/// overlapping it as PlayOneShot would. A null clip is ignored.
		/// </summary>
		private void PlayAudio(AudioClip clip)
		{
			if (clip == null)			return;
			
			_audioSource.Stop();
			_audioSource.clip = clip;
			_audioSource.Play();
		}
	}
}
