/*
 * Positions and rotates the fire point and weapon sprite to match an aim direction, then fires
 * projectiles from there. Each shot also places a pooled muzzle effect, shakes the camera in the
 * shot's direction and pushes the player back. Init must run before Shoot or HandleRotation,
 * because they use the CharacterManager and PixelRotation it caches.
 */
namespace CrossingSouls.Player
{
  using CrossingSouls.Combat;
  using Com.LuisPedroFonseca.ProCamera2D;
  using UnityEngine;

  public class CharacterShootingWeapon : MonoBehaviour
  {
    [SerializeField] public Transform firePoint;
    [SerializeField] public float firePointDistance;
    /// <summary>
    /// Serialized shake settings; Awake copies them into _shakePresetBackup, and that copy is the
    /// one used.
    /// </summary>
    [SerializeField] private ShakePreset shakePreset;

    private ShakePreset _shakePresetBackup;
    private CharacterManager _characterManager;
    private SpriteRenderer _spriteRenderer;
    private PixelArtRotation.PixelRotation _spriteRotation;

    #region public interface
    public void Init()
    {
      _characterManager = transform.parent.parent.GetComponent(typeof(CharacterManager)) as CharacterManager;
      _spriteRenderer = GetComponent(typeof(SpriteRenderer)) as SpriteRenderer;
      _spriteRotation = GetComponent(typeof(PixelArtRotation.PixelRotation)) as PixelArtRotation.PixelRotation;
    }

    void Awake()
    {
      // A separate instance lets Shoot set InitialAngle per shot without changing the serialized
      // preset; if no preset is set, the new instance keeps its default values.
      _shakePresetBackup = ScriptableObject.CreateInstance(typeof(ShakePreset)) as ShakePreset;

      if (shakePreset != null)
      {
        _shakePresetBackup.Duration = shakePreset.Duration;
        _shakePresetBackup.IgnoreTimeScale = shakePreset.IgnoreTimeScale;
        _shakePresetBackup.Randomness = shakePreset.Randomness;
        _shakePresetBackup.Rotation = shakePreset.Rotation;
        _shakePresetBackup.Smoothness = shakePreset.Smoothness;
        _shakePresetBackup.Strength = shakePreset.Strength;
        _shakePresetBackup.Vibrato = shakePreset.Vibrato;
        // A fixed initial angle makes the shake follow the angle that Shoot writes in.
        _shakePresetBackup.UseRandomInitialAngle = false;
        _shakePresetBackup.InitialAngle = 0;
      }
    }

    void Start()
    {

    }

    void Update()
    {

    }

    void LateUpdate()
    {

    }

    public Projectile Shoot(Vector2 aimingDirection, GameObject projectilePrefab, GameObject weaponMuzzle, float shadowOffset, int level, float projectileSpeed, AttackInfo.AttackInfoDelegate OnAttackEnterDelegate)
    {
      HandleRotation(aimingDirection);

      // Disperse projectile
      int disperseVertically = Random.Range(-1, 2);
      // Random.Range(-1, 2) returns -1, 0 or 1, so the spawn point moves diagonally by -0.04, 0 or
      // +0.04 on both axes.
      Vector2 disperseVector = Vector2.one * disperseVertically * 0.04f;

      // Instantiate projectile 
      if (projectilePrefab != null)
      {
        // Velocity is the fire point's local right axis scaled by speed, so the projectile follows
        // the rotation HandleRotation just set.
        Projectile projectile = Projectile.Instantiate(projectilePrefab, firePoint.position + (Vector3)disperseVector, firePoint.transform.rotation * Vector2.right * projectileSpeed, shadowOffset, level, OnAttackEnterDelegate);

        // Activate weapon muzzle effects
        if (weaponMuzzle != null)
          Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(weaponMuzzle, firePoint.position + (Vector3)disperseVector, _characterManager.Parent.PlayerWorldPosition.ShadowLevel);

        //Camera shake on attack
        _shakePresetBackup.InitialAngle = projectile.RotationAngle;
        // The shake starts at the projectile's rotation angle.
        GameManager.CSCamera.Shake(_shakePresetBackup);

        // Alter character position based on the firing
        _characterManager.Parent.CSRigidbody.AddHorizontalForce(-firePoint.right, 0.08f, 0.1f);
        // Recoil pushes the player opposite to the fire point's right axis.
        return projectile;
      }

      // With no prefab nothing fires, and the caller skips its hit check.
      return null;
    }

    public void ToggleWeapon(bool status)
    {
      // Showing or hiding the weapon only switches its SpriteRenderer.
      if (_spriteRenderer != null)
        _spriteRenderer.enabled = status;
    }

    public void HandleRotation(Vector2 aimingDirection)
    {
      // The fire point sits firePointDistance along the aim direction plus 0.2 higher; e.g. aim
      // (1,0) with distance 0.5 puts it at (x+0.5, y+0.2).
      Vector2 weaponOffset = (Vector2)transform.position + aimingDirection * firePointDistance;
      firePoint.transform.position = new Vector3(weaponOffset.x, weaponOffset.y + 0.2f, 0);

      // Calculate rotation
      int angle = (int)(Mathf.Atan2(aimingDirection.y, aimingDirection.x) * Mathf.Rad2Deg);
      // The angle is cast to int, so the fire point and the pixel-art sprite turn in whole
      // degrees, e.g. 30.7 becomes 30.
      firePoint.transform.rotation = Quaternion.Euler(0, 0, angle);

      // Rotate weapon sprite
      _spriteRotation.Angle = angle;
    }
    #endregion
  }
}
