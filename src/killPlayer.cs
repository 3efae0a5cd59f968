/*
 * Debug helper. Pressing K passes -5 to the active character's UpdateHealth, and pressing F
 * freezes the game with the VeryHigh template and logs when the freeze ends. In the editor it
 * draws the velocity, the unit normal and the velocity with its normal component removed.
 */
using UnityEngine;

public class killPlayer : MonoBehaviour {
    public Vector2 vector;
    public Vector2 normal;
    public float speed;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetKeyDown(KeyCode.K))
        {
            Singleton<CrossingSouls.Player.PlayerManager>.Instance.ActiveCharacter.CharacterHealth.UpdateHealth(-5f);
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            GameManager.FreezeGame(GameManager.FreezeTemplates.VeryHigh, 0, () => { Debug.Log("Fin del Frezze"); });
        }
	}

    void OnDrawGizmos()
    {
        Vector2 normalVelocity = vector.normalized * speed;
        Vector2 nomalizedNormal = normal.normalized;
        Gizmos.color = Color.magenta;
        Gizmos.DrawRay(transform.position, normalVelocity);
        Gizmos.DrawRay(transform.position, nomalizedNormal);
        Gizmos.color = Color.blue;
        Vector2 vectorDot = Vector3.Project(normalVelocity, nomalizedNormal);
        // Removing the projection onto the normal leaves the part along the surface. For example,
        // velocity (2, -2) with normal (0, 1) gives (2, 0).
        Vector2 reflection = normalVelocity - vectorDot ;
        Gizmos.color = Color.black;
        // The 0.04 offset keeps this ray from overlapping the others.
        Gizmos.DrawRay((Vector2)transform.position + Vector2.one * 0.04f, reflection);

    }
}
