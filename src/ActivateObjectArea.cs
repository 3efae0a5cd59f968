/*
 * Activates a set of scene objects once, when the player enters an interactive area while the game
 * is playing. The player must be in the matching realm and on the same shadow level, and the
 * objects may come with particles and a delayed UnityEvent. Awake registers the component with the
 * save manager under its unique id and caches the world position and the trigger collider of the
 * "InteractiveArea" child. On loading, ReadSerializationData uses that trigger: if both the
 * activated and serialized flags are set, it disables the trigger and switches the objects on at
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using CrossingSouls;
using CrossingSouls.Player;
using CrossingSouls.SaveSystem;
using UnityEngine;
using UnityEngine.Events;
using VoxelBusters.RuntimeSerialization;

[RuntimeSerializable(false, false)]
public class ActivateObjectArea : MonoBehaviour, IRuntimeSerializable {

    [SerializeField]
    private Realms realm;
    [SerializeField]
    private List<GameObject> Objects = new List<GameObject>();
    [SerializeField]
    private GameObject spawnParticles;
    [SerializeField]
    private float spawnDelay;
    [SerializeField]
    bool serialized;
    [SerializeField]
    private UnityEvent actionEvent;

    private ObjectWorldPosition _worldPosition;
    private Collider2D _trigger;
    /// <summary>
    /// Set only at the end of ActivateObjects, after its delays, so a save taken before an object
    /// appears writes false.
    /// </summary>
    private bool _wasActived = false;

    #region UniqueIdentifier
    [SerializeField, UniqueIdentifier]
    private string _uniqueID;

    /// <summary> Returns the unique id. </summary>
    public string UniqueID { get { return _uniqueID; } }
    #endregion

    #region Life Cycle Methods
    private void Awake() {
        SerializedManager.Add(UniqueID, this);

        _worldPosition = GetComponent(typeof(ObjectWorldPosition)) as ObjectWorldPosition;
        _trigger = transform.Find("InteractiveArea").
            GetComponent(typeof(Collider2D)) as Collider2D;
    }
    #endregion

    #region Collision
    private void OnTriggerEnter2D(Collider2D other) {
        // Enter defers to Stay so the first frame of contact runs the same tag, layer,
        // shadow-level and realm checks as every later frame.
        OnTriggerStay2D(other);
    }

    private void OnTriggerStay2D(Collider2D other) {
        if (Utils.CompareTagAndLayer(other, "Player", "InteractiveArea")) {
            RealmPlayer player = other.GetComponentInParent(typeof(RealmPlayer)) as RealmPlayer;

            if (player.PlayerWorldPosition.ShadowLevel == _worldPosition.ShadowLevel && player.Realm == realm) {
                OnPlayerEnterHandler();
            }
        }
    }
    #endregion

    #region CoRoutines
    /// <summary>
    /// Corroutine to activate all the object and play activation particles with a delay
    /// if =! null
    /// </summary>
    /// <param name="gameObject"></param>
    /// <returns></returns>
    IEnumerator ActivateObjects(GameObject gameObject) {
        yield return new WaitForSeconds(spawnDelay);

        if (spawnParticles != null) {
            // The particles are destroyed after 2 seconds, while the object appears 0.5 seconds
            // after they spawn.
            GameObject particles = Instantiate(spawnParticles, gameObject.transform.position, Quaternion.identity);
            Destroy(particles, 2f);

            yield return new WaitForSeconds(0.5f);
        }

        gameObject.SetActive(true);
        _wasActived = true;
    }
    #endregion

    #region Handlers
    /// <summary>
    /// When the player enter in this area the particles are created on each game
    /// object and setted active after a delay
    /// </summary>
    private void OnPlayerEnterHandler() {
        if (GameManager.State == GameManager.States.Playing) {
            // Turning the trigger off keeps later stay events from starting the coroutines again
            // for the same contact.
            _trigger.enabled = false;
            if (actionEvent != null) {
                // The event fires after spawnDelay, but with particles each object appears half a
                // second later: a spawnDelay of 1 gives the event at 1s and the objects at 1.5s.
                StartCoroutine(new WaitForSecondsWithAction(spawnDelay, actionEvent.Invoke));
            }
            Objects.ForEach(o => {
                StartCoroutine(ActivateObjects(o));
            });
        }
    }
    #endregion

    #region Serialization
    public void WriteSerializationData(RuntimeSerializationInfo _info) {
        // The key differs from the field name, so the write and read keys must stay identical.
        _info.AddValue("_wasActivated", _wasActived);
        _info.AddValue("serialized", serialized);
    }

    public object ReadSerializationData(RuntimeSerializationInfo _info) {
        _wasActived = _info.GetValue<bool>("_wasActivated");
        serialized = _info.GetValue<bool>("serialized");

        // Both flags are needed, so with serialized false a previously activated area reloads with
        // its objects off.
        if (_wasActived && serialized) {
            _trigger.enabled = false;
            Objects.ForEach(o => {
                o.SetActive(true);
            });
        }
        return this;
    }
    #endregion
}
