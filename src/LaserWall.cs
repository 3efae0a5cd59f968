/*
 * A static laser barrier. While the game is playing, it sends an attack with zero direction to any
 * player damage area entering its trigger. Once the attack is accepted, it plays a sound and a hit
 * particle at the receiver.
 */
using UnityEngine;
using CrossingSouls;
using CrossingSouls.Combat;


class LaserWall : MonoBehaviour
{
    [Header("Damage Beheviour")]
    public AttackInfo attackInfo;

    [Space(20)]
    public AudioClip damageClip;
    public ParticleSystem hitFX;

    ObjectWorldPosition _owp;
    AudioSource _audioSource;

    #region Unity Methods
    void Awake()
    {
        _owp = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
    }
    void OnTriggerEnter2D(Collider2D player)
    {
        if (GameManager.State != GameManager.States.Playing)
            return;

        if (Utils.CompareTagAndLayer(player, "Player", "DamageArea"))
        {
            // Vector2.zero gives the hit no push direction.
            attackInfo.ConfigureAttack(_owp, Vector2.zero, OnAttackAccepted, null);

            // TakeDamage is looked for on the collider's object and its ancestors.
            player.SendMessageUpwards("TakeDamage", attackInfo);
        }
    }

    void OnAttackAccepted(ObjectWorldPosition receiver, AttackInfo attackInfo)
    {
        // Stopping first restarts the damage clip from its beginning on every accepted hit.
        _audioSource.Stop();
        _audioSource.clip = damageClip;
        _audioSource.Play();

        hitFX.transform.position = receiver.transform.position;
        hitFX.Play();
    }
    #endregion
}
