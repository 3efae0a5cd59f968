/*
 * Moves this object every frame from the left stick at a fixed speed, and trims the step against
 * colliders around the child "Shadow". Movement uses Transform.Translate rather than a physics
 * body, so collision response is entirely the cast logic here. Move passes each step through
 * HandleCollision4. That method circle-casts from the shadow along the step and removes the part
 * of the motion that points into each surface hit. The other HandleCollision methods are
 * alternative probes: ray fans around the shadow, a linecast plus penetration check, rim rays
 * along the step, and a CircleCastAll slide. Each edits the step in place through ref.
 */
using UnityEngine;

using CrossingSouls.Player;

public class MoveWithRigidbody : MonoBehaviour
{
    public float speed;
    public float radius;
    public float skinWidth;

    public int rayCount;

    public LayerMask collisionLayer;

    /// <summary>
    /// All casts start at the shadow, so contact is measured at the character's feet while the
    /// whole transform moves.
    /// </summary>
    Transform _shadow;

    /// <summary>
    /// HandleCollision4 reuses this four-slot buffer, so it sees at most four hits per step;
    /// HandleCollisionLorritro replaces it with a CircleCastAll array of any length.
    /// </summary>
    RaycastHit2D[] hits;

    void Awake()
    {
        _shadow = this.transform.Find("Shadow");
    }

    void Start()
    {
        hits = new RaycastHit2D[4];
    }

    void Update()
    {
        // The input is normalized so diagonals are not faster; at speed 2 and 60 fps the step is
        // about 0.033 units. A zero stick skips Move entirely.
        Vector2 input = GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Value.normalized * speed * Time.deltaTime;
        if( input != Vector2.zero ) Move(input);
    }

    void Move( Vector2 velocity )
    {
        HandleCollision4(ref velocity);

        // Translate defaults to local space, so any rotation of this transform turns the step.
        this.transform.Translate(velocity);
    }

    void HandleCollision1(ref Vector2 velocity )
    {
        // Rays fan evenly around the shadow, reaching radius plus the step length. Each hit pushes
        // the step back along the ray by its overshoot, and the sum is divided by the hit count.
        Vector2 velocityDir = velocity.normalized;
        Vector2 shadowPos = _shadow.position.ToVector2();

        Vector2 tempVelocity = velocity;

        int collisions = 0;

        for (int i = 0; i < rayCount; i++)
        {
            // Calculate ray angle
            int angle = (360 / rayCount) * i;

            // Calculate ray distance
            float dist = radius + velocity.magnitude;

            // Calculate ray direction
            Vector2 rayDir = Quaternion.AngleAxis( angle, Vector3.back ) * Vector2.up;
            rayDir = rayDir.normalized;

            Debug.DrawRay(shadowPos, rayDir * dist, Color.yellow);

            RaycastHit2D collision = Physics2D.Raycast(shadowPos, rayDir, dist, collisionLayer);
            if(collision)
            {
                collisions++;
                // For example, with radius 0.5 and a step of 0.1, a hit at 0.4 gives an overshoot
                // of 0.2, applied opposite the ray.
                float distOvershoot = dist - collision.distance;
                tempVelocity += (-rayDir) * distOvershoot;
            }
        }

        if(collisions > 0)
        {
            Debug.Log(velocity.magnitude);
            tempVelocity = tempVelocity.normalized * (tempVelocity.magnitude / collisions);
            velocity = tempVelocity;
            Debug.Log(velocity.magnitude);
        }
    }

    void HandleCollision2(ref Vector2 velocity)
    {
        // First the step is clamped to end radius short of any hit on a linecast. Rays of length
        // radius then probe the destination, and the step is pushed away from the summed hit
        // directions by the deepest penetration.
        Vector2 lastPos = _shadow.position;

        RaycastHit2D hit = Physics2D.Linecast(_shadow.position, (Vector2)_shadow.position + velocity, collisionLayer);

        if (hit)
        {
            float dist = Vector2.Distance(_shadow.position, hit.point);
            velocity = velocity.normalized * (dist - radius);
        }

        Vector2 pos = _shadow.position.ToVector2() + velocity;
        Vector2 totalDir = Vector2.zero;
        
        float maxDist = 0;

        for ( int i = 0; i < rayCount; i++ )
        {
            // Calculate ray angle
            int angle = (360 / rayCount) * i;

            // Calculate ray direction
            Vector2 rayDir = Quaternion.AngleAxis(angle, Vector3.back) * Vector2.up;
            rayDir = rayDir.normalized;

            Debug.DrawRay(pos, rayDir * radius, Color.yellow);

            RaycastHit2D collision = Physics2D.Raycast(pos, rayDir, radius, collisionLayer);
            if (collision)
            {
                Debug.DrawRay(pos, rayDir * radius, Color.red);

                if (totalDir == Vector2.zero)
                    totalDir = rayDir;
                else
                    totalDir += rayDir;

                float dist = radius - collision.distance;
                if( dist > maxDist )
                {
                    maxDist = dist;
                }
            }
        }

        if( totalDir != Vector2.zero )
        {
            // The push is capped at the step's own length so it cannot exceed the move.
            float newMaxDist = Vector2.Distance(_shadow.position, (Vector2)_shadow.position + velocity);
            if (maxDist > newMaxDist)
                maxDist = newMaxDist;

            totalDir = -totalDir.normalized;
            totalDir *= maxDist;

            velocity += totalDir;
        }
    }
    
