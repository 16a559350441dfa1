// Stand-in for the Unity engine (UnityEngine): input as the host delivers it. Keys and mouse
// buttons are held or clicked by the host; there is no touch screen (a desktop player); the
// on-screen keyboard returns what the host typed into the focused control.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftShift = 304, LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

    public class TouchScreenKeyboard
    {
        public string text = "";
        public bool done;
        public bool active = true;

        /// <summary>Answers at once with the text the host typed into the focused control.</summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure)
        {
            string typed = Input.TakeTyped(GUI.GetNameOfFocusedControl());
            return new TouchScreenKeyboard { text = typed ?? text, done = true, active = false };
        }
        public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default, false, false, false); }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> before = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> clicked = new HashSet<KeyCode>();
        static readonly Dictionary<string, string> typed = new Dictionary<string, string>();
        static Vector2 mouse = new Vector2(0f, 0f);

        // ---- for the host ----

        /// <summary>Holds or releases a key or mouse button (KeyCode.Mouse0 is the left button).</summary>
        public static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }

        /// <summary>Moves the mouse to a point in IMGUI coordinates (origin top left).</summary>
        public static void SetMouse(float x, float y) { mouse = new Vector2(x, y); }

        /// <summary>Presses and releases the left button at a point within the coming frame.</summary>
        public static void Click(float x, float y, string target)
        {
            SetMouse(x, y);
            clicked.Add(KeyCode.Mouse0);
            GUI.QueueClick(new Vector2(x, y), target);
        }

        /// <summary>Text for the IMGUI text field or keyboard of the named control.</summary>
        public static void Type(string control, string text) { typed[control] = text; }

        internal static string TakeTyped(string control)
        {
            string t;
            if (control == null || !typed.TryGetValue(control, out t)) return null;
            typed.Remove(control);
            return t;
        }

        internal static void EndFrame()
        {
            before.Clear();
            foreach (KeyCode k in held) before.Add(k);
            foreach (KeyCode k in clicked) before.Remove(k);
            clicked.Clear();
        }

        internal static void Reset()
        {
            held.Clear(); before.Clear(); clicked.Clear(); typed.Clear();
            mouse = new Vector2(0f, 0f);
        }

        // ---- Unity's Input ----

        static bool Held(KeyCode k) { return held.Contains(k) || clicked.Contains(k); }

        public static bool GetKey(KeyCode key) { return Held(key); }
        public static bool GetKeyDown(KeyCode key) { return Held(key) && !before.Contains(key); }
        public static bool GetMouseButton(int button) { return Held(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        /// <summary>In screen pixels with the origin at the bottom left, as Unity gives it.</summary>
        public static Vector3 mousePosition { get { return new Vector3(mouse.x, Screen.height - mouse.y, 0f); } }
        internal static Vector2 guiMouse { get { return mouse; } }

        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds."); }

        public static float GetAxis(string axis)
        {
            if (axis == "Horizontal") return (Held(KeyCode.D) || Held(KeyCode.RightArrow) ? 1f : 0f) - (Held(KeyCode.A) || Held(KeyCode.LeftArrow) ? 1f : 0f);
            if (axis == "Vertical") return (Held(KeyCode.W) || Held(KeyCode.UpArrow) ? 1f : 0f) - (Held(KeyCode.S) || Held(KeyCode.DownArrow) ? 1f : 0f);
            return 0f;
        }
    }
}
