/*
 * Realm entity that enables its child "InteractiveArea" collider only while the active character
 * belongs to the Living realm. The realm connection hooks do nothing here.
 */
using UnityEngine;
using CrossingSouls.Entity;
using VoxelBusters.RuntimeSerialization;

public class InteractiveRealm : EntityRealm
{

    private Collider2D _interactiveArea;

    #region Basic Logic Methods
    public override void Awake()
    {
        _interactiveArea = transform.Find("InteractiveArea").GetComponent(typeof(Collider2D)) as Collider2D;
    }
    #endregion

    #region When character changes
    protected override void OnActiveCharacterChanged(CrossingSouls.Player.CharacterManager newCharacter)
    {
        // For example, switching to a Duat character disables the collider, and switching back to
        // a living one enables it again.
        _interactiveArea.enabled = newCharacter.Parent.Realm == Realms.Living;
    }
    #endregion

    #region When realm changes
    protected override void OnDuatConnection()
    {
    }

    protected override void OnLivingConnection()
    {
    }
    #endregion
}
