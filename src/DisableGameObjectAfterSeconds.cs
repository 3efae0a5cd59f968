/*
 * Deactivates its own GameObject a set number of seconds after each enable. Disabling it cancels
 * the pending call.
 */
using UnityEngine;

public class DisableGameObjectAfterSeconds : MonoBehaviour {
	[SerializeField]
	public	float		seconds;

	void OnEnable()
	{
		CancelInvoke();
		Invoke("DisablePrefab", seconds);
	}

	void OnDisable()
	{
		CancelInvoke();
	}

	void DisablePrefab()
	{
		gameObject.SetActive(false);
	}
}
