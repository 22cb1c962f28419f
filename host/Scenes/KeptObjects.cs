// The objects that the game keeps across scenes (DontDestroyOnLoad); built with whichever scene comes first.
using UnityEngine;

namespace Host
{
    public static class KeptObjects
    {
        public static void BuildIfMissing()
        {
            if (Object.FindAnyObjectByType<SteamController>() != null)
            {
                return;
            }
            SteamController steam = Build.Object<SteamController>("SteamController");
            GameObject platform = Build.Object("Platform", steam.transform);
            PlatformUser user = Build.Add<PlatformUser>(platform);
            PlatformNetworking networking = Build.Add<PlatformNetworking>(platform);
            Build.Add<Platform>(platform).Set("UserData", user).Set("Networking", networking);
            Build.Object<GameSettings>("GameSettings");
            Build.Object<GameSaveDataController>("GameSaveDataController");
            Build.Object<CursorController>("CursorController");
        }
    }
}
