/*
 * Runs follow-up actions once every listed enemy has been killed. OnEnable subscribes to each
 * enemy's kill event and counts those still alive. Each kill lowers the count, and at zero either
 * a cinematic plays with the actions as its callback, or the actions run after delay seconds. In
 * both cases, CleanEnemies runs after the delay. It stops and deactivates any listed enemy still
 * alive, then empties the list.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using CrossingSouls.Player;
using Com.LuisPedroFonseca.ProCamera2D;
using CrossingSouls.Entity.Enemies;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using NodeCanvas.Tasks.Conditions;
using NodeCanvas.StateMachines;

public class OnDestroyEnemiesAction : MonoBehaviour {

    [Header ("Enemies")]
    [SerializeField] private List<GameObject> enemies = new List<GameObject>();
    [SerializeField] private UnityEvent onAllEnemiesKilledActions;
    [Header ("On Enemies Killed")]
    [SerializeField] private float delay = 2.0f;
    [Header("Cinematics")]
    [SerializeField] private ProCamera2DCinematics onAllEnemiesKilledCinematic;

    private int _totalEnemies;

    private void OnEnable() {
        _totalEnemies = 0;
        enemies.ForEach(e =>
        {
            // Removing before adding keeps repeated OnEnable calls from registering the handler
            // twice.
            e.GetComponent<EnemyManager>().OnEnemyKilled -= OnEnemyKilledHandler;
            e.GetComponent<EnemyManager>().OnEnemyKilled += OnEnemyKilledHandler;
            // Enemies already killed are not counted, so no kill event is awaited for them.
            if (!e.GetComponent<EnemyManager>().enemyKilled) {
                _totalEnemies++;
            }
        }
        );
    }

    private void OnDisable() {
        enemies.ForEach(e =>
        {
            // Destroyed GameObjects compare equal to null in Unity, so they are skipped.
            if (e != null) {
                e.GetComponent<EnemyManager>().OnEnemyKilled -= OnEnemyKilledHandler;
            }
        }
        );
    }

    void OnEnemyKilledHandler(EnemyManager enemyManager) {
        _totalEnemies--;
        if (_totalEnemies<=0) {
            if (onAllEnemiesKilledCinematic != null) {
                // The active character's status is reset before the cinematic plays.
                Singleton<PlayerManager>.Instance.ActiveCharacter.ResetCharacterStatus();
                Utils.PlayCinematicsWithEvents (onAllEnemiesKilledCinematic, onAllEnemiesKilledActions.Invoke);
            }
            else if (onAllEnemiesKilledActions.GetPersistentEventCount() > 0) {
                StartCoroutine(new WaitForSecondsWithAction(delay, onAllEnemiesKilledActions.Invoke));
            }
            StartCoroutine(new WaitForSecondsWithAction(delay, CleanEnemies));
        }
    }

    void CleanEnemies() {
        for (int i = 0; i < enemies.Count; i++) {
            // Only active, unkilled enemies are shut down: the FSM graph is stopped, its owner
            // disabled and the object deactivated.
            if(enemies[i] != null && enemies[i].activeSelf && !(enemies[i].GetComponent(typeof(EnemyManager)) as EnemyManager).enemyKilled) {
                var fsmOwner = enemies[i].GetComponent(typeof(FSMOwner)) as FSMOwner;
                fsmOwner.graph.Stop(false);
                fsmOwner.enabled = false;
                enemies[i].SetActive(false);
            }
        }
        // Once the list is cleared, a later OnEnable finds no enemies and counts zero.
        enemies.Clear();
    }
}
