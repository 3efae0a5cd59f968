// Stand-in for the engine (UnityEngine): Rigidbody2D moving its object by its velocity each fixed step (no solver).
namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    // Each fixed step (Engine.PhysicsStep), a simulated body on an active object: a pending MovePosition/MoveRotation
    // is applied; a Dynamic body gains gravity * gravityScale and its forces / mass, is slowed by drag, and moves by its
    // velocity; a Kinematic body moves by its velocity only; a Static body stays. Impulses change the velocity at once.
    public class Rigidbody2D : Component
    {
        private Vector2 _force;
        private float _torque;
        private bool _hasMovePosition, _hasMoveRotation;
        private Vector2 _movePosition;
        private float _moveRotation;

        public Rigidbody2D()
        {
            mass = 1f;
            gravityScale = 1f;
            angularDrag = 0.05f;
            simulated = true;
        }

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; }
        public float gravityScale { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; }
        public bool simulated { get; set; }
        public RigidbodyType2D bodyType { get; set; }

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 position
        {
            get { Vector3 p = transform.position; return new Vector2(p.x, p.y); }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        // Degrees about z.
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        public void MovePosition(Vector2 position) { _hasMovePosition = true; _movePosition = position; }
        public void MoveRotation(float angle) { _hasMoveRotation = true; _moveRotation = angle; }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / Mass;
            else _force += force;
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / Mass * Mathf.Rad2Deg;
            else _torque += torque;
        }

        private float Mass { get { return mass > 0f ? mass : 1f; } }

        // Stepped while its object is active (the engine's life cycle calls these).
        private void OnEnable() { Physics2D.Add(this); }
        private void OnDisable() { Physics2D.Remove(this); }

        internal void Step(float dt)
        {
            if (!simulated || bodyType == RigidbodyType2D.Static)
            {
                _force = Vector2.zero; _torque = 0f;
                return;
            }
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                velocity += (Physics2D.gravity * gravityScale + _force / Mass) * dt;
                velocity *= 1f / (1f + drag * dt);
                angularVelocity += _torque / Mass * Mathf.Rad2Deg * dt;
                angularVelocity *= 1f / (1f + angularDrag * dt);
            }
            _force = Vector2.zero; _torque = 0f;

            if (_hasMovePosition) { _hasMovePosition = false; position = _movePosition; }
            else if (velocity.x != 0f || velocity.y != 0f) position += velocity * dt;
            if (_hasMoveRotation) { _hasMoveRotation = false; rotation = _moveRotation; }
            else if (angularVelocity != 0f) rotation += angularVelocity * dt;
        }
    }
}
