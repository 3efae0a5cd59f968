/*
 * Models a wall that breaks only when an attacker tagged Bomb or Destructible hits it, and saves
 * whether it is broken. Awake registers it with SerializedManager under its unique ID and caches
 * its child colliders and particles. Start pools five copies of each debris prefab. Breaking runs
 * the attack callbacks, flashes, triggers the Destroy animation, spawns pooled debris and disables
 * both colliders. Loading a broken state skips those effects and jumps straight to the end of the
 * Destroyed animation.
 */
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.SaveSystem;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using UnityEngine;
using VoxelBusters.RuntimeSerialization;

[RuntimeSerializable]
public class DestructibleWall : MonoBehaviour, IRuntimeSerializable
{   
    public string UniqueID { get { return _uniqueID; } }

    public Debris[] debris;

    private ObjectWorldPosition _objectWorldPosition;
    private Animator _animator;

    private Collider2D _collider, _damageArea;
    private ParticleSystem _particleSystem;

    /// <summary>
    /// Set once on breaking, after which later hits return early; it is the only value written to
    /// save data.
    /// </summary>
    private bool _isDestroy;

    [UniqueIdentifier, SerializeField]
    private string _uniqueID;

    #region MonoBehaviours

    void Awake()
    {
        SerializedManager.Add(UniqueID, this);
        _animator = GetComponent(typeof(Animator)) as Animator;
        _objectWorldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        _collider = transform.FindChild("Collider").GetComponent(typeof(Collider2D)) as Collider2D;
        _damageArea = transform.FindChild("DamageArea").GetComponent(typeof(Collider2D)) as Collider2D;
        _particleSystem = transform.FindChild("VFX").GetComponent(typeof(ParticleSystem)) as ParticleSystem;
    }

    void Start()
    {
        CreatePool(5);
    }

    #endregion

    #region Damageable Implementation

    void TakeDamage(AttackInfo attackInfo)
    {
        if (_isDestroy || (attackInfo.Attacker.tag != "Bomb" && attackInfo.Attacker.tag != "Destructible"))
            return;

        _isDestroy = true;
        // OnAttackAccepted runs before the break effects and OnAttackFinished after them, each
        // only when set.
        if (attackInfo.OnAttackAccepted != null)
        {
            attackInfo.OnAttackAccepted(_objectWorldPosition, attackInfo);
        }

        _objectWorldPosition.SpriteRenderer.material.Flash(this);

        _animator.SetTrigger("Destroy");

        InstantiateDebris();

        _collider.enabled = false;
        _damageArea.enabled = false;

        if (attackInfo.OnAttackFinished != null)
        {
            attackInfo.OnAttackFinished(_objectWorldPosition, attackInfo);
        }
    }

    #endregion

    #region Private API

    protected virtual void InstantiateDebris()
    {
        _particleSystem.Play();
        foreach (var item in debris)
        {
            // One pooled instance per debris entry, placed at the wall's shadow on its current
            // level.
            PrefabPoolingManager.Instance.GetPooledPrefab(item.gameObject, _objectWorldPosition.ShadowTransform.position, _objectWorldPosition.CurrentLevel);
        }
    }

    /// <summary>
    /// Creates a pool of each debris element's prefab.
    /// </summary>
    private void CreatePool(int num)
    {
        foreach (var item in debris)
        {
            PrefabPoolingManager.Instance.CreatePool(item.gameObject, num, false);
        }
    }

    #endregion

    #region IRuntimeSerialization Implementation

    public void WriteSerializationData(RuntimeSerializationInfo _info)
    {
        _info.AddValue<bool>("_isDestroy", _isDestroy);
    }

    public object ReadSerializationData(RuntimeSerializationInfo _info)
    {
        _isDestroy = _info.GetValue<bool>("_isDestroy");
        if (_isDestroy)
        {
            // Normalized time 1 puts the animator at the last frame of Destroyed, showing the wall
            // already broken without debris or particles.
            _animator.Play("Destroyed", 0, 1);
            _collider.enabled = false;
            _damageArea.enabled = false;
        }
        return this;
    }

    #endregion
}
