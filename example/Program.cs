/*
 * Steps the game frame by frame from text commands, so every output line follows from the commands
 * before it. Main boots the scene named by the first argument, or MainMenu, and Run applies each
 * command through InputHost, UIHost or Engine. Input and scene commands advance one frame; wait
 * advances several; the report commands print without advancing. All, Tree, Inspect and Value turn
 * UI trees, objects and field values into text.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

// The start: builds a scene, then reads commands (one a line), runs frames and prints what the game shows.
public static class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Main(string[] args)
    {
        // The invariant culture makes "0.5" parse and floats print with a dot on any machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = Inv;
        Console.OutputEncoding = Encoding.UTF8;
        SceneKit.Boot(args.Length > 0 ? args[0] : "MainMenu");
        // One frame runs before the first scene name is read and printed.
        Engine.Frame();
        var scene = SceneManager.GetActiveScene().name;
        Console.WriteLine($"scene {scene}");
        string line;
        // The loop ends on "quit", at the end of input, or when the game asks to quit.
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (line == "quit") break;
            try { Run(line); }
            catch (Exception e) { Console.WriteLine($"error: {(e is TargetInvocationException t ? t.InnerException : e).Message}"); }
            var now = SceneManager.GetActiveScene().name;
            // The scene is checked after every command, and the assignment inside the string
            // updates scene when it changed.
            if (now != scene) Console.WriteLine($"scene {scene = now}");
        }
        if (Engine.QuitRequested) Console.WriteLine("quit requested by the game");
        Engine.Shutdown();
    }

    static void Run(string line)
    {
        // The line splits into at most two parts: the command, lowercased, and the rest kept
        // whole.
        var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var cmd = parts[0].ToLowerInvariant();
        var arg = parts.Length > 1 ? parts[1].Trim() : "";
        // F(i) parses the i-th space-separated number of arg. A missing one throws, and Main
        // prints that as an error.
        float F(int i) => float.Parse(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries)[i], Inv);
        switch (cmd)
        {
            case "wait":
                // The wait is seconds × 60 frames, rounded, with at least one: "wait 0.5" runs 30
                // frames and "wait 0.001" runs 1. It returns without the frame that ends Run.
                for (int n = Mathf.Max(1, Mathf.RoundToInt(F(0) * 60f)); n > 0 && !Engine.QuitRequested; n--) Engine.Frame();
                return;
            case "press": InputHost.Press(arg); break;
            case "release": InputHost.Release(arg); break;
            case "tap": InputHost.Tap(arg); break;
            case "mouse": InputHost.SetMousePosition(new Vector2(F(0), F(1))); break;
            case "aim":
                // The world point goes through Camera.main to screen space, is printed to one
                // decimal, and becomes the mouse position.
                var screen = Camera.main.WorldToScreenPoint(new Vector3(F(0), F(1)));
                Console.WriteLine($"mouse {screen.x:0.#} {screen.y:0.#}");
                InputHost.SetMousePosition(screen);
                break;
            case "scroll": InputHost.Scroll(F(0)); break;
            case "click":
                // A button is looked for first. Failing that, the last shown Toggle whose name or
                // label equals arg is used.
                VisualElement button = (VisualElement)UIHost.FindButton(arg) ?? UIHost.Documents.SelectMany(d => All(d.rootVisualElement)).OfType<Toggle>()
                    .LastOrDefault(t => (t.name == arg || t.label == arg) && UIHost.IsShown(t));
                if (button == null || !UIHost.Click(button)) { Console.WriteLine($"no shown, enabled button '{arg}'"); return; }
                break;
            case "set":
                // The label is everything before the last space and the value comes after it: "set
                // Music 0.8" gives label "Music" and value 0.8. With no space, cut is -1 and
                // Substring throws, which Main reports.
                var cut = arg.LastIndexOf(' ');
                var label = arg.Substring(0, cut);
                var slider = UIHost.Documents.SelectMany(d => All(d.rootVisualElement)).OfType<Slider>()
                    .LastOrDefault(s => (s.name == label || s.label == label) && UIHost.IsShown(s));
                if (slider == null) { Console.WriteLine($"no shown slider '{label}'"); return; }
                slider.value = float.Parse(arg.Substring(cut + 1), Inv);
                break;
            case "ui":
                foreach (var d in UIHost.Documents) Tree(d.rootVisualElement, 0);
                return;
            case "painted":
                // For each shown element that has painted paths, each path's points are bounded.
                // The centre is shifted by the element's world position.
                foreach (var e in UIHost.Documents.SelectMany(d => All(d.rootVisualElement)).Where(e => UIHost.IsShown(e) && UIHost.Painted(e)?.Count > 0))
                {
                    Console.WriteLine($"{e.GetType().Name}{(string.IsNullOrEmpty(e.name) ? "" : " #" + e.name)} at {Value(e.worldBound.position)}: {UIHost.Painted(e).Count} paths");
                    foreach (var path in UIHost.Painted(e))
                    {
                        var b = new Bounds(path.points[0], Vector3.zero);
                        foreach (var pt in path.points) b.Encapsulate(pt);
                        Console.WriteLine($"  {path.fillColor} centre {Value((Vector2)b.center + e.worldBound.position)} size {Value((Vector2)b.size)}");
                    }
                }
                return;
            case "objects":
                // Objects are matched by a case-insensitive substring of their name.
                foreach (var go in Engine.Objects.Where(g => g.name.Contains(arg, StringComparison.OrdinalIgnoreCase)))
                    Console.WriteLine($"{Path(go.transform)} {(go.activeInHierarchy ? "active" : "inactive")} {Value(go.transform.position)}");
                return;
            case "inspect": Inspect(arg); return;
            case "gui":
                foreach (var drawn in GUI.Drawn) Console.WriteLine(drawn);
                Console.WriteLine($"cursor {(Cursor.visible ? "visible" : "hidden")} {Cursor.lockState} {(Cursor.CurrentTexture ? Cursor.CurrentTexture.name : "system")}");
                return;
            case "scene": Engine.LoadScene(arg); break;
            default: Console.WriteLine("unknown command"); return;
        }
        // Only commands that break out of the switch reach this frame, so their effect is visible
        // to the next command.
        Engine.Frame();
    }

    /// <summary>
    /// All lists an element before its descendants, depth first.
    /// </summary>
    static System.Collections.Generic.IEnumerable<VisualElement> All(VisualElement e) =>
        new[] { e }.Concat(e.Children().SelectMany(All));

    static void Tree(VisualElement e, int depth)
    {
        // Tree indents two spaces per depth level and prints bounds only when the width is a
        // number and the area is positive.
        var sb = new StringBuilder(new string(' ', depth * 2));
        sb.Append(UIHost.IsShown(e) ? "" : "(hidden) ").Append(e.GetType().Name);
        if (!string.IsNullOrEmpty(e.name)) sb.Append(" #").Append(e.name);
        foreach (var c in e.GetClasses()) sb.Append(" .").Append(c);
        if (e is TextElement t && t.text != "") sb.Append(" \"").Append(t.text.Replace("\n", "\\n")).Append('"');
        if (e is Slider s) sb.Append($" \"{s.label}\" = {s.value:0.###} [{s.lowValue}..{s.highValue}]");
        if (e is Toggle g) sb.Append($" \"{g.label}\" = {g.value}");
        if (!e.enabledSelf) sb.Append(" disabled");
        var r = e.worldBound;
        if (!float.IsNaN(r.width) && r.width * r.height > 0) sb.Append($" [{r.x:0.#},{r.y:0.#} {r.width:0.#}x{r.height:0.#}]");
        var st = e.style;
        // Add prints only style properties set inline, that is, those whose keyword is not Null.
        void Add(string name, object v, StyleKeyword k) { if (k != StyleKeyword.Null) sb.Append($" {name}:{v}"); }
        Add("display", st.display, st.display.keyword);
        Add("visibility", st.visibility, st.visibility.keyword);
        Add("opacity", st.opacity, st.opacity.keyword);
        Add("width", st.width, st.width.keyword);
        Add("height", st.height, st.height.keyword);
        Add("left", st.left, st.left.keyword);
        Add("top", st.top, st.top.keyword);
        // Scale prints its value when the keyword is Undefined, otherwise the keyword's name.
        Add("scale", st.scale.keyword == StyleKeyword.Undefined ? Value(st.scale.value.value) : st.scale.keyword.ToString(), st.scale.keyword);
        Console.WriteLine(sb);
        foreach (var child in e.Children()) Tree(child, depth + 1);
    }

    /// <summary>
    /// Path joins names from the root down with "/".
    /// </summary>
    static string Path(Transform t) => t.parent ? Path(t.parent) + "/" + t.name : t.name;

    static void Inspect(string name)
    {
        // An exact name wins; otherwise the first case-insensitive substring match is used.
        var go = Engine.Objects.FirstOrDefault(g => g.name == name)
            ?? Engine.Objects.FirstOrDefault(g => g.name.Contains(name, StringComparison.OrdinalIgnoreCase));
        if (!go) { Console.WriteLine($"no object '{name}'"); return; }
        Console.WriteLine($"{Path(go.transform)} {(go.activeInHierarchy ? "active" : "inactive")} layer {go.layer} tag {go.tag}");
        foreach (var c in go.GetComponents<Component>())
        {
            Console.WriteLine($"  {c.GetType().Name}{(c is Behaviour { enabled: false } || c is Renderer { enabled: false } ? " (disabled)" : "")}");
            if (c is Transform tr)
            {
                Console.WriteLine($"    position = {Value(tr.position)}, rotation z = {Value(tr.eulerAngles.z)}, localScale = {Value(tr.localScale)}, children = {tr.childCount}");
                continue;
            }
            var seen = new System.Collections.Generic.HashSet<string>();
            // The loop walks from the concrete type up, stopping at Component, Behaviour or
            // MonoBehaviour. DeclaredOnly lists each level's own members once.
            for (var type = c.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                // Types outside the engine's assembly also show their [SerializeField] private
                // fields; engine types show public fields only.
                var game = type.Assembly != typeof(Component).Assembly;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || game && f.IsDefined(typeof(SerializeField)))
                        Console.WriteLine($"    {f.Name} = {Value(f.GetValue(c))}");
                foreach (var p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (p.CanRead && p.GetIndexParameters().Length == 0 && !typeof(VisualElement).IsAssignableFrom(p.PropertyType) && seen.Add(p.Name))
                    {
                        string v;
                        // A getter that throws prints its exception type in parentheses.
                        try { v = Value(p.GetValue(c)); } catch (Exception e) { v = "(" + (e.InnerException ?? e).GetType().Name + ")"; }
                        Console.WriteLine($"    {p.Name} = {v}");
                    }
            }
        }
    }

    /// <summary>
    /// Case order matters. A destroyed Unity object equals null through Unity's overloaded ==, so
    /// it is caught before Component reads its name. Floats keep three decimals (1.23456 →
    /// "1.235"). Strings are quoted before the collection case, which shows at most 12 items and
    /// then "…". Classes from the game's assembly print their public fields recursively.
    /// </summary>
    static string Value(object v) => v switch
    {
        null => "null",
        UnityEngine.Object o when o == null => "null (destroyed)",
        Component c => $"{c.name} ({c.GetType().Name}{(c is Renderer { enabled: false } || c is Behaviour { enabled: false } ? ", disabled" : "")})",
        UnityEngine.Object o => $"{o.name} ({o.GetType().Name})",
        float f => f.ToString("0.###", Inv),
        double d => d.ToString("0.###", Inv),
        Vector2 p => $"({p.x.ToString("0.###", Inv)}, {p.y.ToString("0.###", Inv)})",
        Vector3 p => $"({p.x.ToString("0.###", Inv)}, {p.y.ToString("0.###", Inv)}, {p.z.ToString("0.###", Inv)})",
        string s => "\"" + s + "\"",
        IEnumerable e when v is not string => "[" + string.Join(", ", e.Cast<object>().Take(12).Select(Value)) + (e.Cast<object>().Count() > 12 ? ", …" : "") + "]",
        _ when v.GetType().IsClass && v.GetType().Assembly == typeof(Player).Assembly
            => "{ " + string.Join(", ", v.GetType().GetFields().Select(f => $"{f.Name} = {Value(f.GetValue(v))}")) + " }",
        _ => v.ToString(),
    };
}
