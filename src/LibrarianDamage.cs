/*
 * Librarian boss damage. Each accepted hit removes exactly one from the blackboard's
 * "_currentHealth", whatever the attack's damage, then notifies the AI, flashes the book sprite,
 * triggers the book's Hit animation and refreshes the health bar. It skips the base damage logic,
 * so there is no push, sound or accepted-attack callback.
 */
using UnityEngine;
using CrossingSouls.Combat;

public class LibrarianDamage : BossDamage
{
    #region Private
    Material _bookMaterial;
    Animator _animator;
    #endregion
    public LibrarianDamage() { }
    protected override void Awake()
    {
        base.Awake();
        GameObject book = transform.FindChild("DamageArea/Book").gameObject;
        // Reading .material gives this renderer its own copy of the material, which OnDestroy
        // later destroys.
        _bookMaterial = (book.transform.FindChild("Sprite").GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).material;
        _animator = book.GetComponent(typeof(Animator)) as Animator;
    }

    public override void TakeDamage(AttackInfo attackInfo)
    {
        if (!enabled)
        {
            return;
        }
        // Once the cached health reaches zero, further hits are ignored. Otherwise a blackboard
        // value of 3 becomes 2 and is written back.
        if (CurrentHealth > 0)
        {
            CurrentHealth = (float)_enemyManager.AI.blackboard.GetVariable("_currentHealth").value - 1;
            _enemyManager.AI.blackboard.SetValue("_currentHealth", CurrentHealth);
            _enemyManager.AI.SendEvent("Taken Damage");
            UpdateSprite(attackInfo);
            UpdateHealthBar();
        }
    }

    protected override void UpdateSprite(AttackInfo attackInfo)
    {
        Utils.Flash(_bookMaterial, this);
        _animator.SetTrigger("Hit");
    }
    protected override void OnDisable()
    {
        base.OnDisable();
    }
    void OnDestroy()
    {
        Destroy(_bookMaterial);
    }
}
