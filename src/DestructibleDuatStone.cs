/*
 * A stone that only the boss can break. A hit from an attacker tagged "Boss" triggers the destroy
 * animation and sends the stone's own configured attack to the BossDamage on "Major Duat". It then
 * spawns the destroy effect and disables the damage area, shadow and collider. Every accepted hit
 * also plays the damage sound, flashes the material and spawns debris.
 */
using CrossingSouls;
using CrossingSouls.Combat;
using UnityEngine;
using VoxelBusters.RuntimeSerialization;

[RuntimeSerializable(false, false)]
public class DestructibleDuatStone : DestructibleObject {

    public AttackInfo Attackinfo;
    BossDamage _majorDamage;

    protected override void OnEnable() {
        base.OnEnable();
        // The boss is looked up by object name on each enable.
        _majorDamage = GameObject.Find("Major Duat").GetComponent(typeof(BossDamage)) as BossDamage;
    }

    public override void TakeDamage(AttackInfo attackInfo) {
        // Hits are ignored once the hit threshold is reached or when this attack info is already
        // recorded.
        if (_hitsReceived >= hitsToDestroy) {
            return;
        }

        if (_hits.Contains(attackInfo)) {
            return;
        }

        if (attackInfo.Attacker.CompareTag("Boss")) {
            _animator.SetTrigger("Destroy");
            HandleDamage(attackInfo);
        }

        // These also run for hits from other attackers, using the current hit count.
        PlayDamageSound(_hitsReceived);
        UpdateSprite(_hitsReceived);
        InstantiateDebris(_hitsReceived);

    }

    protected override void HandleDamage(AttackInfo attackInfo) {
        Attackinfo.ConfigureAttack(_worldPosition, Vector2.zero, null, null);
        _majorDamage.TakeDamage(Attackinfo);
        Destroy();
    }

    protected override void UpdateSprite(int hitNumber) {
        Utils.Flash(this._material, this);
    }

    protected override void InstantiateDebris(int hitNumber) {
        // Debris always comes from the first entry, whatever hitNumber is.
        for (int i = 0; i < hitDebris[0].debris.Length; i++) {
            Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(hitDebris[0].debris[i], _worldPosition.ShadowTransform.position, _worldPosition.CurrentLevel);
        }
    }

    public override void Destroy() {
        //Here we need to instantiate the destroy vfx
        Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(destroyFxPrefab, _worldPosition.ShadowTransform.position, _worldPosition.ShadowLevel);

        //Disable all the stone elements after the destruction
        transform.Find("DamageArea").gameObject.SetActive(false);
        transform.Find("Shadow").gameObject.SetActive(false);
        transform.Find("Collider").gameObject.SetActive(false);
    }
}
