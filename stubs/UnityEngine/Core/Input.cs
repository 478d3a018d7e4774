// Stand-in for the engine's Input: keys, mouse buttons, axes and the mouse position, fed by the host each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Space, Tab, Return, Escape, LeftShift, RightShift, LeftControl, RightControl, LeftAlt,
        LeftBracket, RightBracket, F5, F6, Mouse0, Mouse1, Mouse2, Mouse3, Mouse4
    }

    public static class Input
    {
        private static readonly HashSet<string> held = new HashSet<string>();
        private static readonly HashSet<string> pressed = new HashSet<string>();
        private static readonly HashSet<string> released = new HashSet<string>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        public static void SetKey(string key, bool down)
        {
            key = key.ToLowerInvariant();
            if (down && held.Add(key))
            {
                pressed.Add(key);
            }
            else if (!down && held.Remove(key))
            {
                released.Add(key);
            }
        }

        public static void SetMouseButton(int button, bool down)
        {
            SetKey("mouse " + button, down);
        }

        public static void SetAxis(string axis, float value)
        {
            axes[axis] = value;
        }

        internal static void EndFrame()
        {
            pressed.Clear();
            released.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            axes.Clear();
            mousePosition = Vector3.zero;
        }

        /// <summary>
        /// An unknown key name just gives false here, whereas Unity throws an ArgumentException for
        /// it.
        /// </summary>
        public static bool GetKey(string key)
        {
            return held.Contains(key.ToLowerInvariant());
        }

        public static bool GetKeyDown(string key)
        {
            return pressed.Contains(key.ToLowerInvariant());
        }

        public static bool GetKeyUp(string key)
        {
            return released.Contains(key.ToLowerInvariant());
        }

        public static bool GetKey(KeyCode key)
        {
            return GetKey(Name(key));
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return GetKeyDown(Name(key));
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return GetKeyUp(Name(key));
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey("mouse " + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown("mouse " + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp("mouse " + button);
        }

        /// <summary>
        /// An axis that was never set returns 0 here, instead of throwing as Unity does for an axis
        /// that is not set up.
        /// </summary>
        public static float GetAxis(string axis)
        {
            return axes.TryGetValue(axis, out float value) ? value : 0;
        }

        /// <summary>
        /// Unity smooths GetAxis for keyboard axes but not GetAxisRaw; here both return the value
        /// last passed to SetAxis.
        /// </summary>
        public static float GetAxisRaw(string axis)
        {
            return GetAxis(axis);
        }

        private static string Name(KeyCode key)
        {
            string text = key.ToString();
            switch (key)
            {
                case KeyCode.LeftShift: return "left shift";
                case KeyCode.RightShift: return "right shift";
                case KeyCode.LeftControl: return "left ctrl";
                case KeyCode.RightControl: return "right ctrl";
                case KeyCode.LeftAlt: return "left alt";
                case KeyCode.LeftBracket: return "[";
                case KeyCode.RightBracket: return "]";
            }
            if (text.StartsWith("Alpha"))
            {
                return text.Substring(5);
            }
            if (text.StartsWith("Mouse"))
            {
                return "mouse " + text.Substring(5);
            }
            return text.ToLowerInvariant();
        }
    }
}
