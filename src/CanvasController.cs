/*
 * Runs a menu made of panels kept on a stack. The initial panel stays at the bottom. GoForward
 * hides the top panel, remembers what was selected on it, and pushes the new panel. GoBack pops
 * the top panel and reselects the control the user had chosen on the panel it reveals. StartGame
 * plays the configured movies and loads the chosen scene once they finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CanvasController : MonoBehaviour {
	
	public GameObject initialPanel;

	[Header ("Configuration Start Game")]
	public CrossPlatformMovie[] movies;

	[LevelPopup]
	public string initialScene;

	Stack<Panel> pile = new Stack<Panel>();
	

	class Panel {
		public GameObject panel;
		public GameObject lastClicked;

		public Panel (GameObject p) {
			panel = p;
		}

		public override string ToString () {
			return string.Format("[Panel {0}] - LastClicked: {1}", panel, lastClicked);
		}
	}
	void Start () {
		pile.Push(new Panel(initialPanel));

		 // Takes the first active Selectable the scene lookup returns, which need not belong to
		 // the initial panel.
		 Selectable firstSelectable = FindObjectOfType(typeof(Selectable)) as Selectable;
         EventSystem.current.firstSelectedGameObject = firstSelectable.gameObject;
	}

	public void GoBack () {

		// The bottom panel is never popped, so calling GoBack while only the initial panel is
		// shown does nothing.
		if (pile.Count > 1) {
			Panel current = pile.Pop();
			current.panel.SetActive(false);

			Panel next = pile.Peek();
			next.panel.SetActive(true);

			StartCoroutine(WaitOneCicle(next.lastClicked));

			Debug.Log("Current Panel: "+next);
		}
	}

	IEnumerator WaitOneCicle (GameObject o) {
		yield return new WaitForEndOfFrame();
		EventSystem.current.SetSelectedGameObject(o);
	}

	public void GoForward (GameObject panel) {

		Panel lastPanel = pile.Peek();
		lastPanel.panel.SetActive(false);
	
		// Saved here so GoBack can hand it to WaitOneCicle and restore the selection when this
		// panel is shown again.
		lastPanel.lastClicked = EventSystem.current.currentSelectedGameObject;

		Panel newPanel = new Panel(panel);
		newPanel.panel.SetActive(true);
		pile.Push(newPanel);

		Selectable firstSelectable = FindObjectOfType(typeof(Selectable)) as Selectable;
		StartCoroutine(WaitOneCicle(firstSelectable ? firstSelectable.gameObject : null));
	}

	public void LoadGame() 
	{
	}

	public void StartGame() {
		
		GameManager.SceneController.PlayMovies(movies, delegate{
			GameManager.SceneController.LoadLevel(initialScene, false, GameManager.States.Playing);
		});
	}
}
