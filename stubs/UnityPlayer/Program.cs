// Stand-in for the Unity player: starts Assembly-CSharp through the engine stand-in's GameLoop, steps its frames
// and feeds the player's input, one command a line, from a file or standard input (the commands: see the README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public class CommandError : Exception { public CommandError(string message) : base(message) { } }

    static bool realTime;

    static int Main(string[] args)
    {
        realTime = true;
        TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        bool echo = args.Length > 0 || Console.IsInputRedirected;
        try { GameLoop.Start(Assembly.Load("Assembly-CSharp")); }
        catch (Exception e) { Debug.LogException(e); }
        Frames(1);
        string line;
        while (!GameLoop.quitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (echo) Console.WriteLine("> " + line);
            if (line == "quit") return 0;
            try { Run(line); }
            catch (CommandError e) { Console.WriteLine("[Error] host: " + e.Message); }
            catch (Exception e) { Debug.LogException(e); }
            Frames(1);
        }
        Frames(3);
        return 0;
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n && !GameLoop.quitRequested; i++)
        {
            try { GameLoop.Step(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public static void Run(string line)
    {
        string[] w = line.Split(' ', 2);
        string cmd = w[0], rest = w.Length > 1 ? w[1].Trim() : "";
        string[] a = rest.Split(' ', cmd == "set" ? 3 : 2);
        switch (cmd)
        {
            case "click": Click(Point(a[0]), false); break;
            case "dblclick": Click(Point(a[0]), true); break;
            case "down":
            {
                var c = Point(a[0]);
                Input.SetMouseButton(0, true);
                Frames(1);
                if (c) c.DoMouseDown();
                break;
            }
            case "up":
            {
                var c = Point(a[0]);
                Input.SetMouseButton(0, false);
                Frames(1);
                if (c) c.DoMouseUp();
                break;
            }
            case "enter": Point(a[0]).DoMouseEnter(); break;
            case "leave":
                Control(a[0]).DoMouseLeave();
                dfInputManager.ControlUnderMouse = null;
                break;
            case "set": Set(Control(a[0]).gameObject, Arg(a, 1), a.Length > 2 ? a[2] : ""); break;
            case "submit":
            {
                var box = Control(a[0]) as dfTextbox ?? throw new CommandError(a[0] + " is not a text box");
                Point(a[0]);
                box.Focus();
                box.Submit(a.Length > 1 ? a[1] : "");
                break;
            }
            case "key":
            {
                var k = Key(rest);
                Input.SetKey(k, true);
                Frames(1);
                Input.SetKey(k, false);
                break;
            }
            case "hold": Input.SetKey(Key(rest), true); break;
            case "release": Input.SetKey(Key(rest), false); break;
            case "mouse":
            {
                // a control pressed and still held captures the move, as in Daikon Forge, before the pointer is over the scene
                var held = Input.GetMouseButton(0) ? dfInputManager.ControlUnderMouse : null;
                Input.SetMousePosition(new Vector3(Number(a[0]), Number(Arg(a, 1)), 0));
                if (held) { Frames(1); held.DoMouseMove(); }
                dfInputManager.ControlUnderMouse = null;
                break;
            }
            case "press": Input.SetMouseButton(Button(rest), true); break;
            case "unpress": Input.SetMouseButton(Button(rest), false); break;
            case "scroll": Input.SetAxis("Mouse ScrollWheel", Number(rest)); break;
            case "wait":
            {
                // as in the player, each frame comes when its time comes (tests step without the clock), so game time and
                // the clock move together and answers from the server or another player come in during the wait
                var start = DateTime.UtcNow;
                GameLoop.RunFor(Number(rest), elapsed =>
                {
                    var due = start.AddSeconds(elapsed);
                    if (realTime && due > DateTime.UtcNow) System.Threading.Thread.Sleep(due - DateTime.UtcNow);
                });
                break;
            }
            case "show": Show(); break;
            default: throw new CommandError("unknown command: " + line);
        }
    }

    static string Arg(string[] a, int i) => i < a.Length ? a[i] : throw new CommandError("missing argument");

    static float Number(string s) =>
        float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : throw new CommandError("not a number: " + s);

    static int Button(string s) => s == "0" || s == "1" || s == "2" ? int.Parse(s) : throw new CommandError("mouse button is 0, 1 or 2: " + s);

    static KeyCode Key(string s)
    {
        if (s.Length == 1 && char.IsDigit(s[0])) return KeyCode.Alpha0 + (s[0] - '0');
        if (Enum.TryParse(s, true, out KeyCode k) && Enum.IsDefined(k) && !char.IsDigit(s[0])) return k;
        throw new CommandError("unknown key: " + s);
    }

    static dfControl Control(string path)
    {
        var go = GameObject.Find(path);
        var c = go ? go.GetComponent<dfControl>() : null;
        // of two controls on one path (a hidden list and a new one) the player sees and reaches the visible one
        if (!(c && c.IsVisible)) c = UnityEngine.Object.FindObjectsOfType<dfControl>().FirstOrDefault(x => x.IsVisible && PathOf(x.transform) == path);
        return c && c.IsVisible ? c : throw new CommandError("no visible control at " + path);
    }

    // the pointer goes over the control: the mouse at its centre, the control under the mouse
    static dfControl Point(string path)
    {
        var c = Control(path);
        Vector3 p = c.GetAbsolutePosition();
        Input.SetMousePosition(new Vector3(p.x + c.Width / 2, Screen.height - (p.y + c.Height / 2), 0));
        dfInputManager.ControlUnderMouse = c;
        return c;
    }

    // a click as the player makes it: the button goes down for a frame, comes up, and the control is clicked
    // (unless the frame between took it away)
    static void Click(dfControl c, bool twice)
    {
        for (int i = 0; i < (twice ? 2 : 1); i++)
        {
            Input.SetMouseButton(0, true);
            Frames(1);
            if (c && c.IsVisible) c.DoMouseDown();
            Input.SetMouseButton(0, false);
            Frames(1);
            if (!c || !c.IsVisible) return;
            c.DoMouseUp();
            if (i == 0) c.DoClick(); else c.DoDoubleClick();
        }
    }

    // through the property's setter, so the control's events fire
    static void Set(GameObject go, string property, string value)
    {
        foreach (var component in go.GetComponents<MonoBehaviour>())
        {
            var p = component.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (p == null || !p.CanWrite) continue;
            object v;
            try { v = p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, value, true) : Convert.ChangeType(value, p.PropertyType, CultureInfo.InvariantCulture); }
            catch (Exception) { throw new CommandError("can't make a " + p.PropertyType.Name + " of " + value); }
            p.SetValue(component, v);
            return;
        }
        throw new CommandError(go.name + " has no settable property " + property);
    }

    // every visible control, in hierarchy order, with its path and text (or value)
    static void Show()
    {
        var visible = new HashSet<dfControl>(UnityEngine.Object.FindObjectsOfType<dfControl>().Where(c => c.IsVisible));
        foreach (var root in visible.Select(c => c.transform.root).Distinct().ToArray()) Show(root, "", visible);
    }

    static string PathOf(Transform t) => (t.parent ? PathOf(t.parent) : "") + "/" + t.name;

    static void Show(Transform t, string parentPath, HashSet<dfControl> visible)
    {
        string path = parentPath + "/" + t.name;
        var c = t.GetComponent<dfControl>();
        if (c != null && visible.Contains(c)) Console.WriteLine(path + Describe(c) + (c.IsEnabled ? "" : " (disabled)"));
        for (int i = 0; i < t.childCount; i++) Show(t.GetChild(i), path, visible);
    }

    static string Describe(dfControl c)
    {
        switch (c)
        {
            case dfTextControl t: return string.IsNullOrEmpty(t.Text) ? "" : " \"" + t.Text.Replace("\n", "\\n") + "\"";
            case dfCheckbox b: return b.IsChecked ? " [x]" : " [ ]";
            case dfSlider s: return " = " + s.Value.ToString(CultureInfo.InvariantCulture);
            case dfDropdown d: return " = " + d.SelectedIndex + (d.SelectedValue == null ? "" : " \"" + d.SelectedValue + "\"");
            default: return "";
        }
    }
}
