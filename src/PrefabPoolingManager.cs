/*
 * Keeps pools of inactive prefab instances so callers can reuse objects instead of instantiating
 * new ones. Each pool is a child object holding the instances, and the dictionary maps that pool's
 * Transform to its source prefab. Pools sit under a persistent root made in Awake or a
 * non-persistent root made on first need. GetPooledPrefab hands out the first inactive instance,
 * growing or creating a pool as needed, and Clean drops every non-persistent pool at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[Prefab ("", true, false)]
public class PrefabPoolingManager : Singleton<PrefabPoolingManager>
{
	/// <summary>
	/// Each key is a pool container and its value the prefab it was filled from; lookups by prefab
	/// scan the values.
	/// </summary>
	protected Dictionary<Transform, GameObject> _prefabPoolDictonary;
	private Transform _poolsPersistent;
	private Transform _poolsNoPersistent;

	private void Awake()
	{
		_poolsPersistent = new GameObject ("Prefab Pools Persistent").transform;
		_poolsPersistent.position = Vector3.zero;
		_poolsPersistent.SetParent (transform);

		_prefabPoolDictonary = new Dictionary<Transform, GameObject> ();
	}

	public void Clean()
	{
		if (_poolsNoPersistent != null)
		{
			//Here we cache the pool in a list
			var _list = _prefabPoolDictonary.Where(pair => pair.Key.parent.name == "Prefab Pools No Persistent").Select(pair => pair.Key).ToList();

			//Here we make use of that cached pool
			_list.ForEach((key) => 
			{
				_prefabPoolDictonary.Remove(key);
			});


			Destroy(_poolsNoPersistent.gameObject);
			_poolsNoPersistent = null;
		}
	}


	public void CreatePool(GameObject prefab, int size, bool persistent = false)
	{
		// Runs Awake here when CreatePool is called before Awake has built the root and the
		// dictionary.
		if (_poolsPersistent == null && transform != null)
		{
			Awake();
		}

		if (prefab == null)
		{
			Debug.LogError ("Attempt to create PrefabPool with null prefab.");
			return;
		}
		else if (size <= 0)
		{
			// A size of zero or less only logs; a new pool is then made with no instances and
			// grows on demand.
			Debug.LogError ("Attempt to create PrefabPool with incorrect size");
		}


		if (_poolsNoPersistent == null && persistent == false)
		{
			_poolsNoPersistent = new GameObject ("Prefab Pools No Persistent").transform;
			_poolsNoPersistent.position = Vector3.zero;
			_poolsNoPersistent.SetParent (transform);
		}

		Transform prefabPool = persistent == false? _poolsNoPersistent.Find (prefab.name + " Pool") : _poolsPersistent.Find (prefab.name + " Pool");
		Transform poolsParent = persistent == false? _poolsNoPersistent : _poolsPersistent;
		GameObject pooledPrefab;
		// A pool found by name may belong to a different prefab with the same name; then the
		// dictionary is searched for one built from this prefab under the same root.
		if (prefabPool != null && (!_prefabPoolDictonary.TryGetValue (prefabPool, out pooledPrefab) || pooledPrefab != prefab))
		{
			prefabPool = _prefabPoolDictonary.FirstOrDefault (x => x.Value == prefab && x.Key.parent == poolsParent).Key;
		}


		if (prefabPool == null)
		{
			GameObject clone = new GameObject (prefab.name + " Pool");
			clone.transform.parent = (persistent == false? _poolsNoPersistent : _poolsPersistent);
			clone.transform.localPosition = Vector3.zero;

			for (int i = 0; i < size; i++)
			{
				AddPrefabToPool (prefab, clone);
			}

			_prefabPoolDictonary.Add (clone.transform, prefab);
		}
		else
		{
			// Existing pools are only topped up: 2 children with size 5 adds 3, while a smaller
			// size removes nothing.
			if (size > prefabPool.transform.childCount)
			{
				int count = size - prefabPool.transform.childCount;
				for (int i = 0; i < count; i++)
				{
					AddPrefabToPool (prefab, prefabPool.gameObject);
				}
			}
		}

	}

	public GameObject GetPooledPrefab(GameObject prefab, Vector2 newPosition, int level)
	{

		if (prefab != null)
		{
			// Takes the first pool built from this prefab, whichever root it sits under.
			var _pool =  _prefabPoolDictonary.FirstOrDefault(x => x.Value == prefab).Key;

			if (_pool != null)
			{

				for (int i = 0; i < _pool.childCount; i++)
				{
					// An inactive child counts as free, so an object goes back to the pool by
					// being deactivated.
					if (_pool.GetChild (i).gameObject.activeInHierarchy == false)
					{
						GameObject obj = _pool.GetChild (i).gameObject;
						//set position

						obj.transform.position = newPosition;

						SetObjectLevel (ref obj, level);

						obj.SetActive(true);

						//return first child that is not being used

						return obj;
					}
				}

				GameObject newItem = AddPrefabToPool (prefab, _pool.gameObject);

				//set position

				newItem.transform.position = newPosition;

				SetObjectLevel (ref newItem, level);

				newItem.SetActive (true);

				//return new child

				return newItem;
			}
			else
			{
				// With no pool yet, a non-persistent pool of three is made and the call repeats,
				// and the second call finds it.
				CreatePool (prefab, 3);

				return GetPooledPrefab (prefab, newPosition, level);
			}
		}

		return null;
	}

	private void SetObjectLevel(ref GameObject obj, int level)
	{
		CrossingSouls.ObjectWorldPosition worldPos = obj.GetComponent(typeof(CrossingSouls.ObjectWorldPosition)) as CrossingSouls.ObjectWorldPosition;

		if (worldPos != null)
		{
			worldPos.ShadowLevel = worldPos.CurrentLevel = level;
		}
	}

	private GameObject AddPrefabToPool(GameObject prefab, GameObject prefabPool)
	{
		GameObject _cache = Instantiate(prefab);
		// Resetting the name drops the suffix Instantiate adds; the copy starts inactive so it
		// reads as free.
		_cache.name = prefab.name;
		_cache.transform.SetParent (prefabPool.transform);
		_cache.transform.localPosition = Vector3.zero;
		_cache.SetActive (false);

		return _cache;
	}


}
