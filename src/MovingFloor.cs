/*
 * A conveyor-style floor that scrolls its tiled texture and pushes bodies standing on it. In the
 * editor, OnValidate resizes the sprite, fits the interactive trigger to the size plus a margin
 * toward the direction of travel, and sets tiling. At run time, FixedUpdate scrolls the material
 * offset by velocity while active. Bodies in the trigger with sprite height zero or below get
 * velocity as their accumulated velocity. They are set to zero when the floor is inactive, when
 * they are higher, or when they leave. An OnOff floor is switched by Active and Disable, and a
 * Directional floor reverses velocity on each call.
 */
using CrossingSouls;
using CrossingSouls.HazardsV2;
using UnityEngine;

public class MovingFloor : Activable
{
    private enum Type
    {
        OnOff,
        Directional
    }

    protected CrossingSouls.ObjectWorldPosition objectWorldPosition
    {
        get
        {
            if (_owp == null)
            {
                _owp = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
            }
            return _owp;
        }
    }

    /// <summary>
    /// First access clones the shared material and assigns the clone, so tiling and offset changes
    /// affect only this floor.
    /// </summary>
    protected Material material
    {
        get
        {
            if (_material == null)
            {
                _material = new Material(objectWorldPosition.SpriteRenderer.sharedMaterial);
                objectWorldPosition.SpriteRenderer.sharedMaterial = _material;
            }
            return _material;
        }
    }

    protected BoxCollider2D interactiveArea
    {
        get
        {
            if (_interactiveArea == null)
            {
                _interactiveArea = transform.FindChild("InteractiveArea").GetComponent(typeof(BoxCollider2D)) as BoxCollider2D;
            }
            return _interactiveArea;
        }
    }

    [SerializeField]
    private Vector2 velocity;
    [SerializeField]
    private Type type;

    private ObjectWorldPosition _owp;
    private Material _material;
    private BoxCollider2D _interactiveArea;

    /// <summary>
    /// Accumulated scroll; it keeps growing while the floor is active.
    /// </summary>
    private Vector2 offset;

    [SerializeField]
    private Vector2 size = Vector2.one;

    protected override void OnEnable()
    {
        // Only switches the floor on; if startingState is not Active, isActive stays as it is.
        if (startingState == States.Active)
        {
            isActive = true;
        }
    }

    private void OnValidate()
    {
        if (isActiveAndEnabled)
        {
            // Sizes below one are raised to 1.
            float x = Mathf.Clamp(size.x, 1, float.PositiveInfinity);
            float y = Mathf.Clamp(size.y, 1, float.PositiveInfinity);
            size = new Vector2(x, y);
            objectWorldPosition.SpriteRenderer.transform.localScale = new Vector3(size.x, size.y, objectWorldPosition.SpriteRenderer.transform.localScale.z);

            var absVelocity = new Vector2(Mathf.Clamp01(Mathf.Abs(velocity.x)), Mathf.Clamp01(Mathf.Abs(velocity.y)));
            // Example: size (3,2) and velocity (-2,0.5) give absVelocity (1,0.5), trigger size
            // (2.56,1.6) and offset (-0.32,0.16), so the trigger reaches further along the
            // direction of travel.
            interactiveArea.size = (size + absVelocity) * 0.64f;
            interactiveArea.offset = new Vector2(absVelocity.x * 0.32f * Mathf.Sign(velocity.x), absVelocity.y * 0.32f * Mathf.Sign(velocity.y));

            // Reads the cached _interactiveArea field, which the property above has just filled.
            objectWorldPosition.ShadowTransform.localPosition = new Vector3(0, _interactiveArea.size.y * 0.5f, objectWorldPosition.ShadowTransform.localPosition.z);

            material.SetFloat("_TilingX", x);
            material.SetFloat("_TilingY", y);
        }
    }

    /// <summary>
    /// When the component is reset in the editor, clearing the caches makes the next access look
    /// the parts up again.
    /// </summary>
    private void Reset()
    {
        _owp = null;
        _interactiveArea = null;
        _material = null;
    }

    private void FixedUpdate()
    {
        if (isActive)
        {
            // Uses the fixed step so the scroll keeps pace with the push applied in physics.
            offset += velocity * Time.fixedDeltaTime;

            material.SetFloat("_OffsetX", offset.x);
            material.SetFloat("_OffsetY", offset.y);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        // Acts only while playing or in an in-game cutscene; in other states nothing is pushed or
        // cleared.
        if (GameManager.State == GameManager.States.Playing || GameManager.State == GameManager.States.InGameCutscene)
        {
            if (other.CompareTag("Projectile") || other.CompareTag("Untagged"))
            {
                return;
            }

            CrossingSouls.CSRigidbody cSRigidbody = other.GetComponentInParent(typeof(CrossingSouls.CSRigidbody)) as CrossingSouls.CSRigidbody;
            if (cSRigidbody != null)
            {
                // A body with positive sprite height gets zero instead of velocity.
                if (isActive && cSRigidbody.ObjectWorldPosition.SpriteHeight <= 0)
                {
                    // Writes only when the value differs, rather than on every physics step.
                    if (cSRigidbody.AccumulatedVelocity != velocity)
                    {
                        cSRigidbody.SetAccumulatedVelocity(velocity, CrossingSouls.CSRigidbody.CollisionTypes.Everything);
                    }
                }
                else
                {
                    if (cSRigidbody.AccumulatedVelocity != Vector2.zero)
                    {
                        cSRigidbody.SetAccumulatedVelocity(Vector2.zero, CrossingSouls.CSRigidbody.CollisionTypes.Everything);
                    }
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (GameManager.State == GameManager.States.Playing || GameManager.State == GameManager.States.InGameCutscene)
        {
            if (other.CompareTag("Projectile") || other.CompareTag("Untagged"))
            {
                return;
            }

            CrossingSouls.CSRigidbody cSRigidbody = other.GetComponentInParent(typeof(CrossingSouls.CSRigidbody)) as CrossingSouls.CSRigidbody;
            if (cSRigidbody != null)
            {
                Vector2 vector = Vector2.zero;
                // Leaving always resets to zero, even on a floor that was never active.
                cSRigidbody.SetAccumulatedVelocity(vector, CrossingSouls.CSRigidbody.CollisionTypes.Everything);
            }
        }
    }

    /// <summary>
    /// Example: velocity (1,0) becomes (-1,0), and a second call restores it.
    /// </summary>
    private void SwitchDirection()
    {
        velocity *= -1;
    }

    public override void Active()
    {
        if (type == Type.OnOff)
        {
            isActive = true;
        }
        else
        {
            SwitchDirection();
        }
    }

    public override void Disable()
    {
        if (type == Type.OnOff)
        {
            isActive = false;
        }
        else
        {
            SwitchDirection();
        }
    }

    /// <summary>
    /// Mirrors Active: an OnOff floor turns on, and a Directional floor flips again.
    /// </summary>
    public override void Restore()
    {
        if (type == Type.OnOff)
        {
            isActive = true;
        }
        else
        {
            SwitchDirection();
        }
    }

    /// <summary>
    /// Outside OnEnable, only OnOff floors are turned back on by the calls above.
    /// </summary>
    public void Stop()
    {
        isActive = false;
    }
}
