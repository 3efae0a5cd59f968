/*
 * When the scene starts, adds one dialogue database to the Dialogue Manager and removes another,
 * skipping either step whose field is null. The add is a coroutine, but all its work comes before
 * its first yield, so StartCoroutine completes the add before the removal runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class SceneDatabase : MonoBehaviour {
	public DialogueDatabase databaseToAdd;
	public DialogueDatabase databaseToRemove;

	void Start(){
		StartCoroutine(AddDatabase(databaseToAdd));
		RemoveDatabase(databaseToRemove);
	}
	IEnumerator AddDatabase(DialogueDatabase database) {
		if (database != null) {
			if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Adding database {1}", new System.Object[] {"Dialogue System", database.name}), this);
			DialogueManager.AddDatabase(database);
            Debug.Log("Adding Database " + database.name);
		}
		yield return null;
	}

	void RemoveDatabase(DialogueDatabase database) {
		if (database != null) {
			if (DialogueDebug.LogInfo) Debug.Log(string.Format("{0}: Removing database {1}", new System.Object[] {"Dialogue System", database.name}), this);
			DialogueManager.RemoveDatabase(database);
		}
	}
}
