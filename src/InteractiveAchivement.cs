/*
 * Unlocks one achievement once. Two guards apply: the _activated flag, which the save system
 * writes and restores under this object's unique ID, and a PlayerPrefs entry keyed by the object's
 * name. Awake registers the object with the save system.
 */
using UnityEngine;
using UnityEngine.Events;
using CrossingSouls.Player;
using UnityEngine.SceneManagement;
using DG.Tweening;
using VoxelBusters.RuntimeSerialization;
using CrossingSouls.Core;

public class InteractiveAchivement : MonoBehaviour, IRuntimeSerializable
{
    public AchivementEnum achivement;

    private bool _activated;

    [SerializeField][UniqueIdentifier] private string _uniqueID;

    void Awake()
    {
        CrossingSouls.SaveSystem.SerializedManager.Add(UniqueID, this);
    }

    public void UnlockAchivement()
    {
        // The PlayerPrefs key is the object's name, so any objects sharing a name share one unlock
        // flag.
        if (!_activated && string.IsNullOrEmpty(PlayerPrefs.GetString(transform.name)))
        {
            PlayerPrefs.SetString(transform.name, transform.name);
            GameManager.AchivementController.UnlockAchivement(achivement);
            _activated = true;
        }
    }

    public string UniqueID
    {
        get { return _uniqueID; }
    }

    public void WriteSerializationData(RuntimeSerializationInfo _info)
    {
        // The key must match the one read back in ReadSerializationData.
        _info.AddValue("_activated", _activated);
    }

    public object ReadSerializationData(RuntimeSerializationInfo _info)
    {
        _activated = _info.GetValue<bool>("_activated");
        return this;
    }
}
