using System;
using UnityEngine;

namespace CrossingSouls.Combat
{
    /// <summary>
    /// How an attack's damage is counted: a fixed amount, or a fraction of the receiver's total health.
    /// </summary>
    public enum DamageTypes
    {
        Fixed,
        Percentage
    }

    [Serializable]
    public struct HitOptions
    {
        public bool ignoreLevels;
        public bool friendlyFire;
        public bool unblockable;
        public float horizontalHitPushForce;
        public float horizontalHitPushTime;
    }

    [Serializable]
    public struct DamageOptions
    {
        public DamageTypes damageType;
        public float damageOnHit;
    }

    [Serializable]
    public struct AttackOptions
    {
        public float horizontalPushForce;
        public float horizontalPushTime;
    }

    /// <summary>
    /// One attack as its receivers see it. A value: each configured attack gets a new AttackID (0 = never
    /// configured), and receivers that remember their last hits tell attacks apart by it.
    /// </summary>
    [Serializable]
    public struct AttackInfo
    {
        public delegate void AttackInfoDelegate(ObjectWorldPosition receiver, AttackInfo attackInfo);

        private static long _lastAttackID;

        [SerializeField] private HitOptions _hitOptions;
        [SerializeField] private DamageOptions _damageOptions;
        [SerializeField] private AttackOptions _attackOptions;

        public ObjectWorldPosition Attacker { get; private set; }
        public long AttackID { get; private set; }
        public Vector2 AttackDirection { get; set; }
        public AttackInfoDelegate OnAttackAccepted { get; set; }
        public AttackInfoDelegate OnAttackFinished { get; set; }
        public HitOptions HitOptions { get { return _hitOptions; } set { _hitOptions = value; } }
        public DamageOptions DamageOptions { get { return _damageOptions; } set { _damageOptions = value; } }
        public AttackOptions AttackOptions { get { return _attackOptions; } set { _attackOptions = value; } }

        /// <summary>
        /// An attack of a fixed damage, configured with no direction.
        /// </summary>
        public AttackInfo(ObjectWorldPosition attacker, float damage) : this()
        {
            _damageOptions.damageType = DamageTypes.Fixed;
            _damageOptions.damageOnHit = damage;
            ConfigureAttack(attacker, Vector2.zero);
        }

        /// <summary>
        /// Makes this a new attack of the attacker towards the direction, keeping the delegates already set.
        /// </summary>
        public void ConfigureAttack(ObjectWorldPosition attacker, Vector2 direction)
        {
            Attacker = attacker;
            AttackDirection = direction;
            AttackID = ++_lastAttackID;
        }

        public void ConfigureAttack(ObjectWorldPosition attacker, Vector2 direction, AttackInfoDelegate onAccepted, AttackInfoDelegate onFinished)
        {
            ConfigureAttack(attacker, direction);
            OnAttackAccepted = onAccepted;
            OnAttackFinished = onFinished;
        }

        public override bool Equals(object obj)
        {
            return obj is AttackInfo && ((AttackInfo)obj).AttackID == AttackID;
        }

        public override int GetHashCode()
        {
            return AttackID.GetHashCode();
        }
    }

    /// <summary>
    /// The hitbox of a melee attack, with its offset and size for each viewing direction.
    /// </summary>
    [Serializable]
    public struct HitboxOptions
    {
        [Serializable]
        public struct AreaParameters
        {
            public Vector2 offset;
            public Vector2 size;
        }

        public Collider2D shape;
        public AreaParameters[] areaDirections;
    }
}
