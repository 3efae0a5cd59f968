/*
 * Pushes any collider whose parent has a CSRigidbody along direction. The push happens once on
 * entering. If stayDOT is positive, it repeats every stayDOT seconds while the collider stays,
 * using a per-collider timer.
 */
using UnityEngine;
using CrossingSouls;
using System.Collections.Generic;

/// <summary>
/// Class <see cref="PlayerPush"/> that push player
/// </summary>
public class PlayerPush : MonoBehaviour {
	
	[Header ("Setup")]
	[SerializeField]
	private Vector2 direction;
	[SerializeField]
	private float distance;
	[SerializeField]
	private float time;
	[SerializeField]
	private float stayDOT;
	/// <summary>
	/// Colliders currently inside; a collider gets no second entry push until it exits.
	/// </summary>
	private List<Collider2D> _targets;
	private Dictionary<Collider2D, float> _timers = new Dictionary<Collider2D, float>();
	
	private void Awake() {
		_targets = new List<Collider2D>();
	}
	
	private void OnDisable() {
		// Clearing both collections means re-enabling starts with no remembered targets or timers.
		StopAllCoroutines();
		_targets.Clear();
		_timers.Clear();
	}
	
	private void OnTriggerEnter2D(Collider2D other) {
		if (_targets.Contains(other) == false) {
			_targets.Add(other);
			ApplyPush (other);
		}
	}
	
	private void OnTriggerStay2D(Collider2D other) {
		if(stayDOT > 0) {
			float otherTimer;
			// A collider not yet in the dictionary starts at 0. With stayDOT 0.5 at 60 fps, a push
			// comes about every 30 frames.
			_timers.TryGetValue(other, out otherTimer);
			otherTimer += Time.deltaTime;
			if(otherTimer >= stayDOT) {
				ApplyPush (other);
				otherTimer = 0;
			}
			_timers[other] = otherTimer;
		}
	}
	
	private void OnTriggerExit2D(Collider2D other) {
		if (_targets.Contains(other) == true) {
			_targets.Remove(other);
		}
		// Dropping the timer means a collider that re-enters waits a full stayDOT again.
		_timers.Remove(other);
	}
	
	private void ApplyPush (Collider2D other) {
		var rigidbody = other.GetComponentInParent(typeof(CSRigidbody)) as CSRigidbody;
		if(rigidbody!=null) {
            rigidbody.AddHorizontalForce (direction, distance, time);
		}
	}
}
