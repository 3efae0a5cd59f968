using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIButtonAudio : MonoBehaviour, ISelectHandler, ISubmitHandler {

	[Header("OnSelect")]
	public AudioClip onSelect;

	[Header("OnSumbit")]
	public AudioClip onSubmit;

	AudioSource audioSource;

	void Awake()
	{
		audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
	}

	#region ISelectHandler implementation

	/// <summary>
	/// This event is called when the button gets selected
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnSelect (BaseEventData eventData)
	{
		audioSource.PlayOneShot(onSelect);
	}

	#endregion

	#region ISubmitHandler implementation

	/// <summary>
	/// This event is called when the button is pressed
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnSubmit (BaseEventData eventData)
	{
		audioSource.PlayOneShot(onSubmit);
	}

	#endregion
}
