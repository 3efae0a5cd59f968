/*
 * Spawns pooled copies of a prefab at random points inside a child "Spawn" collider and keeps
 * going until the component is disabled. Spawning starts on enable when onStart is set. It can
 * also start when the player's interactive area enters the trigger in the Living realm on the same
 * shadow level. _activated keeps a second trigger from starting another loop.
 */
using UnityEngine;
using System.Collections;
using CrossingSouls.Player;

public class InstantiatePrefabOverTime : MonoBehaviour {

    [SerializeField]
    bool onStart;
    [SerializeField]
    float spawnDelay;
    [SerializeField]
    GameObject prefab;
    [SerializeField]
    int level;
    [SerializeField]
    [HideInInspector]
    float minSpawnWaitTime;
    [SerializeField]
    [HideInInspector]
    float maxSpawnWaitTime;

    CrossingSouls.ObjectWorldPosition _worldPosition;    
    Collider2D _spawnArea;
    bool _activated;
    
    void Awake()
    {
        _worldPosition = GetComponent(typeof(CrossingSouls.ObjectWorldPosition)) as CrossingSouls.ObjectWorldPosition;
        _spawnArea = (transform.Find("Spawn").GetComponent(typeof(Collider2D)) as Collider2D);
    }

    void Start()
    {
        // The pool size is three times the minimum wait, rounded; e.g. a minimum wait of 2 seconds
        // creates 6 instances.
        PrefabPoolingManager.Instance.CreatePool(prefab, Mathf.RoundToInt(minSpawnWaitTime*3));
    }

    void OnEnable()
    {        
        _activated = false;
        if (onStart)
        {
            _activated = true;
            StartCoroutine(SpawnPrefabs());
        }
    }

    void OnDisable()
    {        
        // Stopping the coroutine and clearing the flag lets the next enable or trigger start a
        // fresh loop.
        StopAllCoroutines();
        _activated = false;
    }

    void OnTriggerEnter2D(Collider2D other)
    {        
        if (other.CompareTagAndLayer("Player", "InteractiveArea") && !_activated)
        {
            RealmPlayer character = other.GetComponentInParent(typeof(RealmPlayer)) as RealmPlayer;
            if ((character.PlayerWorldPosition.ShadowLevel == _worldPosition.ShadowLevel) && (character.Realm == Realms.Living))
            {
                _activated = true;
                StartCoroutine(SpawnPrefabs());
            }
        }
    }

    IEnumerator SpawnPrefabs()
    {
        // Waits spawnDelay once, then spawns at a random interval between the minimum and maximum
        // wait.
        yield return new WaitForSeconds(spawnDelay);
        while (true)
        {
            PrefabPoolingManager.Instance.GetPooledPrefab(prefab, Utils.GetRandomPosition(_spawnArea), level);
            yield return new WaitForSeconds(UnityEngine.Random.Range(minSpawnWaitTime, maxSpawnWaitTime));
        }
    }
}
