/*
 * Runs an arena encounter. When a Living-realm player on the same shadow level enters, or at once
 * if onStart is set, it optionally plays a cinematic, then spawns a fixed set of pooled enemies
 * one by one at spawn points. Each spawned enemy reports its death back. Once the deaths meet the
 * objective, it releases its enemies, updates a quest and runs the closing cinematic or actions,
 * whose listeners include deactivating this object. OnEnable resets every count, so re-enabling
 * the area replays the encounter.
 */
using System.Collections;
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.Entity.Enemies;
using CrossingSouls.Player;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Events;
using PixelCrushers.DialogueSystem;

public class EnemySpawnArea: MonoBehaviour {
	[SerializeField]
	private bool onStart;
	[SerializeField]
	private bool disableEnemiesOnFinish;
	[SerializeField]
	private List<GameObject> spawns = new List<GameObject>();
	[SerializeField]
	private List<EnemyAmout> enemiesAmout = new List<EnemyAmout>();
	[SerializeField]
	private GameObject spawnParticles;
	[SerializeField]
	private float minSpawnWaitTime;
	[SerializeField]
	private float maxSpawnWaitTime;
	[SerializeField]
	private float spawnDelay;
	/// <summary>
	/// Cap on enemies alive at the same time; zero means no cap.
	/// </summary>
	[SerializeField]
	private int maxEnemiesSameTime;
	[SerializeField]
	private int level;

	[SerializeField, QuestPopup]
	private string questName;
	[SerializeField]
	private QuestState questState;

	/// <summary>
	/// Deaths needed to finish; zero means every enemy to be spawned.
	/// </summary>
	[SerializeField]
	private int objective;


	[Header ("On Player Enter")]
	[SerializeField]
 	private ProCamera2DCinematics onPlayerEnterCinematic;
	[SerializeField]
	private UnityEvent onPlayerEnterActions;
	

	[SerializeField, Header("On Enemies Killed")]
	private float actionDelay;
	[SerializeField]
 	private ProCamera2DCinematics onAllEnemiesKilledCinematic;
	[SerializeField]
	private UnityEvent onAllEnemiesKilledActions;

	private List<GameObject> _enemies;
	private ObjectWorldPosition _worldPosition;
	private GameObject _interactiveArea;
	private BoxCollider2D _spawnArea;
	private int _totalEnemies;
	private int _objective;
	/// <summary>
	/// Enemies spawned and not yet killed, compared against maxEnemiesSameTime.
	/// </summary>
	private int _currentEnemies;
	private bool _activated;
	#region MonoBehaviours
	void Start () {
		_worldPosition = GetComponent (typeof(ObjectWorldPosition)) as ObjectWorldPosition;

		Transform interactiveArea = transform.Find("InteractiveArea");
		if(interactiveArea != null) {
			_interactiveArea = interactiveArea.gameObject;
		}

		enemiesAmout.ForEach(delegate(EnemyAmout ea) {
			// Pool size per enemy type is the cap plus three, e.g. a cap of 4 pools 7 of each
			// type.
			PrefabPoolingManager.Instance.CreatePool(ea.Enemy, maxEnemiesSameTime + 3, false);
		});

		// Finishing deactivates the area, and OnDisable then releases its enemies.
		onAllEnemiesKilledActions.AddListener(delegate {
			gameObject.SetActive(false);
		});
	}

	void OnEnable() {
		_enemies = new List<GameObject>();
		_activated = false;
		_totalEnemies = 0;
		_currentEnemies = 0;
		enemiesAmout.ForEach(delegate(EnemyAmout ea) {
			_totalEnemies += ea.Amount;
			ea.Spawned = 0;
		});
		// E.g. amounts 3 and 2 give 5 in total; objective 0 then needs 5 kills, and objective 3
		// ends after 3.
		_objective = objective != 0 ? objective : _totalEnemies;
		if(onStart) {
			OnPlayerEnterHandler();
			_activated = true;
		}
	}

	void OnDisable() {
		CleanEnemies();
	}

	void OnTriggerEnter2D (Collider2D other) {
		if(other.CompareTagAndLayer("Player", "InteractiveArea") && !_activated) {
			RealmPlayer player = other.GetComponentInParent(typeof(RealmPlayer)) as RealmPlayer;
			if(player.PlayerWorldPosition.ShadowLevel == _worldPosition.ShadowLevel
			   && player.Realm == Realms.Living) {
				OnPlayerEnterHandler();
				_activated = true;
			}
		}
	}
	#endregion 

