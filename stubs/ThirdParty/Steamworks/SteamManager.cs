// Stand-in for the Steamworks.NET SteamManager script: Steam is a platform service that is not rebuilt, so it is never initialized.
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    public static bool s_UseSteam;

    public static bool Initialized
    {
        get { return false; }
    }
}
