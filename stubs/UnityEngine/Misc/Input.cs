// Stand-in for UnityEngine.Input, Cursor and CursorLockMode (Unity engine): the legacy input
// reads a state that the host sets between frames; the Down states and the scroll hold for one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        static Input()
        {
            EngineHost.FrameEnded += () =>
            {
                s_Down.Clear();
                mouseScrollDelta = Vector2.zero;
            };
            EngineHost.Reseted += () =>
            {
                s_Held.Clear();
                s_Down.Clear();
                s_Axes.Clear();
                mousePosition = Vector3.zero;
                mouseScrollDelta = Vector2.zero;
                touchCount = 0;
            };
        }

        public static Vector3 mousePosition { get; private set; }

        public static Vector2 mouseScrollDelta { get; private set; }

        public static int touchCount { get; private set; }

        public static bool anyKeyDown => s_Down.Count > 0;

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        public static bool GetKeyDown(string name) => s_Down.Contains(KeyFromName(name));

        public static bool GetMouseButtonDown(int button) => s_Down.Contains(KeyCode.Mouse0 + button);

        /// <summary>
        /// An axis the host never set gives 0 here; Unity throws an ArgumentException for an axis
        /// name that is not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float value) ? value : 0f;

        // Unity's key names: "a", "1", "[1]" (keypad), "left shift", "up", "space"...
        static KeyCode KeyFromName(string name)
        {
            string n = (name ?? "").Trim();
            if (n.Length == 1 && char.IsDigit(n[0]))
            {
                return KeyCode.Alpha0 + (n[0] - '0');
            }
            if (n.Length == 3 && n[0] == '[' && char.IsDigit(n[1]))
            {
                return KeyCode.Keypad0 + (n[1] - '0');
            }
            n = n.Replace(" ", "");
            if (Enum.TryParse(n, true, out KeyCode key) || Enum.TryParse(n + "Arrow", true, out key))
            {
                return key;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // Host part: the state the next frame reads. A key or mouse button pressed now is Down for
        // the frame that runs next.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && s_Held.Add(key))
            {
                s_Down.Add(key);
            }
            else if (!pressed)
            {
                s_Held.Remove(key);
            }
        }

        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);

        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;

        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        public static void SetMouseScrollDelta(Vector2 delta) => mouseScrollDelta = delta;

        public static void SetTouchCount(int count) => touchCount = count;
    }
}
