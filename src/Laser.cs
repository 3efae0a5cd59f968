/*
 * Moves a laser back and forth between two points and damages a player damage area that touches
 * it. If the player's sprite height is above 0.25, collision with that collider is switched off
 * instead, until the player leaves the trigger. The push direction is limited to one axis, based
 * on the parent's name. An accepted hit plays a sound and a particle effect at the receiver.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls;
using CrossingSouls.Combat;
using CrossingSouls.Player;

public class Laser : MonoBehaviour
{
    public Transform pointA;
    public Transform pointB;

    [Header("Movement Logic")]
    public float speed = 3f;
    public float waitTimeOnArrive = 1f;

    [Header("Damage Beheviour")]
    public AttackInfo attackInfo;

    [Space(20)]
    public AudioClip damageClip;
    public ParticleSystem hitFX;

    ObjectWorldPosition _owp;
    Collider2D _collider2D;
    AudioSource _audioSource;

    #region Unity Methods
    void Awake()
    {
        _owp = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        _collider2D = GetComponentInChildren(typeof(Collider2D)) as Collider2D;

        _audioSource = GetComponent(typeof(AudioSource)) as AudioSource;
    }
    void Update()
    {
        // PingPong over Time.time makes v rise from 0 to 1 and fall back, each leg taking 1/speed
        // seconds. With speed 3, each leg lasts about 0.33 s, tied to elapsed time rather than
        // frame count.
        float v = Mathf.PingPong(Time.time * speed, 1.0f);
        Vector2 newPos = Vector2.Lerp(pointA.position, pointB.position, v);

        // Keeps the current z so only x and y follow the path.
        transform.position = new Vector3(newPos.x, newPos.y, transform.position.z);
    }
    void OnTriggerEnter2D(Collider2D player)
    {
        if (GameManager.State != GameManager.States.Playing)
            return;

        if (Utils.CompareTagAndLayer(player, "Player", "DamageArea"))
        {
            // A sprite raised above 0.25 counts as passing over the beam.
            if (PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.SpriteHeight > 0.25f)
            {
                // OnTriggerExit2D turns this collision back on once it finds the pair ignored.
                Physics2D.IgnoreCollision(player, _collider2D, true);
            }
            else
            {
                {
                    // Points from the laser's shadow to the player. One component is then zeroed:
                    // y only under a parent whose name contains Vertical, otherwise x only. For
                    // example, (0.6,0.8) becomes (0,0.8) or (0.6,0), without renormalizing.
                    attackInfo.AttackDirection = (PlayerManager.Instance.ActiveCharacter.Parent.PlayerWorldPosition.CurrentPosition - (Vector2)_owp.ShadowTransform.position).normalized;

                    if(transform.parent.name.Contains("Vertical"))
                    {
                        attackInfo.AttackDirection = new Vector2(0f, attackInfo.AttackDirection.y);
                    }
                    else
                    {
                        attackInfo.AttackDirection = new Vector2(attackInfo.AttackDirection.x, 0f);
                    }
                }

                attackInfo.ConfigureAttack(_owp, attackInfo.AttackDirection, OnAttackAccepted, null);

                // SendMessageUpwards calls TakeDamage on the collider's object and on its
                // ancestors.
                player.SendMessageUpwards("TakeDamage", attackInfo);
            }
        }
    }
    void OnAttackAccepted(ObjectWorldPosition receiver, AttackInfo attackInfo)
    {
        // Stopping first restarts the clip from its beginning on each accepted hit.
        _audioSource.Stop();
        _audioSource.clip = damageClip;
        _audioSource.Play();

        hitFX.transform.position = receiver.transform.position;
        hitFX.Play();
    }
    void OnTriggerExit2D(Collider2D player)
    {
        if (GameManager.State != GameManager.States.Playing)
            return;

        if (Utils.CompareTagAndLayer(player, "Player", "DamageArea"))
        {
            if (Physics2D.GetIgnoreCollision(player, _collider2D))
            {
                Physics2D.IgnoreCollision(player, _collider2D, false);
            }
        }
    }
    IEnumerator WaitForReactive(float time, Collider2D other)
    {
        yield return new WaitForSeconds(time);
        Physics2D.IgnoreCollision(other, _collider2D, false);
    }
    #endregion
}
