// Stand-in for Steamworks.NET's SteamManager (global namespace): starts the Steam stand-in and posts its callbacks.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    // True once Init found the game owned (SteamAPI.Init), until shutdown or SteamStandIn.Reset.
    public static bool Initialized => SteamStandIn.sInitialized;

    public void Init()
    {
        if (!Initialized) SteamAPI.Init();
    }

    public void MyUpdate()
    {
        if (Initialized) SteamAPI.RunCallbacks();
    }

    void OnDestroy()
    {
        if (Initialized) SteamStandIn.Shutdown();
    }
}
