// The host's frame loop and commands (../shared/host.md): it runs frames, delivers the player's
// clicks, keys, typing and controller, and prints what the screen and the world show.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start resets the engine and builds the scene. Run feeds each command line to Execute, which
/// changes the input state and advances frames through Engine.Frame. The screen and world commands
/// print what GUI, the uGUI objects and GameUI hold after the last frame.
/// </summary>
public static class Runner
{
    static bool started;

    /// <summary>A fresh start of the game: the engine forgets everything, then the scene loads.</summary>
    public static void Start()
    {
        Engine.Reset();
        Scene.Build();
        started = true;
    }

    /// <summary>Runs a script of commands, one a line, from the start if the game has not started yet.</summary>
    public static string Run(string script)
    {
        StringWriter output = new StringWriter();
        Run(new StringReader(script), output);
        return output.ToString();
    }

    public static void Run(TextReader input, TextWriter output)
    {
        if (!started) Start();
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are neither run nor echoed.
            if (line == "" || line.StartsWith("#")) continue;
            output.WriteLine("> " + line);
            // Only FormatException, ArgumentException and IndexOutOfRangeException become a bad
            // command line and let the script go on. For example, frames x fails int.Parse, a
            // missing argument overruns the array, and an unknown key name in hold fails
            // Enum.Parse. Any other exception ends Run.
            try { Execute(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), line, output); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                output.WriteLine("bad command: " + e.Message);
            }
        }
    }

    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static void Execute(string[] a, string line, TextWriter output)
    {
        switch (a[0])
        {
            case "frames": Frames(int.Parse(a[1])); break;
            case "mouse": Input.SetMouse(F(a[1]), F(a[2])); break;
            case "click":
                // Three parts mean a raw position; otherwise the argument is a button name. A name
                // that matches nothing prints no button and skips the frame.
                if (a.Length == 3) Input.Click(F(a[1]), F(a[2]), null);
                else if (!Click(a[1])) { output.WriteLine("no button " + a[1]); break; }
                Frames(1);
                break;
            case "hold":
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                Input.SetKey(key, true);
                Frames(int.Parse(a[2]));
                Input.SetKey(key, false);
                break;
            case "type":
                // The text is the rest of the original line after the first argument, with inner
                // spaces kept, so type name hello world types hello world. The search starts at 4,
                // past the command word.
                Input.Type(a[1], line.Substring(line.IndexOf(a[1], 4) + a[1].Length).Trim());
                Frames(1);
                break;
            case "pad":
                Rewired.ReInput.AttachController();
                Rewired.Player pad = Rewired.ReInput.players.GetPlayer(0);
                // Four parts (name, value, frames) set an axis to that value, while three parts
                // set the name to 1. Either way it goes back to 0 after the frames.
                bool axis = a.Length > 3;
                pad.Set(a[1], axis ? F(a[2]) : 1f);
                Frames(int.Parse(a[axis ? 3 : 2]));
                pad.Set(a[1], 0f);
                break;
            case "drag":
                // Press at the first point, move to the second over N frames, release.
                int steps = int.Parse(a[5]);
                Input.SetMouse(F(a[1]), F(a[2]));
                Input.SetKey(KeyCode.Mouse0, true);
                Frames(1);
                for (int i = 1; i <= steps; i++)
                {
                    Input.SetMouse(F(a[1]) + (F(a[3]) - F(a[1])) * i / steps, F(a[2]) + (F(a[4]) - F(a[2])) * i / steps);
                    Frames(1);
                }
                Input.SetKey(KeyCode.Mouse0, false);
                Frames(1);
                break;
            case "screen": Screen_(output); break;
            case "world": World(output); break;
            default: output.WriteLine("unknown command " + a[0]); break;
        }
    }

    /// <summary>Clicks the IMGUI button of that name drawn in the last frame, or presses the uGUI button.</summary>
    static bool Click(string name)
    {
        // A trailing #n picks the nth IMGUI button of that name drawn last frame, such as Play#2;
        // without # it picks the first.
        string bare = name.Contains('#') ? name.Substring(0, name.LastIndexOf('#')) : name;
        int n = name.Contains('#') ? int.Parse(name.Substring(name.LastIndexOf('#') + 1)) : 1;
        GUIItem item = GUI.LastFrame().Where(i => i.kind == "button" && i.name == bare).Skip(n - 1).FirstOrDefault();
        if (item != null)
        {
            Input.Click(item.rect.center.x, item.rect.center.y, bare + "#" + n);
            return true;
        }
        // A uGUI Button is searched only when no IMGUI button matches, taking the first with that
        // object name; #n plays no part there.
        Button button = Active<Button>().FirstOrDefault(b => b.name == bare);
        if (button == null) return false;
        button.Press();
        return true;
    }

    static T[] Active<T>() where T : Component
    {
        return Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<T>()).ToArray();
    }

    static void Screen_(TextWriter o)
    {
        // An outlined text is drawn many times around its place; it is shown once.
        GUIItem[] items = GUI.LastFrame().ToArray();
        // An item is printed only when the next item differs in kind or text, or when its own text
        // is empty. A run of items with the same kind and text therefore prints once, as its last
        // item.
        for (int i = 0; i < items.Length; i++)
            if (i + 1 == items.Length || items[i + 1].kind != items[i].kind || items[i + 1].text != items[i].text || items[i].text == "")
                o.WriteLine(items[i]);
        foreach (Text t in Active<Text>()) o.WriteLine("text " + t.name + " \"" + t.text.Replace("\n", "\\n") + "\"");
        foreach (Button b in Active<Button>())
        {
            Image image = b.GetComponent<Image>();
            Sprite sprite = image != null ? image.overrideSprite : null;
            o.WriteLine("uibutton " + b.name + (b.interactable ? "" : " (not interactable)")
                + (sprite != null ? " image " + sprite.name + " " + sprite.rect.width + "x" + sprite.rect.height : ""));
        }
    }

    static string StateName(int state)
    {
        // This returns the name, without ST_, of a public static int field of GameUI holding this
        // value. If two fields share the value, whichever GetFields gives first wins; with none,
        // the number is printed.
        foreach (FieldInfo f in typeof(GameUI).GetFields(BindingFlags.Public | BindingFlags.Static))
            if (f.Name.StartsWith("ST_") && f.FieldType == typeof(int) && (int)f.GetValue(null) == state) return f.Name.Substring(3);
        return state.ToString();
    }

    /// <summary>
    /// Adding 0.0 turns a negative zero into positive zero, so -0.04 rounds and prints as 0.0
    /// rather than -0.0.
    /// </summary>
    static string N(float f) { return (Math.Round(f, 1) + 0.0).ToString("F1", CultureInfo.InvariantCulture); }
    static string P(Vector3 v) { return "(" + N(v.x) + ", " + N(v.y) + ", " + N(v.z) + ")"; }

    static void World(TextWriter o)
    {
        int c = GameUI.myCharID;
        o.WriteLine("state " + StateName(GameUI.state) + " stage " + GameUI.mapID + " coins " + GameUI.totalCoins + " keys " + GameUI.keyCount
            + " lives " + GameUI.getLivesCount() + " level " + GameUI.myLevel[c] + " xp " + GameUI.myXP[c].ToString(CultureInfo.InvariantCulture));
        // The tavern's lineup of heroes on the hero select.
        GameObject lineup = GameObject.Find("charSelectObjs");
        if (lineup != null)
            foreach (Transform t in lineup.transform)
            {
                MeshRenderer r = t.GetComponent<MeshRenderer>();
                // A hero is dim when its material colour is black in red, green and blue; alpha is
                // not checked.
                bool dim = r != null && r.material.color.r == 0f && r.material.color.g == 0f && r.material.color.b == 0f;
                o.WriteLine("hero " + t.name + " " + P(t.position) + " scale " + N(t.localScale.x) + (dim ? " dim" : ""));
            }
        if (Camera.main != null) o.WriteLine("camera " + P(Camera.main.transform.position));
        GameObject root = MapManager.rootRoom;
        if (root == null) return;
        // Only active direct children of the root room are listed. Each is followed by the GameObj
        // components under it, indented, with the child's own excluded.
        foreach (Transform t in root.transform)
        {
            if (!t.gameObject.activeInHierarchy) continue;
            o.WriteLine(Describe(t));
            foreach (GameObj g in t.GetComponentsInChildren<GameObj>())
                if (g.transform != t) o.WriteLine("  " + Describe(g.transform));
        }
    }

    static string Describe(Transform t)
    {
        GameObj g = t.GetComponent<GameObj>();
        string s = t.name + " " + P(t.position);
        // hp prints with at most one decimal: 5 prints as 5 and 7.06 as 7.1.
        if (g != null) s += " hp " + g.hp.ToString("0.#", CultureInfo.InvariantCulture) + " state " + g.state;
        return s;
    }
}
