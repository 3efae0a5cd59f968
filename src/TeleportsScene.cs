/*
 * Pairs a scene path with the origin names of the teleports found in it. The origins come from
 * every loaded TeleportObject and TeleportByQuest, and from AirDucts whose useExternalScene is
 * set. The list is rebuilt from whatever is loaded when SetTeleports runs, so it reflects the open
 * scene rather than the one named by sceneName.
 */
using System.Collections.Generic;
using CrossingSouls;
using UnityEngine;

[System.Serializable]
public class TeleportsScene
{
    public string sceneName;
    public List<string> teleportsOrigins;

    public TeleportsScene(string sceneName)
    {
        this.sceneName = sceneName;
        teleportsOrigins = new List<string>();
        // The constructor fills the list right away from the loaded objects.
        SetTeleports();
    }

    public void SetTeleports()
    {
        // Cleared first so that a refresh replaces the origins instead of appending to them.
        teleportsOrigins.Clear();

        var tphs = Resources.FindObjectsOfTypeAll(typeof(TeleportObject)) as TeleportObject[];
        foreach (var tph in tphs)
        {
            // Skips null entries and those whose hideFlags equal exactly HideInHierarchy;
            // FindObjectsOfTypeAll also returns inactive objects and assets.
            if (tph == null || tph.hideFlags == HideFlags.HideInHierarchy)
                continue;
            teleportsOrigins.Add(tph.originName);
        }

        var tphsByQuest = Resources.FindObjectsOfTypeAll(typeof(TeleportByQuest)) as TeleportByQuest[];
        foreach (var tph in tphsByQuest)
        {
            if (tph == null || tph.hideFlags == HideFlags.HideInHierarchy)
                continue;
            teleportsOrigins.Add(tph.originName);
        }

        var airDucks = Resources.FindObjectsOfTypeAll(typeof(AirDuct)) as AirDuct[];
        foreach (var duct in airDucks)
        {
            if (duct == null || duct.hideFlags == HideFlags.HideInHierarchy)
                continue;
            if (duct.useExternalScene)
                teleportsOrigins.Add(duct.originName);
        }

    }

    /// <summary>
    /// Counts every AirDuct, whatever its useExternalScene value.
    /// </summary>
    public static bool HasTeleports()
    {
        return (Resources.FindObjectsOfTypeAll(typeof(TeleportObject)) as TeleportObject[]).Length > 0
            || (Resources.FindObjectsOfTypeAll(typeof(TeleportByQuest)) as TeleportByQuest[]).Length > 0
            || (Resources.FindObjectsOfTypeAll(typeof(AirDuct)) as AirDuct[]).Length > 0;
    }
}
