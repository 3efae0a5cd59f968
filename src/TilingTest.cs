/*
 * Scrolls a tiled sprite. The child named Sprite is scaled to size, and a per-instance copy of its
 * material gets tiling equal to that size and an offset advanced by speed every frame.
 */
using UnityEngine;

public class TilingTest : MonoBehaviour {
    private SpriteRenderer _spriteRenderer;
    private Material _material;
    private Vector2 offset;

    public Vector2 size = Vector2.one;
    public Vector2 speed = Vector2.zero;
    
    protected SpriteRenderer spriteRenderer {
        get {
            if (_spriteRenderer == null) {
                _spriteRenderer = transform.FindChild("Sprite").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
            }
            return _spriteRenderer;
        }
    }

    protected virtual Material Material {
        get {
            if (_material == null) {
                // Copying the shared material and assigning the copy back keeps these changes off
                // other renderers that use the original.
                _material = new Material(spriteRenderer.sharedMaterial);
                spriteRenderer.sharedMaterial = _material;      
            }
            return _material;
        }
    }

    void OnValidate() {
        if (isActiveAndEnabled) {
            // Sizes below 1 are raised to 1 and written back. For example, (0.5, 3) becomes (1,
            // 3).
            var width = Mathf.Clamp(size.x, 1, Mathf.Infinity);
            var height = Mathf.Clamp(size.y, 1, Mathf.Infinity);

            this.size = new Vector2(width, height);

            this.spriteRenderer.transform.localScale = new Vector3(width, height, this.spriteRenderer.transform.localScale.z);

            this.Material.SetFloat("_TilingX", width);
            this.Material.SetFloat("_TilingY", height);
        }
    }

    void Update() {
        // For example, speed (0.5, 0) at 60 frames per second adds about 0.0083 to the x offset
        // each frame.
        offset += speed * Time.deltaTime;

        this.Material.SetFloat("_OffsetX", offset.x);
        this.Material.SetFloat("_OffsetY", offset.y);
    }
}
