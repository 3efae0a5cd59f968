/*
 * Serializable teleport destination: a scene path plus the destination id handed to LoadLevelByID.
 */
using System;
using UnityEngine;

[Serializable]
public class TeleportInfo
{
    public string sceneName;
    public string teleportDestination;

    public string onlySceneName
    {
        get
        {
            // Returns the text after the last '/': "Levels/Park" gives "Park", and a name with no
            // '/' comes back whole.
            var strings = sceneName.Split('/');
            var onlyScene = strings[strings.Length - 1];
            return onlyScene;
        }
    }
}