    void HandleCollision3(ref Vector2 velocity)
    {
        // Rays start on the circle's rim and are cast along the step. Rays facing away from the
        // stick direction are skipped. The result is rescaled to the largest distance by which the
        // step overran a hit.
        Vector2 velDir = velocity.normalized;

        float maxDist = 0;

        Vector2 totalDir = Vector2.zero;

        for ( int i = 0; i < rayCount; i++ )
        {
            // Calculate ray angle
            int angle = (360 / rayCount) * i;

            // Calculate ray direction
            Vector2 rayDir = Quaternion.AngleAxis(angle, Vector3.back) * Vector3.up;
            rayDir = rayDir.normalized;

            Vector2 rayPos = _shadow.position.ToVector2() + rayDir * radius;

            // Check if moving towards raycast
            float dot = Vector2.Dot(GameManager.InputDeviceController.PlayerInputProfile.LeftStick.Value.normalized, rayDir);
            if (dot < 0) continue;

            Debug.DrawLine(rayPos, rayPos + velocity, Color.yellow);
            RaycastHit2D collision = Physics2D.Raycast(rayPos, velDir, velocity.magnitude, collisionLayer);
            if ( collision )
            {
                float dist = velocity.magnitude - collision.distance;
                Debug.Log(dist);
                if (dist > maxDist)
                    maxDist = dist;

                if (totalDir == Vector2.zero)
                    totalDir = rayDir;
                else
                    totalDir += rayDir;
            }
        }

        if( totalDir != Vector2.zero )
        {
            totalDir = totalDir.normalized;
            totalDir = -totalDir;

            velocity += totalDir;
            velocity = velocity.normalized * maxDist;
        }
    }
    
    void HandleCollision4(ref Vector2 velocity)
    {
        Vector2 pos = _shadow.position;
        Vector2 dir = velocity.normalized;

        // Hits fill the buffer from index 0 and the rest keeps whatever it held, which is why the
        // loop checks for a collider and the buffer is cleared at the end.
        Physics2D.CircleCastNonAlloc(pos, radius, dir, hits, velocity.magnitude, collisionLayer);

        Vector2 totalDir = Vector2.zero;
        for ( int i = 0; i < hits.Length; i++ )
        {
            RaycastHit2D hit = hits[i];
            if( hit.collider != null )
            {
                Debug.Log(hit.transform.name);

                // A distance of 0 means the circle already overlaps at the cast's start. When the
                // contact lies above the shadow, the transform drops by that vertical gap plus
                // radius.
                if( hit.distance == 0 )
                {
                    Debug.Log("reposiciono");
                    if (hit.point.x > _shadow.position.x)
                    {
                        Debug.Log("Izda");
                    }
                    else if (hit.point.x < _shadow.position.x)
                    {
                        Debug.Log("Dcha");
                    }

                    if (hit.point.y > _shadow.position.y)
                    {
                        Debug.Log("Debajo");

                        transform.position = new Vector3( transform.position.x, transform.position.y - (hit.point.y - _shadow.position.y) - radius, transform.position.z );
                    }
                    else if (hit.point.y < _shadow.position.y)
                    {
                        Debug.Log("Arriba");
                    }
                }

                // This projects the step onto the surface normal and subtracts it, leaving a
                // slide. For example, a step of (1,-1) against a floor normal (0,1) gives dot -1,
                // part (0,-1), and a final step of (1,0).
                float dot = Vector2.Dot(velocity, hit.normal );
                Vector2 part = hit.normal.normalized * dot;
                totalDir += part;

                Debug.DrawRay(hit.point, velocity, Color.yellow);
                Debug.DrawRay(hit.point, -totalDir, Color.red);
            }
        }

        if (totalDir != Vector2.zero)
            velocity -= totalDir;

        System.Array.Clear(hits, 0, hits.Length);
    }
    
    void HandleCollisionLorritro(ref Vector2 velocity)
    {
        Vector2 pos = _shadow.position;
        Vector2 dir = velocity;

        hits = Physics2D.CircleCastAll(pos, radius, dir, velocity.magnitude, collisionLayer);

        if(hits != null && hits.Length > 0)
        {
            Vector2 totalDir = Vector2.zero;
            for ( int i = 0; i < hits.Length; i++ )
            {
                RaycastHit2D hit = hits[i];

                // This is the same projection as HandleCollision4 with the sign folded into the
                // dot, applied to every hit CircleCastAll returns.
                float dot = Vector2.Dot(-velocity, hit.normal);
                totalDir += dot * hit.normal;
                Debug.Log(totalDir);

                Debug.DrawRay(pos, dot * hit.normal, Color.red);
            }
            Debug.DrawRay(pos, totalDir, Color.blue);

            velocity += totalDir;
        }
    }
}
