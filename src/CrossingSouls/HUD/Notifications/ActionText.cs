namespace CrossingSouls.HUD.Notifications
{
    /// <summary>
    /// The verb of an action prompt; "_" + its name is the localisation key.
    /// </summary>
    public enum ActionText
    {
        Climb,
        Close,
        Down,
        Hook,
        Launch,
        Observe,
        Open,
        Push,
        Save,
        TurnOff,
        TurnOn,
        Unlock,
        Up
    }
}
