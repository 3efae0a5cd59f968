/*
 * Runs the game-over screen, from which the player can continue from a save, exit to the main
 * menu, or move between nested sub-panels. Show starts a coroutine that switches audio, runs the
 * scene controller's fade-in, turns on the panel, activates the menu during the fade-out, selects
 * the first interactable control and pushes itself onto GUIController.windows. Hide pops it again.
 * GoToMenu and GoBack share _current and _pile as a stack of opened panels. Continue and Exit run
 * a fade, call Hide in its callback, then load a save slot or the main menu scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using CrossingSouls.GUI;
using UnityEngine.EventSystems;
using System;

namespace CrossingSouls.GUI
{
	public class GameOverMenu : MonoBehaviour, IWindows
	{
		public GameObject panel;
		public GameObject gameOverMenu;
		public GameObject areYouSureMenu;

		private Transform _current;
		public bool _isActive;

		public AudioSource sfxAudioSource;
		public AudioSource musicAudioSource;
		public AudioClip music;
		[Space(20)]
		public AudioClip onSelected;
		public AudioClip onSubmit;
		public AudioClip onBack;
		public AudioClip OnSwaperMove;

		/// <summary>
		/// Panels opened since Show, with the root game-over menu at the bottom, so GoBack can
		/// reveal the one beneath the top.
		/// </summary>
		private System.Collections.Generic.Stack<Transform> _pile = new System.Collections.Generic.Stack<Transform>();
		
		private void Awake()
		{
			// Replaces any inspector-assigned sfxAudioSource with the AudioSource on this
			// GameObject.
			sfxAudioSource = GetComponent(typeof(AudioSource)) as AudioSource;

			// Appends Select and Submit entries to every EventTrigger under panel, so each
			// highlighted or pressed control plays onSelected or onSubmit in addition to its
			// existing entries.
			foreach (EventTrigger trigger in Utils.GetAllComponentsInHierarchy<EventTrigger>(panel.transform))
			{
				//	ON SELECT
				EventTrigger.Entry entryOnEnter = new EventTrigger.Entry();
				entryOnEnter.eventID = EventTriggerType.Select;
				entryOnEnter.callback.AddListener(delegate {
					sfxAudioSource.PlayOneShot(onSelected);
				});
				trigger.triggers.Add(entryOnEnter);

				//	ON SUBMIT
				EventTrigger.Entry entryOnSubmit = new EventTrigger.Entry();
				entryOnSubmit.eventID = EventTriggerType.Submit;
				entryOnSubmit.callback.AddListener(delegate {
					sfxAudioSource.PlayOneShot(onSubmit);
				});
				trigger.triggers.Add(entryOnSubmit);
			}
		}

		public void Show()
		{
			StartCoroutine(ShowCO());
		}
		
		private IEnumerator ShowCO()
		{
			_isActive = true;

			Audio.AudioManager.Instance.SFXMixer.FindSnapshot("Inventory").TransitionTo(1f);
			Audio.AudioManager.Instance.Crossfade(Audio.AudioManager.Instance.MusicAudioSource , musicAudioSource , music, 2);

			// Waiting on the coroutine means the damage effect is hidden and the panel turned on
			// only after the fade-in has completed.
			yield return StartCoroutine(GameManager.SceneController.FadeInIEnumerator(2.5f));

			HUD.HUDController.DamageEffect.Hide ();
			
			panel.SetActive(true);

			// Navigation is reset on every Show, with _current starting at the root game-over
			// menu.
			_pile = new System.Collections.Generic.Stack<Transform>();
			_current = gameOverMenu.transform;
			
			// The first child's Button is interactable only when one of the two sources that
			// Continue loads from exists: a game loaded from a save, or an autosave.
			bool canContinue = GameManager.SerializedManager.IsGameLoadedFromSave || GameManager.SerializedManager.ExistAutoSave();
			gameOverMenu.transform.GetChild(0).GetComponent<Button>().interactable = canContinue;

			yield return StartCoroutine(GameManager.SceneController.FadeOutIEnumerator(2f, () =>
			{
				gameOverMenu.SetActive(true);
			}));

			// Clearing the selection first makes the next call register as a new selection even if
			// the same object was already selected.
			EventSystem.current.SetSelectedGameObject (null);
			EventSystem.current.SetSelectedGameObject (GetFirst<Selectable>(gameOverMenu.transform, x => x.interactable == true).gameObject);
			
			// The root is pushed last. Because GoBack needs more than one entry, the root can
			// never be popped.
			_pile.Push(_current);

			GUIController.windows.Push(this);
		}
		
		public void Hide()
		{
			panel.SetActive(false);
			_isActive = false;
			
			// Pop removes whatever window is on top, so this relies on the game-over screen being
			// the top window when Hide runs.
			GUIController.windows.Pop();
			gameOverMenu.SetActive(false);
		}
		
		public void GoToMenu(Transform panel)
		{
			// Pushing before the swap is what lets GoBack undo it. For example, opening an options
			// panel from the root gives _pile [root, options], and GoBack then pops options and
			// shows root.
			_pile.Push(panel);
			
			_current.gameObject.SetActive(false);
			_current = panel;
			_current.gameObject.SetActive(true);
			
			EventSystem.current.SetSelectedGameObject (GetFirst<Selectable>(panel, x => x.interactable == true).gameObject);

			//if it's the "AreYouSure" panel, clear the stack
			if (panel.name == "AreYouSure")		_pile.Clear();
		}
		
		public void GoBack()
		{
			// With a single entry there is nothing underneath to return to. After GoToMenu opens
			// the AreYouSure panel and clears _pile, the count is 0, so GoBack does nothing.
			if( _pile.Count > 1)
			{
				//remove the last menu from the stack
				_pile.Pop().gameObject.SetActive(false);
			
				//set the current menu to the last one on the stack, and active it
				_current = _pile.Peek();
				_current.gameObject.SetActive(true);
			
			// Set the first object selected the the first child
				_current.GetChild(0).gameObject.GetComponent<EventTrigger>().enabled = false;
				// The trigger was disabled just above, so this programmatic selection does not
				// fire its Select entry; onBack plays instead of onSelected.
				EventSystem.current.SetSelectedGameObject (_current.GetChild(0).gameObject);
				_current.GetChild(0).gameObject.GetComponent<EventTrigger>().enabled = true;
				
				sfxAudioSource.PlayOneShot(onBack);
			}
		}

		public void Exit()
		{
			EventSystem.current.SetSelectedGameObject (null);

			// Hide and the scene load run only in the fade's completion callback.
			GameManager.SceneController.FadeIn(2f, () =>
			{
				Hide();
				GameManager.SceneController.LoadLevel("MainMenu", false, GameManager.States.MainMenu);
			});
		}
		
		public void Continue()
		{
			EventSystem.current.SetSelectedGameObject (null);

			// The inventory and Dpad are reset before the fade begins, not after the load.
			GUIController.InventaryController.Reset();
			GUIController.Dpad.Reset();
			
			GameManager.SceneController.FadeIn(2f, () =>
			{
				Hide();

				SaveSystem.Slot autoSlot;
				// An autosave takes priority. Otherwise the last slot used is loaded, but only for
				// a game loaded from a save. If neither applies, Hide runs and nothing is loaded.
				if (GameManager.SerializedManager.ExistAutoSave(out autoSlot))
				{
					GameManager.SerializedManager.LoadSlot( autoSlot);
				}
				else
				{
					SaveSystem.Save save;
					if (GameManager.SerializedManager.IsGameLoadedFromSave && GameManager.SerializedManager.ExistAnySavedGame(out save))
					{
						GameManager.SerializedManager.LoadSlot(save.LasSlotUsed);
					}
				}
			});
		}

		/// <summary>
		/// Depth-first search that checks panel itself, then each child in order, and returns the
		/// first T that satisfies predicate. If there is none it returns default(T), which is null
		/// for component types.
		/// </summary>
		public T GetFirst<T>(Transform panel, Predicate<T> predicate)
		{
			if (panel.GetComponent<T>() != null && predicate(panel.GetComponent<T>()))			return panel.GetComponent<T>();

			for (int i = 0; i < panel.childCount; i++)
			{
				T t = GetFirst<T>(panel.GetChild(i), predicate);
				if (t != null && predicate(t))			return t;
			}
			
			return default(T);
		}
	}
}
