/*
 * Holds an enemy's health, filters incoming attacks and, for each accepted hit, applies damage, a
 * hit animation, sounds, a push and a stun that pauses the AI until the hit animation ends.
 * TakeDamage is the entry point; HandleDamage either plays blocking effects or runs the damage
 * steps in a fixed order, with health updated first so the sprite, sound and push steps see the
 * new value. A lethal hit goes through EnemyManager.EnemyKilled and then a coroutine that fades or
 * waits before deactivating the object. A bomb stun freezes the animator and AI, and any accepted
 * hit ends it early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.Combat;
using DG.Tweening;
using CrossingSouls.HUD;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(EnemyManager), typeof(NodeCanvas.StateMachines.FSMOwner))]
public class EnemyDamage : MonoBehaviour
{
    [SerializeField] protected bool showHealthBar;
    [SerializeField] protected Color fadeColor;
    [SerializeField] protected GameManager.FreezeTemplates freezeTime;
    [SerializeField] protected float freezeDelay;
    [SerializeField] protected float deathPushDistance;
    [SerializeField] protected float deathPushTime;
    [SerializeField] protected bool instantDeath;

    [Header("Damage Setup")]
    [SerializeField] protected bool cancelAttack = true;
    [SerializeField] protected bool applyPush = true;
    [SerializeField] protected float pushMultiplier = 1.0f;

    [Header("Blocking")]
    [SerializeField] protected bool blocking;

    [Header("Death Setup")]
    [SerializeField] protected float timeUntilDestroy = 5;
    [SerializeField] protected bool deathEffects = true;

    protected EnemyManager _enemyManager;
    protected Material _myMaterial;
    /// <summary>
    /// Recent attacks already applied, used to ignore the same attack arriving more than once;
    /// holds at most 10.
    /// </summary>
    protected List<AttackInfo> _hits;
    protected bool _damaged;
    /// <summary>
    /// AI state name recorded when a hit lands; EnemyCanGetHit compares it with "Attack".
    /// </summary>
    protected string _FSMStateWhenDamaged;
    protected Coroutine _lastCoroutine;
    protected string _enemyName;
    protected float _maxHealth;

    public float CurrentHealth { get; protected set; }

    protected virtual void Awake()
    {
        _enemyManager = GetComponent(typeof(EnemyManager)) as EnemyManager;
        _myMaterial = _enemyManager.EnemyRealm.Material;
        _hits = new List<AttackInfo>();
    }

    protected virtual void OnEnable()
    {
        // Health is re-read from the AI blackboard each time the component is enabled, so a
        // reactivated enemy starts at full health. The cast expects the "Health" variable to hold
        // a float and "Enemy Name" to hold a string.
        CurrentHealth = _maxHealth = (float)_enemyManager.AI.blackboard.GetVariable("Health").value;
        _enemyName = (string)_enemyManager.AI.blackboard.GetVariable("Enemy Name").value;
    }

    protected virtual void LateUpdate()
    {
        // Clears the damaged flag once animator layer 0 has left the "Hit" state; DamageStun waits
        // on this flag before restarting the AI.
        if (_damaged && !_enemyManager.EnemyAnimation.Animator.GetCurrentAnimatorStateInfo(0).IsName("Hit"))
        {
            _damaged = false;
        }
    }

    protected virtual void OnDisable()
    {
        StopAllCoroutines();
        _FSMStateWhenDamaged = string.Empty;
        _lastCoroutine = null;
    }

    private void OnDestroy()
    {
        // Destroys the material fetched from EnemyRealm in Awake when this component is destroyed.
        Destroy(_myMaterial);
    }

    public virtual void TakeDamage(AttackInfo attackInfo)
    {
        if (enabled == false)
        {
            return;
        }

        // Attacks from other enemies are ignored unless the hit allows friendly fire.
        if (attackInfo.Attacker.CompareTag("Enemy") && attackInfo.HitOptions.friendlyFire == false)
        {
            return;
        }

        // Attacker and enemy must be on the same ShadowLevel for the hit to count.
        if (attackInfo.Attacker.ShadowLevel != _enemyManager.ObjectWorldPosition.ShadowLevel)
        {
            return;
        }

        // If the enemy is already dead, don't take more damage
        if (CurrentHealth == 0)
        {
            return;
        }
        
        if (_hits.Contains(attackInfo))
        {
            return;
        }

        // Keeps the list at 10 entries: before an 11th distinct attack is added, the oldest one is
        // removed.
        if (_hits.Count == 10)
        {
            _hits.RemoveAt(0);
        }

        _hits.Add(attackInfo);
        HandleDamage(attackInfo);
    }

    protected virtual bool EnemyCanGetHit()
    {
        // True when cancelAttack is set, or when the enemy was not in its "Attack" state when hit.
        // With cancelAttack off, a hit during "Attack" still costs health but causes no flinch,
        // push or stun, so the attack continues.
        return ((cancelAttack
                || _FSMStateWhenDamaged != "Attack")
                && CurrentHealth >= 0);
    }

    protected virtual void HandleDamage(AttackInfo attackInfo)
    {
        if (attackInfo.OnAttackAccepted != null)
        {
            attackInfo.OnAttackAccepted(_enemyManager.ObjectWorldPosition, attackInfo);
        }

        // An accepted hit ends a bomb stun early. StopAllCoroutines stops every coroutine on this
        // component, including the stun timer, before the stun is undone.
        if (_stunnedByBomb)
        {
            StopAllCoroutines();
            FinishStunByBomb();
        }

        if (blocking == false)
        {
            // "Damaged" is the fallback name used when the AI is not running.
            _FSMStateWhenDamaged = "Damaged";

            if (_enemyManager.AI.isRunning)
            {
                _FSMStateWhenDamaged = _enemyManager.AI.currentStateName;
            }

            //============================================================
            UpdateHealth(attackInfo);
            UpdateSprite(attackInfo);
            CancelAttack();
            PlayDamageSound();
            ApplyPush(attackInfo);

            if (CurrentHealth <= 0 && deathEffects)
            {
                GameManager.FreezeGame(freezeTime, freezeDelay);
            }
        }
        else
        {
            PlayBlockingEffects();
        }
    }

    //======================================================================================
    //******************************** HANDLE DAMAGE ********************************
    //============================================================
    protected virtual void UpdateHealth(AttackInfo attackInfo)
    {
        // Fixed damage subtracts damageOnHit directly; any other type treats it as a fraction of
        // max health. With max health 100 and damageOnHit 0.25, that removes 25.
        if (attackInfo.DamageOptions.damageType == DamageTypes.Fixed)
        {
            CurrentHealth -= attackInfo.DamageOptions.damageOnHit;
        }
        else
        {
            CurrentHealth -= _maxHealth * attackInfo.DamageOptions.damageOnHit;
        }

        if (CurrentHealth <= 0)
        {
            // Health is clamped to 0 so later checks such as CurrentHealth == 0 in TakeDamage and
            // PlayDamageSound detect death.
            CurrentHealth = 0;

            _enemyManager.EnemyKilled();

            // Coroutines cannot be started on an inactive object, so the death fade or wait is
            // only started while it is active in the hierarchy.
            if (gameObject.activeInHierarchy)
            {
                if (deathEffects)
                {
                    StartCoroutine(FadeSpriteAndDisable());
                }
                else
                {
                    StartCoroutine(WaitAndDisable());
                }
            }
        }

        UpdateHealthBar();
    }

    //============================================================
    protected virtual void UpdateHealthBar()
    {
        float alpha = showHealthBar ? 0 : 3;
        HUDController.EnemyHealth.ShowHealth(_enemyName , _maxHealth, CurrentHealth, alpha, showHealthBar);
    }

    //============================================================
    protected virtual void UpdateSprite(AttackInfo attackInfo)
    {
        if (EnemyCanGetHit())
        {
            _enemyManager.EnemyAnimation.UpdateFlip(-attackInfo.AttackDirection);
            _enemyManager.EnemyAnimation.Damaged();

            // Because the enemies animations run on Update, if it's running on LateUpdate it doesn't
            // Make a full cycle, this is used to execute the animator animations faster in the LateUpdate
            // Method
            _enemyManager.EnemyAnimation.Animator.Update(Time.deltaTime);

            // The death animation is played after the hit animation has been triggered and
            // advanced one frame.
            if (CurrentHealth <= 0)
            {
                _enemyManager.EnemyAnimation.Die(instantDeath);
            }
            
            _damaged = true;
        }

        // The flash runs on every accepted hit, even when EnemyCanGetHit is false.
        Utils.Flash(_myMaterial, this);
    }

    //============================================================
    protected virtual void PlayDamageSound()
    {
        _enemyManager.EnemyAudio.PlayDamageHitClip();

        if (CurrentHealth == 0)
        {
            _enemyManager.EnemyAudio.PlayDeathClip();
        }
        else
        {
            _enemyManager.EnemyAudio.PlayDamageYellClip();
        }
    }

    //============================================================
    protected virtual void PlayBlockingEffects()
    {
        _enemyManager.EnemyAudio.PlayBlockingClip();
        _enemyManager.EnemyFXs.InstantiateBlockingParticlesPrefab();
    }

    //============================================================
    protected virtual void ApplyPush(AttackInfo attackInfo)
    {
        if (applyPush && EnemyCanGetHit())
        {
            _enemyManager.EnemyController.CSRigidbody.CancelAllForces();
            float pushDistance = attackInfo.HitOptions.horizontalHitPushForce * pushMultiplier;
            float pushTime = attackInfo.HitOptions.horizontalHitPushTime * pushMultiplier;

            // A lethal hit replaces the scaled push with the fixed deathPushDistance and
            // deathPushTime.
            if (CurrentHealth <= 0)
            {
                pushDistance = deathPushDistance;
                pushTime = deathPushTime;
            }
            
            _enemyManager.EnemyController.CSRigidbody.AddHorizontalForce(attackInfo.AttackDirection, pushDistance, pushTime);
        }

        // OnAttackFinished is invoked even when no push is applied.
        if (attackInfo.OnAttackFinished != null)
        {
            attackInfo.OnAttackFinished(_enemyManager.EnemyController.ObjectWorldPosition, attackInfo);
        }
    }

    //============================================================
    protected virtual void CancelAttack()
    {
        if (EnemyCanGetHit())
        {
            // Stopping the previous stun first means repeated hits restart it instead of running
            // several at once.
            if (_lastCoroutine != null) StopCoroutine(_lastCoroutine);
            _lastCoroutine = StartCoroutine(DamageStun());
        }
    }

    //============================================================
    protected virtual System.Collections.IEnumerator DamageStun()
    {
        _enemyManager.AI.StopBehaviour();
        _enemyManager.ResetCombatBehaviour();
        // The AI stays stopped until LateUpdate sees that the "Hit" animation has ended.
        while (_damaged)
        {
            yield return null;
        }

        // The AI is restarted only if the enemy is still alive and nothing else has already
        // started it.
        if (CurrentHealth > 0 && !_enemyManager.AI.isRunning)
        {
            _enemyManager.AI.StartBehaviour();
        }
    }

    private IEnumerator FadeSpriteAndDisable()
    {
        // Time passes during this first second even while the game is not in the Playing state.
        yield return new WaitForSeconds(1f);

        yield return StartCoroutine(FadeSpriteToColor(fadeColor));
        // When timeUntilDestroy is 0 or less, the body stays in fadeColor and the object is not
        // deactivated.
        if (timeUntilDestroy > 0)
        {
            yield return new WaitForSeconds(timeUntilDestroy);
            yield return StartCoroutine(FadeSpriteToColor(Color.clear));
            gameObject.SetActive(false);
        }
    }

    private IEnumerator FadeSpriteToColor(Color color)
    {
        float elapsedTime = 0;
        float totalFadeTime = 1;
        Color startingColor = _enemyManager.ObjectWorldPosition.SpriteRenderer.color;

        while (elapsedTime < totalFadeTime)
        {
            // Time advances only while the game is Playing, so the 1-second fade pauses during
            // menus or cutscenes.
            if (GameManager.State == GameManager.States.Playing)
            {
                elapsedTime += Time.deltaTime;
            }
            _enemyManager.ObjectWorldPosition.SpriteRenderer.color = Color.Lerp(startingColor, color, (elapsedTime/totalFadeTime));
            yield return null;
        }

        _enemyManager.ObjectWorldPosition.SpriteRenderer.color = color;
    }

    private IEnumerator WaitAndDisable()
    {
        // The object is deactivated only when timeUntilDestroy is positive; otherwise the
        // coroutine just yields once and ends.
        if (timeUntilDestroy > 0)
        {
            float timer = 0;
            while (timer < timeUntilDestroy)
            {
                if (GameManager.State == GameManager.States.Playing)
                {
                    timer += Time.deltaTime;
                }
                yield return null;
            }
            gameObject.SetActive(false);
        }

        yield return null;
    }

    //=========================
    // Bomb effect
    private bool _stunnedByBomb;
    private Transform _stunStars;

    /// <summary>
    /// The stun only takes effect if the sprite has a child named StunStars; the flag records
    /// whether that child was found.
    /// </summary>
    public void StunByBomb(float time)
    {
        if(_stunStars == null)
        {
            _stunStars = _enemyManager.ObjectWorldPosition.SpriteTransform.Find("StunStars");
        }
        _stunnedByBomb = _stunStars != null;

        StartCoroutine(StunnedByBombCoroutine(time));
    }

    /// <summary>
    /// Stuns enemy after the bomb explodes
    /// </summary>
    private IEnumerator StunnedByBombCoroutine(float time)
    {
        if (_stunStars != null)
        {
            StartStunByBomb();

            // The stun time counts only while the game is Playing.
            yield return new WaitForSecondsWhile(time, () => GameManager.State == GameManager.States.Playing);

            FinishStunByBomb();
        }
    }

    private void StartStunByBomb()
    {
        _stunStars.gameObject.SetActive(true);

        // Setting animator speed to 0 freezes the enemy's current pose; FinishStunByBomb sets it
        // back to 1.
        _enemyManager.EnemyAnimation.Animator.speed = 0;

        _enemyManager.AI.StopBehaviour();
        _enemyManager.ResetCombatBehaviour();

        if (_enemyManager.EnemyController.CSRigidbody != null)
        {
            _enemyManager.EnemyController.CSRigidbody.CancelAllForces();
        }
    }

    private void FinishStunByBomb()
    {
        // Also called from HandleDamage when a hit lands during the stun. It restarts the AI even
        // if health has reached 0 from that hit.
        _stunnedByBomb = false;
        _stunStars.gameObject.SetActive(false);

        _enemyManager.EnemyAnimation.Animator.speed = 1;

        _enemyManager.AI.StartBehaviour();
    }

}//=====================================================================================
