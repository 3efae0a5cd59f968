// Stand-in for the engine (UnityEngine): Input, reading the state set through Engine.SetKey and friends.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_prevKeys = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        internal static Vector3 s_mouse;
        internal static string s_inputString = "";

        internal static void EndFrame()
        {
            s_prevKeys.Clear();
            s_prevKeys.UnionWith(s_keys);
            s_inputString = "";
        }
        internal static void Reset()
        {
            s_keys.Clear(); s_prevKeys.Clear(); s_axes.Clear(); s_mouse = Vector3.zero; s_inputString = "";
        }

        public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_keys.Contains(key) && !s_prevKeys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !s_keys.Contains(key) && s_prevKeys.Contains(key); }
        public static bool GetKey(string name) { return GetKey(Parse(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(Parse(name)); }

        // key names as the engine spells them ("a", "space", "left shift", "up", "1", "[1]", "enter")
        static KeyCode Parse(string name)
        {
            var n = name.Trim().ToLowerInvariant();
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            switch (n)
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.KeypadEnter;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
            }
            KeyCode k;
            if (Enum.TryParse(n.Replace(" ", ""), true, out k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static Vector3 mousePosition { get { return s_mouse; } }

        public static bool anyKey { get { return s_keys.Count > 0; } }
        public static bool anyKeyDown
        {
            get { foreach (var k in s_keys) if (!s_prevKeys.Contains(k)) return true; return false; }
        }
        public static string inputString { get { return s_inputString; } }

        static float KeyAxis(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2)
        {
            return (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);
        }
        /// <summary>
        /// Values come back at once with no smoothing, so GetAxisRaw gives the same result; Unity's
        /// GetAxis eases toward the key value over a few frames.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float v;
            if (s_axes.TryGetValue(axisName, out v)) return v;
            if (axisName == "Horizontal") return KeyAxis(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D);
            if (axisName == "Vertical") return KeyAxis(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
            // An axis that is neither set nor built in reads as 0 here, while Unity throws an
            // ArgumentException for an axis that is not set up.
            return 0f;
        }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        static KeyCode ButtonKey(string buttonName)
        {
            switch (buttonName)
            {
                case "Submit": return KeyCode.Return;
                case "Cancel": return KeyCode.Escape;
                case "Jump": return KeyCode.Space;
                case "Fire1": return KeyCode.Mouse0;
                case "Fire2": return KeyCode.Mouse1;
                case "Fire3": return KeyCode.Mouse2;
            }
            // An unknown button maps to KeyCode.None and reads as not pressed; Unity throws an
            // ArgumentException for a button that is not set up.
            return KeyCode.None;
        }
        public static bool GetButton(string buttonName) { return GetKey(ButtonKey(buttonName)); }
        public static bool GetButtonDown(string buttonName) { return GetKeyDown(ButtonKey(buttonName)); }
        public static bool GetButtonUp(string buttonName) { return GetKeyUp(ButtonKey(buttonName)); }
    }
}
