// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI. Each frame has a Layout
// pass and then one event pass (a mouse-up where the host clicked, otherwise a repaint). Every
// call of the event pass is recorded so the host can show the screen; GUI.Button is true in the
// event pass when the host's click falls inside its rect, as Unity does on mouse-up.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Event
    {
        public EventType type;
        public Vector2 mousePosition;
        public static Event current { get; internal set; }
        public void Use() { type = EventType.Used; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public string name = "";
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
        public static GUIStyle none { get { return new GUIStyle { name = "none" }; } }

        /// <summary>A style named by a string is looked up in the current skin, as Unity allows.</summary>
        public static implicit operator GUIStyle(string name) { return GUI.skin.Find(name); }
    }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public static GUIContent none { get { return new GUIContent(); } }
    }

    public class GUISkin : Object
    {
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle textField = new GUIStyle { name = "textfield" };
        public GUIStyle Find(string n)
        {
            switch (n)
            {
                case "box": return box;
                case "button": return button;
                case "label": return label;
                case "textfield": return textField;
            }
            return GUIStyle.none;
        }
    }

    /// <summary>One drawn item of the event pass: its kind, rect, texture or style name, and text.</summary>
    public class GUIItem
    {
        public string kind;
        public Rect rect;
        public string name;
        public string text;
        public float alpha = 1f;
        public override string ToString()
        {
            string r = "(" + rect.x.ToString("F0") + "," + rect.y.ToString("F0") + " " + rect.width.ToString("F0") + "x" + rect.height.ToString("F0") + ")";
            return kind + " " + r + (name != "" ? " " + name : "") + (text != "" ? " \"" + text.Replace("\n", "\\n") + "\"" : "")
                + (alpha < 1f ? " (alpha " + alpha.ToString("0.0#") + ")" : "");
        }
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static bool enabled = true;
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        static GUISkin theSkin;
        public static GUISkin skin { get { return theSkin ?? (theSkin = new GUISkin()); } set { theSkin = value; } }

        static List<GUIItem> items = new List<GUIItem>();
        static List<GUIItem> lastFrame = new List<GUIItem>();
        static bool hasClick;
        static Vector2 clickPoint;
        static string clickTarget;
        static int clickOccurrence;
        static readonly Dictionary<string, int> seen = new Dictionary<string, int>();
        static string nextControl;
        static string focused = "";

        /// <summary>What the event pass of the last frame drew, in order.</summary>
        public static IList<GUIItem> LastFrame() { return lastFrame.AsReadOnly(); }

        internal static void QueueClick(Vector2 p, string target)
        {
            hasClick = true;
            clickPoint = p;
            clickTarget = null;
            clickOccurrence = 1;
            if (target != null)
            {
                int hash = target.LastIndexOf('#');
                int n;
                if (hash > 0 && int.TryParse(target.Substring(hash + 1), out n)) { clickTarget = target.Substring(0, hash); clickOccurrence = n; }
                else clickTarget = target;
            }
        }

        internal static EventType EventPassType() { return hasClick ? EventType.MouseUp : EventType.Repaint; }

        internal static void BeginFrame() { items = new List<GUIItem>(); }

        internal static void BeginPass(EventType type)
        {
            Event.current = new Event { type = type, mousePosition = Input.guiMouse };
            items.Clear();
            seen.Clear();
            color = Color.white;
            enabled = true;
        }

        internal static void EndFrame()
        {
            lastFrame = items;
            hasClick = false;
            Event.current = new Event { type = EventType.Repaint, mousePosition = Input.guiMouse };
        }

        internal static void Reset()
        {
            items = new List<GUIItem>();
            lastFrame = new List<GUIItem>();
            hasClick = false;
            nextControl = null;
            focused = "";
            theSkin = null;
            color = Color.white;
        }

        static bool Recording { get { return Event.current != null && Event.current.type != EventType.Layout; } }

        static void Record(string kind, Rect r, string name, string text)
        {
            if (Recording) items.Add(new GUIItem { kind = kind, rect = r, name = name ?? "", text = text ?? "", alpha = color.a });
        }

        static string TexName(Texture t) { return t != null ? t.name : ""; }

        static bool Pressed(Rect r, string name)
        {
            Record("button", r, name, "");
            if (Event.current == null || Event.current.type != EventType.MouseUp || !enabled) return false;
            if (clickTarget != null)
            {
                int n;
                seen.TryGetValue(name, out n);
                seen[name] = ++n;
                if (name != clickTarget || n != clickOccurrence) return false;
            }
            else if (!r.Contains(clickPoint)) return false;
            Event.current.Use();
            return true;
        }

        public static bool Button(Rect r, Texture image) { return Pressed(r, TexName(image)); }
        public static bool Button(Rect r, Texture image, GUIStyle style) { return Pressed(r, TexName(image)); }
        public static bool Button(Rect r, string text) { return Pressed(r, text); }
        public static bool Button(Rect r, string text, GUIStyle style) { return Pressed(r, text); }
        public static bool Button(Rect r, GUIContent content) { return Pressed(r, content.image != null ? TexName(content.image) : content.text); }
        public static bool Button(Rect r, GUIContent content, GUIStyle style) { return Button(r, content); }

        public static void Label(Rect r, string text) { Record("label", r, "", text); }
        public static void Label(Rect r, string text, GUIStyle style) { Record("label", r, "", text); }
        public static void Label(Rect r, Texture image) { Record("texture", r, TexName(image), ""); }
        public static void Label(Rect r, GUIContent content) { Record("label", r, TexName(content.image), content.text); }
        public static void Label(Rect r, GUIContent content, GUIStyle style) { Label(r, content); }

        public static void DrawTexture(Rect r, Texture image) { Record("texture", r, TexName(image), ""); }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode) { DrawTexture(r, image); }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode, bool alphaBlend) { DrawTexture(r, image); }

        public static void Box(Rect r, string text) { Record("box", r, "", text); }
        public static void Box(Rect r, string text, GUIStyle style) { Record("box", r, "", text); }
        public static void Box(Rect r, Texture image) { Record("box", r, TexName(image), ""); }
        public static void Box(Rect r, GUIContent content) { Record("box", r, TexName(content.image), content.text); }

        public static void SetNextControlName(string name) { nextControl = name; }
        public static string GetNameOfFocusedControl() { return focused; }
        public static void FocusControl(string name) { focused = name ?? ""; }

        static string Field(Rect r, string text, string kind)
        {
            string control = nextControl;
            nextControl = null;
            string typed = Input.TakeTyped(control);
            if (typed != null)
            {
                text = typed;
                focused = control;
            }
            Record(kind, r, control, kind == "passwordfield" ? new string('*', text.Length) : text);
            return text;
        }

        public static string TextField(Rect r, string text) { return Field(r, text, "textfield"); }
        public static string TextField(Rect r, string text, GUIStyle style) { return Field(r, text, "textfield"); }
        public static string TextField(Rect r, string text, int maxLength, GUIStyle style) { return Field(r, text, "textfield"); }
        public static string PasswordField(Rect r, string password, char maskChar) { return Field(r, password, "passwordfield"); }
        public static string PasswordField(Rect r, string password, char maskChar, GUIStyle style) { return Field(r, password, "passwordfield"); }
    }
}
