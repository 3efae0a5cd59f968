/*
 * A projectile that falls from above and explodes when its sprite lands, damaging every collider
 * inside a circle instead of the one it touched. Instantiate places its sprite high above its
 * shadow level; CSRigidbody's OnSpriteLanded event then calls Explode, which runs area damage,
 * particles and camera shake before deactivating the object.
 */
using UnityEngine;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.TileDev;
using Com.LuisPedroFonseca.ProCamera2D;

[RequireComponent(typeof(ObjectWorldPosition))]
[RequireComponent(typeof(CSRigidbody))]
public class DroppableProjectile : Projectile {


    [Header("Droppable Projectile Setup")]
    [SerializeField]
    private float attackAreaRadius;
    [SerializeField]
    private ShakePreset shake;



    /// <summary>
    /// Base OnEnable is not called, so this type neither listens for wall hits nor schedules the
    /// automatic disable; removing before adding keeps one subscription across re-enables.
    /// </summary>
    protected override void OnEnable()
    {
        _csRigidbody.OnSpriteLanded -= OnSpriteLandedHandler;
        _csRigidbody.OnSpriteLanded += OnSpriteLandedHandler;
    }



    protected override void OnDisable()
    {
        _csRigidbody.OnSpriteLanded -= OnSpriteLandedHandler;
    }

    protected void OnSpriteLandedHandler(Tile onTileLanded)
    {
        Explode(null, false);
    }

    public override void Explode(Collider2D colliderHit, bool hitIgnored)
    {
        CancelInvoke();
        LookForDamage(colliderHit);
        ExplodeVisualEffects();
        DisableProjectile();

    }

    protected override void LookForDamage(Collider2D collider)
    {
        // The collider argument is not used; hits come from the rigidbody's collision layer mask,
        // and each one goes through the base check that skips null colliders and ignored tags.
        Collider2D[] cols = Physics2D.OverlapCircleAll(_objectWorldPosition.CurrentPosition, attackAreaRadius, _csRigidbody.collisionLayer);

        if (cols != null && cols.Length > 0)
        {
            for (int i = 0; i < cols.Length; i++)
            {
                base.LookForDamage(cols[i]);
            }
        }
    }

    protected override void ExplodeVisualEffects()
    {
        if (destroyParticles != null) ProjectileDestroyParticles.Instantiate(destroyParticles, _objectWorldPosition.ShadowTransform.position, 0, _objectWorldPosition.ShadowLevel);
        if (shake != null) ProCamera2DShake.Instance.Shake(shake);
    }


    public static DroppableProjectile Instantiate(GameObject prefab, Vector3 position, int level, AttackInfo.AttackInfoDelegate OnAttackAccepted = null)
    {
        DroppableProjectile _bombClone = PrefabPoolingManager.Instance.GetPooledPrefab(prefab, position, level).GetComponent<DroppableProjectile>();
        // Level 0 gives CurrentLevel 17 and a sprite offset of 17 × 0.64 = 10.88 above the
        // object's origin.
        _bombClone._objectWorldPosition.CurrentLevel = level + 17;
        _bombClone._objectWorldPosition.ShadowLevel = level;

        Vector2 localpos = Vector2.zero;
        localpos.y = _bombClone._objectWorldPosition.CurrentLevel * 0.64f;
        _bombClone.transform.Find("Sprite").localPosition = localpos;
        _bombClone.attackInfo.OnAttackAccepted = OnAttackAccepted;

        return _bombClone;
    }


    public void PauseGravity(float seconds)
    {
        // The previous gravity scale is cached so the delayed action can restore it together with
        // the sprite's visibility.
        float gravityCache = _csRigidbody.gravityScale;
        _csRigidbody.gravityScale = 0;
        _objectWorldPosition.SpriteTransform.gameObject.SetActive(false);

        StartCoroutine(new WaitForSecondsWithAction(seconds, () => 
        { 
            _csRigidbody.gravityScale = gravityCache;
            _objectWorldPosition.SpriteTransform.gameObject.SetActive(true);
        }));

    }
}
