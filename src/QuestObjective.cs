/*
 * Forwards the sibling IDestructible's destroy event as UpdateQuest, carrying this objective's
 * quest name. It holds the subscription only while enabled, and removing it before adding prevents
 * a duplicate.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

[RequireComponent(typeof(IDestructible))]
public class QuestObjective : MonoBehaviour {
	[QuestPopup]
	[SerializeField]private string questName;

	public event System.Action<string> UpdateQuest;
	IDestructible _destructible;

	void Awake(){
		_destructible = GetComponent(typeof(IDestructible)) as IDestructible;
	}

	void OnEnable()
	{
		_destructible.OnDestroy -= destroy;
		_destructible.OnDestroy += destroy;
	}

	void OnDisable()
	{
		_destructible.OnDestroy -= destroy;
	}

	void destroy(CrossingSouls.ObjectWorldPosition ow){
		if(UpdateQuest != null) UpdateQuest(questName);
	}
}
