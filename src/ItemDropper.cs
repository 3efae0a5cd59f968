/*
 * When the IDestructible on the same object raises OnDestroy, rolls a chance to spawn a pooled
 * item at the destroyed object's position. The chance depends on the active character's health
 * percentage: the first entry in cases whose test that percentage passes supplies one
 * LifeProbability value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrossingSouls;
using CrossingSouls.Player;
using UnityEngine;

[RequireComponent(typeof(IDestructible))]
public class ItemDropper : MonoBehaviour
{
	public bool test = false;

	[SerializeField]
	[HideInInspector]
	private LifeProbability probability = new LifeProbability(20, 20, 20, 20, 20);

	[SerializeField]
	private GameObject item;
	/// <summary>
	/// Maps health-percentage tests to drop chances in percent. Lookups take the first matching
	/// entry in enumeration order.
	/// </summary>
	private Dictionary<Func<int, bool>, int> cases;

	private IDestructible _destructibleObject;

	void Awake()
	{
		_destructibleObject = GetComponent(typeof(IDestructible)) as IDestructible;

		cases = new Dictionary<Func<int, bool>, int>
		{
			{x => x <=  20,	probability.veryLow},
			{x => x <=  40,	probability.low},
			{x => x <=  60,	probability.medium},
			{x => x <=  80,	probability.high},
			{x => x <= 100,	probability.full},
		};
	}

	void OnEnable()
	{
		_destructibleObject.OnDestroy -= OnDestroyHandler;
		_destructibleObject.OnDestroy += OnDestroyHandler;
	}

	void Start()
	{
	
	}

	void Update()
	{
		// Inspector toggle that logs the current drop chance once and then resets itself.
		if(test)
		{
			Debug.Log(cases.First(kvp => kvp.Key(PlayerManager.Instance.ActiveCharacter.CharacterHealth.GetPercentageHealth())).Value);
			test = false;
		}
	}

	void OnDisable()
	{
		_destructibleObject.OnDestroy -= OnDestroyHandler;
	}

	void OnDestroyHandler(ObjectWorldPosition obj)
	{
		// Random.Range with ints gives 0 to 99. A chance of 20 therefore drops on num 0 through
		// 20, which is 21 of the 100 values.
		int num = UnityEngine.Random.Range(0, 100);
		if (num <= cases.First(kvp => kvp.Key(PlayerManager.Instance.ActiveCharacter.CharacterHealth.GetPercentageHealth())).Value && item != null)
		{
			Singleton<PrefabPoolingManager>.Instance.GetPooledPrefab(item, obj.CurrentPosition, obj.CurrentLevel);
		}
	}
}

[Serializable]
public struct LifeProbability
{
	[Range(0, 100)]
	public int veryLow;
	[Range(0, 100)]
	public int low;
	[Range(0, 100)]
	public int medium;
	[Range(0, 100)]
	public int high;
	[Range(0, 100)]
	public int full;

	public LifeProbability(int verylow, int low, int medium, int high, int full)
	{
		this.veryLow = verylow;
		this.low = low;
		this.medium = medium;
		this.high = high;
		this.full = full;
	}
}
