/*
 * Runs the opening sequence. It puts the gamepad sprite on the splash panel and plays the splash
 * movie while fading in. When the movie ends, it fades out, waits three seconds and loads the main
 * menu.
 */
using System.Collections;
using UnityEngine;
using CrossingSouls;
using UnityEngine.UI;

public class FirstScene : MonoBehaviour
{
	public CrossPlatformMovie splashScreen;
	public Sprite gamePad;
	public Sprite madeWithUnity;

	string splashText = "_GamepadRecommended";

	private void Awake() 
	{
		var panel = GameObject.Find("SplashImage");

		var image = panel.GetComponentInChildren(typeof(Image)) as Image;
		var text = panel.GetComponentInChildren(typeof(Text)) as Text;

		image.sprite = gamePad;
	}

	private void Start()
	{
		// The completion callback is the only route onward to the main menu.
		GameManager.SceneController.PlayMovies(splashScreen, OnFinishSplashScreen);
		StartCoroutine(GameManager.SceneController.FadeInIEnumerator(0, null));
	}

	private void OnFinishSplashScreen() 
	{
		StartCoroutine(ShowSplashPanel());
	}

	private IEnumerator ShowSplashPanel() 
	{
		yield return StartCoroutine(GameManager.SceneController.FadeOutIEnumerator(1f, null));
		yield return new WaitForSeconds(3);
		GameManager.SceneController.LoadLevel(
						 "MainMenu", false, GameManager.States.MainMenu, 2f, 2f, null);
	}
}
