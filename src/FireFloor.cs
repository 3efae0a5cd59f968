/*
 * Turns on the child "FireFloor" object when the active character's interactive area enters this
 * trigger during play. It never turns the object off again.
 */
using UnityEngine;
using CrossingSouls.Player;

public class FireFloor : MonoBehaviour {

    private GameObject _fireFloor;

    private void Awake() {
        _fireFloor = transform.FindChild("FireFloor").gameObject;
    }

    //This trigger activate the fire and its collider
    private void OnTriggerEnter2D(Collider2D other) {
        if (CanActive (other)) _fireFloor.SetActive(true);
    }

    private bool CanActive(Collider2D other) {
        var characterManager = Singleton<PlayerManager>.Instance.ActiveCharacter.Parent;
        bool status = true;
        status &= GameManager.State == GameManager.States.Playing;
        status &= Utils.CompareTagAndLayer(other, "Player", "InteractiveArea");
        // The collider's parent must be the active character's own transform, so interactive areas
        // of other characters are ignored.
        status &= other.transform.parent == characterManager.transform;
        return status;
    }
}
