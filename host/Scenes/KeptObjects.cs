// The objects that the game keeps across scenes (DontDestroyOnLoad); built with whichever scene comes first.
using UnityEngine;

namespace Host
{
    public static class KeptObjects
    {
        /// <summary>
        /// The presence of a SteamController marks the kept set as built. These objects survive
        /// scene loads, so later scene builds return here and build no duplicates.
        /// </summary>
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
            // Platform's UserData and Networking are the components added beside it on the same
            // "Platform" object.
            Build.Add<Platform>(platform).Set("UserData", user).Set("Networking", networking);
            Build.Object<GameSettings>("GameSettings");
            Build.Object<GameSaveDataController>("GameSaveDataController");
            // Each cursor texture is a named 1×1 placeholder.
            Build.Object<CursorController>("CursorController", null, c => c
                .Set("_interactableLayerMask", (LayerMask)(LayerMasks.Default | LayerMasks.CursorButNoPhysics))
                .Set("_noControlCursorTexture", new Texture2D(1, 1) { name = "NoControlCursor" })
                .Set("_pointCursorTexture", new Texture2D(1, 1) { name = "PointCursor" })
                .Set("_hoverCursorTexture", new Texture2D(1, 1) { name = "HoverCursor" })
                .Set("_hoverCantUseCursorTexture", new Texture2D(1, 1) { name = "HoverCantUseCursor" })
                .Set("_grabCursorTexture", new Texture2D(1, 1) { name = "GrabCursor" }));
        }
    }
}
