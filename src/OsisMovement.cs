/*
 * Acts as a trigger placed along the chase route. When the player's interactive area enters it, it
 * sends the boss to the target with the given time, speed and scale, or stops the boss when speed
 * is zero. It then disables itself so it fires only once.
 */
using CrossingSouls;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class OsisMovement : MonoBehaviour 
{
	[SerializeField]
	private Transform target;
	[SerializeField]
	private float time;
	[SerializeField]
	private float speed;
	[SerializeField]
	private float scale = 1f;

	private OsisController _osis;

	private void OnEnable() 
	{
		_osis = FindObjectOfType(typeof(OsisController)) as OsisController;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if(Utils.CompareTagAndLayer(other, "Player", "InteractiveArea"))
		{
			if(speed != 0)
			{
				_osis.MoveOsis(target.position, time, speed, scale);
			}
			else
			{
				_osis.Stop();
			}

			gameObject.SetActive(false);
		}
	}
}
