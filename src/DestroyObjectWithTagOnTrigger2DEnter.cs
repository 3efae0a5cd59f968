/*
 * Destroys any object entering this trigger whose tag and layer both match the configured values.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DestroyObjectWithTagOnTrigger2DEnter : MonoBehaviour
{
    public string tag;
    public LayerMask layer;

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (Utils.CompareTagAndLayer(other, tag, layer))
        {
            Destroy(other.gameObject);
        }
    }
}
