// Stand-in for Unity's UnityEngine.Input and KeyCode: input is state that the host or a test sets; presses and
// releases become visible at the next frame start (Input.NextFrame), as GetKeyDown/GetKeyUp for exactly that frame.
using System.Collections.Generic;

namespace UnityEngine
{
    // The keys the game reads, Space (the tests press it) and Alpha0 (the host counts digits from it).
    public enum KeyCode
    {
        Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, Alpha1 = 49, A = 97, D = 100, S = 115, W = 119,
        Delete = 127, RightArrow = 275, LeftArrow = 276, LeftControl = 306, Mouse0 = 323
    }

    public enum IMECompositionMode { On = 1 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), downs = new HashSet<KeyCode>(), ups = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool down)> pending = new List<(KeyCode, bool)>();
        static readonly Dictionary<string, float> pendingDeltas = new Dictionary<string, float>(), deltas = new Dictionary<string, float>();
        static Vector3 lastMouse, mouseDelta;

        public static Vector3 mousePosition { get; private set; }
        public static IMECompositionMode imeCompositionMode { get; set; }

        // ---- what the host sets ----

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetKey(KeyCode key, bool down) => pending.Add((key, down));

        // An axis set (the scroll wheel) is a per-frame delta: it counts for the next frame only.
        public static void SetAxis(string name, float value) => pendingDeltas[name] = value;

        internal static void NextFrame()
        {
            downs.Clear();
            ups.Clear();
            foreach (var (key, down) in pending)
            {
                if (down && held.Add(key)) downs.Add(key);
                if (!down && held.Remove(key)) ups.Add(key);
            }
            pending.Clear();
            deltas.Clear();
            foreach (var kv in pendingDeltas) deltas[kv.Key] = kv.Value;
            pendingDeltas.Clear();
            mouseDelta = mousePosition - lastMouse;
            lastMouse = mousePosition;
        }

        public static void ResetInputAxes()
        {
            held.Clear(); downs.Clear(); ups.Clear(); pending.Clear();
            deltas.Clear(); pendingDeltas.Clear();
            mouseDelta = Vector3.zero;
            lastMouse = mousePosition;
        }

        // ---- what the game reads ----

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downs.Contains(key);
        public static bool GetKeyUp(KeyCode key) => ups.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static bool anyKey => held.Count > 0;

        // A delta set for this frame wins; otherwise the mouse movement (0.1 per pixel) drives Mouse X/Y.
        public static float GetAxis(string name)
        {
            if (deltas.TryGetValue(name, out float d)) return d;
            return name == "Mouse X" ? mouseDelta.x * 0.1f : name == "Mouse Y" ? mouseDelta.y * 0.1f : 0;
        }
    }
}
