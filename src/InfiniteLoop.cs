/*
 * Scrolls a transform at a constant speed and wraps each axis back to a start coordinate once it
 * passes an end coordinate, which makes a looping moving layer. Each frame the wrap is tested in
 * the direction of that axis's speed sign, and then the transform is translated by speed times
 * frame time.
 */
using UnityEngine;

public class InfiniteLoop : MonoBehaviour {

	[SerializeField]
	[Header("Configuration")]
	public Vector2 speed;
	[SerializeField]
	public bool pause;
	[SerializeField]
	private Vector2 createdAtPosition;
	[SerializeField]
	private Vector2 deletedAtPosition;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		if (pause) return;

		//Barra de fogo
		if (speed.x < 0) {
			if(transform.position.x <= deletedAtPosition.x){
				transform.position = new Vector3(createdAtPosition.x,transform.position.y,transform.position.z);
			}
		} else if (speed.x > 0) {
			if(transform.position.x >= deletedAtPosition.x){
				transform.position = new Vector3(createdAtPosition.x,transform.position.y,transform.position.z);
			}
		}

		// Example: speed.y = 3, deletedAtPosition.y = 8, createdAtPosition.y = -8. When y reaches
		// 8 or more, it moves back to -8.
		if (speed.y < 0) {
			if(transform.position.y <= deletedAtPosition.y){
				transform.position = new Vector3(transform.position.x,createdAtPosition.y,transform.position.z);
			}
		} else if (speed.y > 0) {
			if(transform.position.y >= deletedAtPosition.y){
				transform.position = new Vector3(transform.position.x,createdAtPosition.y ,transform.position.z);
			}
		}
			

			transform.Translate(speed * Time.deltaTime);
	}
}
