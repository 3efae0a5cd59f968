/*
 * Asset that lists, per scene, the origin names of that scene's teleports. SaveTeleports refreshes
 * a scene's entry from the objects loaded at that moment, and creates a new entry only when some
 * teleport or air duct is loaded. GetLevels returns the stored scene names.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeleportsData : ScriptableObject
{
    public List<TeleportsScene> teleportsData = new List<TeleportsScene>();

    /// <summary>
    /// Matches on the last path segment and adopts the given path. For
    /// "Levels/Town/Park", the first entry whose last segment is "Park", such as "Old/Park", is
    /// renamed to "Levels/Town/Park".
    /// </summary>
    public TeleportsScene GetTeleport(string level)
    {
        var strings = level.Split('/');
        var onlyScene = strings[strings.Length - 1];
        var teleportsScene = teleportsData.Find((x) => x.sceneName == onlyScene || x.sceneName.EndsWith("/" + onlyScene));
        if (teleportsScene != null && teleportsScene.sceneName != level)
        {
            Debug.Log("Found old name: " + teleportsScene.sceneName + " updating to: " + level);
            teleportsScene.sceneName = level;
        }
        return teleportsScene;
    }

    public string[] GetLevels()
    {
        List<string> levels = new List<string>();
        foreach (var teleport in teleportsData)
        {
            levels.Add(teleport.sceneName);
        }
        return levels.ToArray();
    }

    public void SaveTeleports(string level)
    {
        TeleportsScene teleportsScene = GetTeleport(level);
        if (teleportsScene != null)
        {
            teleportsScene.SetTeleports();
        }
        else
        {
            // With no teleports loaded, no empty entry is added.
            if (TeleportsScene.HasTeleports())
            {
                teleportsData.Add(new TeleportsScene(level));
            }
        }
    }
}
