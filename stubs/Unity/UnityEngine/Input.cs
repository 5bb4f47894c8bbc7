// Part of the engine stand-in (stubs/Unity): the legacy Input class and KeyCode, driven by the console's `key` line.
using System.Collections.Generic;

namespace UnityEngine
{
    // The keys the scripts read (values as in Unity).
    public enum KeyCode
    {
        Return = 13, Escape = 27, N = 110, Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274,
        F2 = 283, LeftShift = 304
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> queued = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();

        // There is no pointer: it stays at the origin.
        public static Vector3 mousePosition { get; }

        public static bool GetKey(KeyCode key) => down.Contains(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        // Keys pressed together: down (and held) during the next frame, released in the frame after.
        internal static void Press(IEnumerable<KeyCode> keys)
        {
            foreach (KeyCode k in keys) queued.Add(k);
        }

        internal static void BeginFrame()
        {
            down = new HashSet<KeyCode>(queued);
            queued.Clear();
        }

        internal static void Reset()
        {
            queued.Clear();
            down.Clear();
        }
    }
}
