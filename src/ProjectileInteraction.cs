/*
 * Makes the trail's particle material show the projectile's sprite and then deactivates the trail
 * object. Awake finds both renderers by fixed paths under the root transform. Start runs after
 * Awake and turns the sprite's pixel rectangle within its texture into a UV scale and offset.
 */
using UnityEngine;

public class ProjectileInteraction : MonoBehaviour
{
    [SerializeField]
    private AudioClip damageAudioClip;
    private SpriteRenderer _projectileSprite;
    private ParticleSystemRenderer _particleSystem;
    private long _lastAttackID;
    private Material _particleSystemMat;

    void Awake()
    {
        _projectileSprite = transform.root.Find("Projectile/Sprite").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
        _particleSystem = transform.root.Find("Trail").GetComponent(typeof(ParticleSystemRenderer)) as ParticleSystemRenderer;
    }

    void Start()
    {
        _particleSystemMat = _particleSystem.material;
        _particleSystemMat.mainTexture = _projectileSprite.sprite.texture;
        float textureWidth = _projectileSprite.sprite.texture.width;
        float textureHeight = _projectileSprite.sprite.texture.height;
        Rect textureRect = _projectileSprite.sprite.rect;
        // For example, a 32x32 sprite at (64,0) in a 256x128 texture gives a scale of (0.125,0.25)
        // and an offset of (0.25,0).
        float w = textureRect.width / textureWidth;
        float h = textureRect.height / textureHeight;
        float x = textureRect.x / textureWidth;
        float y = textureRect.y / textureHeight;

        _particleSystemMat.SetTextureScale("_MainTex", new Vector2(w, h));
        _particleSystemMat.SetTextureOffset("_MainTex", new Vector2(x, y));
        _particleSystem.gameObject.SetActive(false);
    }


}
