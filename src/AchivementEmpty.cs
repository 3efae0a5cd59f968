/*
 * Stands in for an achievement system: resetting or unlocking only logs a warning and records
 * nothing.
 */
using CrossingSouls.Core;
using UnityEngine;

public class AchivementEmpty : IAchivement
{
    public AchivementEmpty() { }

    public void ResetAchivements()
    {
        Debug.LogWarning("No Achivement system active");
    }

    public void UnlockAchivement(CrossingSouls.Core.AchivementEnum achivement)
    {
        Debug.LogWarning("No Achivement system active");
    }
}
