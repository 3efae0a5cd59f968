/*
 * Controls a homing rocket that flies along its up axis. Half a second after spawning it starts
 * homing on the player while its speed is tweened to MissileSpeed. It plays a warning at
 * WarningTime and explodes at DestroyTime or on touching the player's damage area. Both paths end
 * in VisualExplosion, which shows a pooled explosion, hides the rocket and disables its damage
 * collider.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;

public class RocketBehaviour : MonoBehaviour
{
    public float MissileSpeed;
    public float MissileStartSpeed;
    public float DestroyTime;
    public float WarningTime;
    public GameObject Explosion;
    public float lastTurn;

    [SerializeField] private ShakePreset explosionShakePreset;

    private Rigidbody2D rocketRigidbody;
    private Transform _playerTransform;
    private CircleCollider2D rocketCollider;
    private Animator _animator;
    private SpriteRenderer _spriteRenderer;
    private ParticleSystem _smokeParticles;
    public float damage = 10;
    public float turn = 10;
    float counter;

    float actualSpeed;
    bool flag;

    void Awake()
    {
        this.rocketRigidbody = GetComponent<Rigidbody2D>();
        // The rocket needs child objects named DamageArea, Smoke and Sprite, and an object tagged
        // ArcadePlayer must exist. The Explosion pool is prepared here so that VisualExplosion can
        // draw from it.
        this.rocketCollider = transform.Find("DamageArea").GetComponent<CircleCollider2D>();
        this._playerTransform = GameObject.FindWithTag("ArcadePlayer").transform;
        this._smokeParticles = transform.FindChild("Smoke").GetComponent<ParticleSystem>();
        _spriteRenderer = transform.FindChild("Sprite").GetComponent<SpriteRenderer>();
        this.actualSpeed = this.MissileStartSpeed;
        this._animator = GetComponent(typeof(Animator)) as Animator;

        Singleton<PrefabPoolingManager>.Instance.CreatePool(this.Explosion, 10, false);
    }

    void Start()
    {

        Invoke("Explode", DestroyTime);
        Invoke("WarningAnimation", WarningTime);
    }

    void FixedUpdate()
    {
        // In FixedUpdate, Time.deltaTime is the fixed step, so counter measures elapsed physics
        // time and homing begins after 0.5 s.
        counter += Time.deltaTime;
        if (counter >= .5f && !flag)
        {
            flag = true;
            DOTween.To(() => actualSpeed, x => actualSpeed = x, MissileSpeed, .5f);
        }

        if (flag && this._playerTransform != null)
        {
            // The look rotation points away from the player, and only its z part is kept so the
            // rocket turns in the 2D plane. With a 0.02 s step and turn set to 10, it closes 20%
            // of the remaining angle each step.
            Quaternion rotPlayerFollow = Quaternion.LookRotation(transform.position - _playerTransform.position, Vector3.forward);
            rotPlayerFollow.x = 0f;
            rotPlayerFollow.y = 0f;
            transform.rotation = Quaternion.Slerp(transform.rotation, rotPlayerFollow, Time.deltaTime * turn);
        }
        // Velocity is set again every step from the current heading, so each turn changes the
        // flight path at once.
        rocketRigidbody.velocity = transform.up * actualSpeed;
    }

    void WarningAnimation()
    {
        this._animator.SetTrigger("Warning");
    }

    void Explode()
    {
        CancelInvoke("Explode");
        // The damage collider's transform grows to scale 2 over half a second before the visual
        // explosion plays.
        this.rocketCollider.transform.DOScale(2, 0.5f).OnComplete(() => { VisualExplosion(); });
    }

    void ExplodeCrash()
    {
        CancelInvoke("ExplodeCrash");
        CancelInvoke("Explode");
        VisualExplosion();
    }

    void VisualExplosion()
    {
        Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(Explosion, this.transform.position, 0);
        this._smokeParticles.Stop();
        this._spriteRenderer.enabled = false;
        this.rocketCollider.enabled = false;

        if (this.explosionShakePreset != null)
        {
            GameManager.CSCamera.Shake(this.explosionShakePreset);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTagAndLayer("ArcadePlayer", "DamageArea"))
        {
            // TakeDamage is sent up the hierarchy of the hit collider, with damage as its
            // argument.
            other.SendMessageUpwards("TakeDamage", damage);
            ExplodeCrash();
        }
    }
}
