// Stand-in for the Unity engine (UnityEngine): Cursor (no cursor here; the values are kept).
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public enum CursorMode
    {
        Auto
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;

        internal static Texture2D s_Texture;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            s_Texture = texture;
        }

        internal static void Reset()
        {
            lockState = CursorLockMode.None;
            visible = true;
            s_Texture = null;
        }
    }
}
