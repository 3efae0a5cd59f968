/*
 * Animated object whose open state follows the Activable calls: Active fires the Open trigger and
 * Disable fires the Close trigger, each only on a real change of state. Restore and loading jump
 * straight to the end of the OpenDoor state. Awake registers the object under UniqueID, and only
 * the open flag is saved and loaded.
 */
using UnityEngine;
using CrossingSouls.HazardsV2;
using CrossingSouls.SaveSystem;

[VoxelBusters.RuntimeSerialization.RuntimeSerializable(false,false)]
[RequireComponent(typeof(Animator))]
public class Furniture : Activable,
    VoxelBusters.RuntimeSerialization.IRuntimeSerializable
{
    #region Private Attributes
    private Animator _animator;
    #endregion

    #region Serialization data
    [UniqueIdentifier, SerializeField]
    private string _uniqueID;
    #endregion

    #region Unity Methods
    private void Awake()
    {
        SerializedManager.Add(UniqueID, this);
        _animator = GetComponent(typeof(Animator)) as Animator;
    }
    #endregion

    #region Activable methods
    public override void Active()
    {
        if (!isActive)
        {
            isActive = true;
            _animator.SetTrigger("Open");
        }
    }

    public override void Disable()
    {
        if (isActive)
        {
            isActive = false;
            _animator.SetTrigger("Close");
        }
    }

    public override void Restore()
    {
        isActive = true;
        // Normalized time 1 shows the end pose without playing the clip.
        _animator.Play("OpenDoor", 0, 1);
    }
    #endregion

    #region IRuntimeSerializable
    public string UniqueID
    {
        get { return _uniqueID; }
    }

    public void WriteSerializationData(VoxelBusters.RuntimeSerialization.RuntimeSerializationInfo _info)
    {
        _info.AddValue("_isActive", isActive);
    }

    public object ReadSerializationData(VoxelBusters.RuntimeSerialization.RuntimeSerializationInfo _info)
    {
        isActive = _info.GetValue<bool>("_isActive", false);
        // A saved closed state only sets the flag; the Animator keeps its current state.
        if (isActive)
        {
            _animator.Play("OpenDoor", 0, 1);
        }
        return this;
    }
    #endregion
}
