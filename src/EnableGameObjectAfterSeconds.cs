/*
 * Calls SetActive(true) on its own GameObject a set number of seconds after each enable, replacing
 * any earlier pending call.
 */
using UnityEngine;

public class EnableGameObjectAfterSeconds : MonoBehaviour {
	[SerializeField]
	public	float		seconds;

	void OnEnable()
	{
		CancelInvoke();
		Invoke("EnableObject", seconds);
	}

	void EnableObject()
	{
		gameObject.SetActive(true);
	}
}
