// Stand-in for the Steamworks.NET sample's SteamManager behaviour: the platform service is not running here.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour
{
    // The service is not running: the game takes its offline path.
    public static bool Initialized { get { return false; } }

    void Update() { SteamAPI.RunCallbacks(); }
}
