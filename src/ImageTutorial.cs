/*
 * Shows a fullscreen tutorial image when the player enters the trigger during play, then destroys
 * itself when the player leaves, so each instance shows its image once.
 */
using CrossingSouls.GUI;
using UnityEngine;

public class ImageTutorial : MonoBehaviour
{
	[SerializeField]
	private Sprite tutorial;

	bool isShowing = false;

	private void Awake ()
	{
		
	}

	private void OnDestroy ()
	{
		
	}

	void OnTriggerEnter2D (Collider2D other)
	{
		if(!isShowing && other.CompareTag("Player") && GameManager.State == GameManager.States.Playing)
		{
			isShowing = true;

			GUIController.FullscreenImage.Show(tutorial);
		}
	} //OnTriggerEnter2D

	private void OnTriggerExit2D (Collider2D other)
	{
		// isShowing makes sure only an exit that follows a shown entry can destroy the object.
		if(isShowing && other.CompareTag("Player") && GameManager.State == GameManager.States.Playing)
		{
			Destroy (gameObject);
		}
	} //OnTriggerExit2D

}