	#region Private API
	IEnumerator SpawnEnemies () {
		Vector2 lastEnemyPos = Vector2.zero;
		if(spawnDelay > 0) {
			yield return new WaitForSeconds(spawnDelay);
		}
		// Snapshot of the total summed in OnEnable; exactly that many enemies spawn.
		int totalEnemies = _totalEnemies;
		GameObject lastSpawnPoint = null;
		for (int i = 0; i < totalEnemies; i++) {
			var spawnPoint = _interactiveArea;
			// With no spawn points, enemies come from the InteractiveArea child; with several, a
			// random one different from the previous pick is used each time.
			if(spawns.Count == 1) {
				spawnPoint = spawns[0];
			} else if (spawns.Count > 1) {
				var previousSpawnPoint = lastSpawnPoint;
				while(spawnPoint == _interactiveArea || previousSpawnPoint == spawnPoint) {
					spawnPoint = spawns[Random.Range(0, spawns.Count)];
				}
				lastSpawnPoint = spawnPoint;
			}
			Vector2 initPosition = GetRandomPosition(spawnPoint);


			// Spawn points with an Exit Point child start enemies at their own position instead of
			// a random point in their box.
			Transform endPosition = spawnPoint.transform.FindChild("Exit Point");
			if(endPosition != null) {
				initPosition = spawnPoint.transform.position.ToVector2();
			}

			// Without an exit point, rerolls until the new enemy is more than 0.5 units from the
			// previous one; the first enemy skips this because lastEnemyPos starts at zero.
			if(endPosition == null && lastEnemyPos != Vector2.zero) {
				while(Vector2.Distance(initPosition, lastEnemyPos) <= 0.5f) {
					initPosition = GetRandomPosition(spawnPoint);
				}
			}

			int index = Random.Range(0, enemiesAmout.Count);
			EnemyAmout enemyamout = enemiesAmout[index];
			// Rerolls until it finds a type with quota left; since the loop runs exactly the
			// summed amounts, one always remains.
			while(!enemyamout.CanSpawn()) {
				index = Random.Range(0, enemiesAmout.Count);
				enemyamout = enemiesAmout[index];
			}

			GameObject enemy = getEnemy(enemyamout.Enemy, initPosition);
			lastEnemyPos = enemy.transform.position;
			if(spawnParticles != null) {
				GameObject particles = Instantiate (spawnParticles, lastEnemyPos, Quaternion.identity) as GameObject;
				ObjectWorldPosition owp = particles.GetComponent (typeof(ObjectWorldPosition)) as ObjectWorldPosition;
				if (owp != null) {
					owp.CurrentLevel = level;
					owp.ShadowLevel = level;
				}

				Destroy(particles, 2);
				// Half a second of particles plays before the enemy is enabled.
				yield return new WaitForSeconds(0.5f);
			}

			enableEnemy(enemy);
			// Exit-point enemies are switched off again and moved to the exit ignoring collisions,
			// then enabled by the arrival callback.
			if(endPosition != null) {
				disableEnemy(enemy);
				CSRigidbody rb = enemy.GetComponent(typeof(CSRigidbody)) as CSRigidbody;
				rb = enemy.GetComponent(typeof(CSRigidbody)) as CSRigidbody;
				rb.MoveToTarget(endPosition, 4, CSRigidbody.CollisionTypes.Nothing, delegate(GameObject sender) {
					enableEnemy(sender);
				});
			}

			enemyamout.Spawned += 1;
			_currentEnemies += 1;
			
			_enemies.Add (enemy);
			// Holds the next spawn while the cap is reached; each kill lowers _currentEnemies and
			// can release it.
			while(maxEnemiesSameTime != 0 && (_currentEnemies >= maxEnemiesSameTime || maxEnemiesSameTime < 0)) {
				yield return null;
			}
			float randomTime = Random.Range (minSpawnWaitTime, maxSpawnWaitTime);
			yield return new WaitForSeconds (randomTime);
		}
	}

	GameObject getEnemy(GameObject prefab, Vector3 position) {
		GameObject enemy = PrefabPoolingManager.Instance.GetPooledPrefab (prefab, position, level);
		EnemyManager em = enemy.GetComponent (typeof(EnemyManager)) as EnemyManager;
		// Lifts the enemy by its EntitySize above the requested point.
		enemy.transform.position = position + Vector3.up * em.ObjectWorldPosition.EntitySize;
		disableEnemy (enemy);
		return enemy;
	}

