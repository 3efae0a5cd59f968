namespace CrossingSouls.GUI
{
    /// <summary>
    /// A modal window of the GUI. Open windows are stacked in GUIController.windows; the one on top owns the input.
    /// </summary>
    public interface IWindows
    {
    }
}
