/*
 * Keeps across saves whether this object has been disabled. It registers with SerializedManager
 * under its unique ID in Awake, and OnDisable sets the flag. Writing stores the flag under
 * "_wasDestroy", and reading it back deactivates the object when it is true.
 */
using UnityEngine;
using CrossingSouls.SaveSystem;

public class Serialized_VerminWesternBall : MonoBehaviour, VoxelBusters.RuntimeSerialization.IRuntimeSerializable {

	[UniqueIdentifier]
	[SerializeField] private string _uniqueID;
	bool _wasDisabled;

	public string UniqueID
	{
		get { return _uniqueID; }
	}

	void Awake()
	{
		SerializedManager.Add(UniqueID, this);
	}

	void OnDisable()
	{
		_wasDisabled = true;
	}

	public object ReadSerializationData(VoxelBusters.RuntimeSerialization.RuntimeSerializationInfo _info)
	{
		_wasDisabled = _info.GetValue<bool>("_wasDestroy", _wasDisabled);

		if(_wasDisabled)
			gameObject.SetActive(false);

		return this;
	}

	public void WriteSerializationData(VoxelBusters.RuntimeSerialization.RuntimeSerializationInfo _info)
	{
		_info.AddValue<bool>("_wasDestroy", _wasDisabled, false);
	}
}
