/*
 * Spins this object randomly when something enters its trigger and, while a player stays inside,
 * pushes it along the player's movement.
 */
using UnityEngine;
using UnityToolbag;
using CrossingSouls;

public class WindEffect : CacheBehaviour {

    [SerializeField]
    private float movementSpeed = 0.004f;

    void OnTriggerEnter2D(Collider2D col)
    {
        Debug.Log(col.name);
        rigidbody2D.AddTorque(Random.Range(-5f, 5f), ForceMode2D.Impulse);
    }

    void OnTriggerStay2D(Collider2D col)
    {
        if (col.CompareTag("Player"))
        {
            // The push is at least 1: a player moving at (5, 0) gives direction (1, 0) and
            // strength 1.02.
            Vector2 velocity = col.GetComponentInParent<CSRigidbody>().Velocity * movementSpeed;
            Debug.Log(velocity);
            GetComponent<CSRigidbody>().AddHorizontalForce(velocity.normalized, velocity.magnitude + 1, 0.1f, CSRigidbody.CollisionTypes.Walls);
        }
    }
}
