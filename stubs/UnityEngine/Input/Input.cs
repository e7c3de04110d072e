/* Stand-in for Unity's Input class: keys, mouse buttons, axes and the pointer, fed by the start through
 * UnityEngine.StandIn.Devices; Engine.Frame ends each frame's down/up edges. */
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<string> held = new HashSet<string>();
        internal static readonly HashSet<string> down = new HashSet<string>();
        internal static readonly HashSet<string> up = new HashSet<string>();
        internal static Vector2 mouseDelta;
        internal static float scroll;

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>Whether text input goes through an input method editor; kept for the code that sets and restores it.</summary>
        public static IMECompositionMode imeCompositionMode { get; set; }

        public static bool GetKey(string name) { return held.Contains(name.ToLowerInvariant()); }
        public static bool GetKeyDown(string name) { return down.Contains(name.ToLowerInvariant()); }
        public static bool GetKeyUp(string name) { return up.Contains(name.ToLowerInvariant()); }
        public static bool GetKey(KeyCode key) { return GetKey(key.ToString()); }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(key.ToString()); }
        public static bool GetKeyUp(KeyCode key) { return GetKeyUp(key.ToString()); }

        /// <summary>Mouse buttons: 0 left, 1 right, 2 middle.</summary>
        public static bool GetMouseButton(int button) { return GetKey("mouse " + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown("mouse " + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp("mouse " + button); }

        /// <summary>Fire1, Fire2 and Fire3 are the left, right and middle mouse buttons.</summary>
        public static bool GetButton(string name) { return GetMouseButton(FireButton(name)); }
        public static bool GetButtonDown(string name) { return GetMouseButtonDown(FireButton(name)); }
        public static bool GetButtonUp(string name) { return GetMouseButtonUp(FireButton(name)); }

        static int FireButton(string name)
        {
            switch (name)
            {
                case "Fire1": return 0;
                case "Fire2": return 1;
                case "Fire3": return 2;
                default: throw new System.ArgumentException("Input Button " + name + " is not setup.");
            }
        }

        /// <summary>
        /// Horizontal and Vertical read the arrow keys and a/d, s/w as -1, 0 or 1; Mouse X and Mouse Y
        /// the pointer's move this frame at Unity's default sensitivity 0.1; Mouse ScrollWheel the
        /// wheel's turn this frame.
        /// </summary>
        public static float GetAxis(string name)
        {
            switch (name)
            {
                case "Horizontal": return KeyAxis("a", "left", "d", "right");
                case "Vertical": return KeyAxis("s", "down", "w", "up");
                case "Mouse X": return mouseDelta.x * 0.1f;
                case "Mouse Y": return mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return scroll;
                default: throw new System.ArgumentException("Input Axis " + name + " is not setup.");
            }
        }

        static float KeyAxis(string neg, string neg2, string pos, string pos2)
        {
            float v = 0f;
            if (GetKey(neg) || GetKey(neg2)) v -= 1f;
            if (GetKey(pos) || GetKey(pos2)) v += 1f;
            return v;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            mouseDelta = Vector2.zero;
            scroll = 0f;
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>
    /// The start's side of Input: keys by Unity name ("w", "left"), mouse buttons 0-2, pointer and
    /// wheel. A press or release shows as GetKeyDown/GetKeyUp until the end of the next frame.
    /// </summary>
    public static class Devices
    {
        public static void Press(string key)
        {
            key = key.ToLowerInvariant();
            if (Input.held.Add(key)) Input.down.Add(key);
        }

        public static void Release(string key)
        {
            key = key.ToLowerInvariant();
            if (Input.held.Remove(key)) Input.up.Add(key);
        }

        public static void PressMouse(int button) { Press("mouse " + button); }
        public static void ReleaseMouse(int button) { Release("mouse " + button); }

        public static void MoveMouse(float x, float y)
        {
            Vector3 old = Input.mousePosition;
            Input.mouseDelta += new Vector2(x - old.x, y - old.y);
            Input.mousePosition = new Vector3(x, y, 0f);
        }

        public static void Scroll(float amount) { Input.scroll += amount; }

        internal static void Reset()
        {
            Input.held.Clear();
            Input.EndFrame();
            Input.mousePosition = Vector3.zero;
        }
    }
}
