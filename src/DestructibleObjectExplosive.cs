/*
 * A destructible object whose breaking, instead of running PassThrough, turns off its damage area,
 * shadow and collider, shows a floor print and switches on its attack area for a limited time.
 */
using UnityEngine;
using VoxelBusters.RuntimeSerialization;

[RuntimeSerializable]
public class DestructibleObjectExplosive : DestructibleObject
{
	public override void Destroy()
	{
		// These are looked up before the freeze, so the callback and the delayed hide act on the
		// same objects. The AttackArea and Floor Print children must exist.
		var attackAreaGO = transform.Find("AttackArea").gameObject;
		var floorPrint = transform.Find("Floor Print").gameObject;
		GameManager.FreezeGame(destroyFreezeTime, freezeDelayTime, () => {
			Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(destroyFxPrefab, _worldPosition.ShadowTransform.position, _worldPosition.ShadowLevel);
			transform.Find("DamageArea").gameObject.SetActive(false);
			transform.Find("Shadow").gameObject.SetActive(false);
			_collider2D.enabled = false;

			floorPrint.SetActive(true);
			attackAreaGO.SetActive(true);

			// A dissapearTime of zero or less leaves the attack area switched on.
			if(dissapearTime > 0)
			{
				StartCoroutine(new WaitForSecondsWithAction(dissapearTime, () => {
					attackAreaGO.SetActive(false);
				}));
			}

			EventCalling();
		});
	}
}
