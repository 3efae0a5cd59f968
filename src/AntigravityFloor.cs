/*
 * While the player stays in this trigger and force is positive, the active character is pushed
 * upward when its sprite is low, and its velocity is damped every physics step with a small random
 * jitter added.
 */
using UnityEngine;
using CrossingSouls;
using CrossingSouls.Player;

public class AntigravityFloor : MonoBehaviour {

    [SerializeField]
    private float force;

    // Use this for initialization
    void Start () {
        
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (other.CompareTag("Player") && force > 0)
        {
            if (PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.SpriteHeight <= 0.64f)
            {
                PlayerManager.Instance.ActiveCharacter.Parent.CSRigidbody.AddVerticalForce(force);
            }
            // Keeps a quarter of the current velocity and adds a random offset of up to 2 units;
            // e.g. a velocity of (4,0) becomes (1,0) plus jitter.
            PlayerManager.Instance.ActiveCharacter.Parent.CSRigidbody.SetVelocity(
                PlayerManager.Instance.ActiveCharacter.Parent.CSRigidbody.Velocity - PlayerManager.Instance.ActiveCharacter.Parent.CSRigidbody.Velocity*0.75f + UnityEngine.Random.insideUnitCircle*2
                );
        }
    }
}
