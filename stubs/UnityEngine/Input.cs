// Stand-in for Unity's UnityEngine.Input and KeyCode: input is state that the host or a test sets; presses and
// releases become visible at the next frame start (Input.NextFrame), as GetKeyDown/GetKeyUp for exactly that frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum IMECompositionMode { Auto = 0, On = 1, Off = 2 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), downs = new HashSet<KeyCode>(), ups = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool down)> pending = new List<(KeyCode, bool)>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, float> pendingDeltas = new Dictionary<string, float>(), deltas = new Dictionary<string, float>();
        static Vector3 lastMouse, mouseDelta;
        static string pendingString = "";

        public static Vector3 mousePosition { get; private set; }
        public static string inputString { get; private set; } = "";
        public static IMECompositionMode imeCompositionMode { get; set; }

        // ---- what the host sets ----

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetKey(KeyCode key, bool down) => pending.Add((key, down));
        public static void SetInputString(string s) => pendingString += s;

        // Mouse X/Y and the scroll wheel are per-frame deltas: they count for the next frame only. Other axes hold.
        public static void SetAxis(string name, float value)
        {
            if (IsDelta(name)) pendingDeltas[name] = value; else axes[name] = value;
        }

        static bool IsDelta(string name) => name == "Mouse X" || name == "Mouse Y" || name == "Mouse ScrollWheel";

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
            inputString = pendingString;
            pendingString = "";
            mouseDelta = mousePosition - lastMouse;
            lastMouse = mousePosition;
        }

        public static void ResetInputAxes()
        {
            held.Clear(); downs.Clear(); ups.Clear(); pending.Clear();
            axes.Clear(); deltas.Clear(); pendingDeltas.Clear();
            inputString = pendingString = "";
            mouseDelta = Vector3.zero;
            lastMouse = mousePosition;
        }

        // ---- what the game reads ----

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downs.Contains(key);
        public static bool GetKeyUp(KeyCode key) => ups.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => downs.Count > 0;

        // Unity's key names: "a", "1", "up", "left shift", "right ctrl", "enter", "f1", "mouse 0"...
        static KeyCode KeyFromName(string name)
        {
            string n = name.Trim().ToLowerInvariant();
            if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
            if (n.StartsWith("mouse ")) return KeyCode.Mouse0 + int.Parse(n.Substring(6));
            if (n == "up" || n == "down" || n == "left" || n == "right") n += "arrow";
            if (n == "enter") return KeyCode.KeypadEnter;
            n = n.Replace(" ", "").Replace("ctrl", "control");
            return Enum.TryParse(n, true, out KeyCode k) ? k : throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>
        {
            { "Fire1", new[] { KeyCode.Mouse0, KeyCode.LeftControl } },
            { "Fire2", new[] { KeyCode.Mouse1, KeyCode.LeftAlt } },
            { "Fire3", new[] { KeyCode.Mouse2, KeyCode.LeftShift } },
            { "Jump", new[] { KeyCode.Space } },
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter } },
            { "Cancel", new[] { KeyCode.Escape } },
        };

        static KeyCode[] Button(string name) =>
            buttons.TryGetValue(name, out var keys) ? keys : throw new ArgumentException("Input Button " + name + " is not setup.");

        public static bool GetButton(string name) => Array.Exists(Button(name), GetKey);
        public static bool GetButtonDown(string name) => Array.Exists(Button(name), GetKeyDown);

        // Set axes win; otherwise the keys (Horizontal, Vertical) or the mouse movement (0.1 per pixel) drive them.
        public static float GetAxisRaw(string name)
        {
            if (IsDelta(name))
            {
                if (deltas.TryGetValue(name, out float d)) return d;
                return name == "Mouse X" ? mouseDelta.x * 0.1f : name == "Mouse Y" ? mouseDelta.y * 0.1f : 0;
            }
            if (axes.TryGetValue(name, out float v)) return v;
            if (name == "Horizontal") return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
            if (name == "Vertical") return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
            throw new ArgumentException("Input Axis " + name + " is not setup.");
        }

        public static float GetAxis(string name) => GetAxisRaw(name);

        static float Pair(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1 : 0;
    }
}
