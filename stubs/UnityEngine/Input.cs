// Stand-in for the Unity engine (UnityEngine): Input (keys, mouse buttons, mouse position) from the engine driver's state.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Backspace = 8,
        Escape = 27,
        Alpha1 = 49,
        Alpha2 = 50,
        H = 104,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        Keypad8 = 264,
        Keypad9 = 265,
        LeftShift = 304,
        LeftControl = 306
    }

    public static class Input
    {
        // Keys by KeyCode value; mouse button b as -(b + 1).
        private static readonly HashSet<int> s_Held = new HashSet<int>();
        private static readonly HashSet<int> s_Down = new HashSet<int>();
        private static readonly HashSet<int> s_Up = new HashSet<int>();
        private static readonly List<(int frame, int code, bool press)> s_Scheduled = new List<(int, int, bool)>();
        private static Vector3 s_PreviousMousePosition;
        internal static Vector3 s_MousePosition;

        internal static void Reset()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Scheduled.Clear();
            s_MousePosition = s_PreviousMousePosition = Vector3.zero;
        }

        internal static void Schedule(int frame, int code, bool press)
        {
            s_Scheduled.Add((frame, code, press));
        }

        internal static int Mouse(int button)
        {
            return -(button + 1);
        }

        // At the start of a frame: the presses and releases due now.
        internal static void BeginFrame(int frame, Vector3 mousePosition)
        {
            s_Down.Clear();
            s_Up.Clear();
            s_PreviousMousePosition = s_MousePosition;
            s_MousePosition = mousePosition;
            for (int i = 0; i < s_Scheduled.Count; i++)
            {
                (int due, int code, bool press) = s_Scheduled[i];
                if (due > frame)
                {
                    continue;
                }
                if (press ? s_Held.Add(code) : s_Held.Remove(code))
                {
                    (press ? s_Down : s_Up).Add(code);
                }
                s_Scheduled.RemoveAt(i--);
            }
        }

        public static bool GetKey(KeyCode key)
        {
            return s_Held.Contains((int)key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Down.Contains((int)key);
        }

        public static bool GetMouseButton(int button)
        {
            return s_Held.Contains(Mouse(button));
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_Down.Contains(Mouse(button));
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_Up.Contains(Mouse(button));
        }

        public static Vector3 mousePosition
        {
            get { return s_MousePosition; }
        }

        public static Vector3 mousePositionDelta
        {
            get { return s_MousePosition - s_PreviousMousePosition; }
        }
    }
}