	void disableEnemy(GameObject enemy) {
		EnemyManager em = enemy.GetComponent (typeof(EnemyManager)) as EnemyManager;
		em.ToggleStuff (false);
		em.ToggleAI (false);
		// An AI graph whose prime node is Waitting is set to start from its Threat state instead,
		// if that state exists.
		if (em.AI.graph.primeNode.name == "Waitting" && em.AI.graph.GetNodeWithName<NodeCanvas.StateMachines.NestedBTState>("Threat") != null) {
			em.AI.graph.primeNode = em.AI.graph.GetNodeWithName<NodeCanvas.StateMachines.NestedBTState>("Threat");
		}
		em.EnemyAnimation.enabled = true;
	}

	void enableEnemy(GameObject enemy) {
		EnemyManager em = enemy.GetComponent (typeof(EnemyManager)) as EnemyManager;
		em.ToggleStuff (true);
		if(em.EnemyRealm.realm == Realms.Duat) {
			// Duat-realm enemies get an active damage area only while the Duat realm is current.
			em.DamageArea.enabled = GameManager.RealmManager.isDuatRealm;
		}
		if(GameManager.State == GameManager.States.Playing) {
			em.ToggleAI (true);
		}
		var blackboard = (NodeCanvas.Framework.Blackboard)em.AI.GetComponent(typeof(NodeCanvas.Framework.Blackboard));
		if(blackboard.GetVariable("Threat Distance") != null) {
			blackboard.SetValue ("Threat Distance", 90f);
		}

		if(blackboard.GetVariable("Warning Distance") != null) {
			blackboard.SetValue ("Warning Distance", 100f);
		}

		// Removing first matters because exit-point enemies pass through here twice.
		em.OnEnemyKilled -= OnEnemyKilledHandler;
		em.OnEnemyKilled += OnEnemyKilledHandler;

		ObjectWorldPosition owp = enemy.GetComponent (typeof(ObjectWorldPosition)) as ObjectWorldPosition;
		owp.ShadowLevel = level;
		owp.CurrentLevel = level;
	}

	void OnPlayerEnterHandler() {
		if(onPlayerEnterCinematic != null) {
			PlayerManager.Instance.ActiveCharacter.ResetCharacterStatus();
			// Resets the player's status, then hands the enter actions and the spawning coroutine
			// to the cinematic helper with the in-game cutscene state.
			Utils.PlayCinematicsWithEvents(onPlayerEnterCinematic, onPlayerEnterActions.Invoke, delegate {
							StartCoroutine (SpawnEnemies ());
			}, GameManager.States.InGameCutscene);
		} else {
			if(onPlayerEnterActions != null) {
				onPlayerEnterActions.Invoke();
			}
			StartCoroutine (SpawnEnemies ());
		}
	}

	void OnEnemyKilledHandler(EnemyManager enemyManager) {
		_objective --;
		_currentEnemies -= 1;
		
		// After actionDelay seconds: release enemies, set the quest state if a quest is named,
		// then play the closing cinematic or run the actions.
		if(_objective <= 0) {
			StartCoroutine (new WaitForSecondsWithAction(actionDelay, delegate {
				CleanEnemies ();
				if(!string.IsNullOrEmpty(questName)) {
					QuestLog.SetQuestState(questName, questState);
				}
				if(onAllEnemiesKilledCinematic != null) {
					PlayerManager.Instance.ActiveCharacter.ResetCharacterStatus();
					Utils.PlayCinematicsWithEvents(onAllEnemiesKilledCinematic, onAllEnemiesKilledActions.Invoke, null, GameManager.States.InGameCutscene);
				} else if (onAllEnemiesKilledActions != null) {
					onAllEnemiesKilledActions.Invoke();
				}
			}));
		}
	}

	Vector2 GetRandomPosition(GameObject spawn) {
		BoxCollider2D _spawnArea = spawn.GetComponent (typeof(BoxCollider2D)) as BoxCollider2D;
		return Utils.GetRandomPosition(_spawnArea);

	}
	#endregion

	#region Public API
	public void CleanEnemies() {
		// Unsubscribes each tracked enemy so later deaths stop counting, and deactivates them when
		// disableEnemiesOnFinish is set.
		for (int i = 0; i < _enemies.Count; i++) {
			if(_enemies[i] != null) {
				EnemyManager em = _enemies[i].GetComponent (typeof(EnemyManager)) as EnemyManager;
				em.OnEnemyKilled -= OnEnemyKilledHandler;
				if(disableEnemiesOnFinish) {
					_enemies[i].SetActive(false);
				}
			}
		}
		_enemies.Clear();
	}
	#endregion

	#region Facade


	[System.Serializable]
	class EnemyAmout {
		public GameObject Enemy;
		public int Amount;
		public int Spawned;

		public bool CanSpawn() {
			return Spawned < Amount;
		}
	}
	#endregion
}
