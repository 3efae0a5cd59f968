/*
 * When the scene starts, plays the listed movies and then loads MainMenu in the MainMenu game
 * state.
 */
using UnityEngine;

public class LoadVideos : MonoBehaviour {


	[SerializeField] CrossPlatformMovie[] movies;
	// Use this for initialization
	void Start () {
		GameManager.SceneController.PlayMovies(movies, () =>{
			GameManager.SceneController.LoadLevel("MainMenu", true, GameManager.States.MainMenu);
		});

	}
	
}
