// Stand-in for the engine (UnityEngine): results of 2D casts and the data of 2D collision messages.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; internal set; }

        public Rigidbody2D rigidbody { get { return (Object)collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform { get { return (Object)collider != null ? collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return (Object)hit.collider != null; }
    }

    // Handed to OnCollisionEnter2D/Stay2D/Exit2D: collider is the other one, otherCollider the receiver's own.
    public class Collision2D
    {
        /// <summary>
        /// Unity's Collision2D also gives the contact points (contacts, contactCount, GetContact);
        /// this stub has none of them.
        /// </summary>
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get { return (Object)collider != null ? collider.attachedRigidbody : null; } }
        public Rigidbody2D otherRigidbody { get { return (Object)otherCollider != null ? otherCollider.attachedRigidbody : null; } }
        public GameObject gameObject { get { return (Object)collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return (Object)collider != null ? collider.transform : null; } }
        public Vector2 relativeVelocity { get; internal set; }
    }
}
