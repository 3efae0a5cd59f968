using UnityEngine.UI;

namespace CrossingSouls.UI
{
    /// <summary>
    /// A save-slot entry of the Load Game panel: selectable like a button (MainMenuController gives it the
    /// menu's select and submit sounds).
    /// </summary>
    public class SlotMenu : Selectable
    {
    }
}
