// Stand-in for UI Toolkit's assets and component: UIDocument, PanelSettings, StyleSheet read from .uss (ThemeStyleSheet as a type only),
// VisualTreeAsset read from .uxml (VisualElement, Label, Button and Style elements).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    // Unity runs UIDocument before default-order scripts, so their OnEnable finds the root built.
    [DefaultExecutionOrder(-100)]
    public class UIDocument : MonoBehaviour
    {
        [SerializeField] PanelSettings m_PanelSettings;
        [SerializeField] VisualTreeAsset sourceAsset;
        [SerializeField] float m_SortingOrder;
        internal VisualElement root;
        internal bool live => UIHost.Live.Contains(this);

        public PanelSettings panelSettings { get => m_PanelSettings; set => m_PanelSettings = value; }
        public float sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public VisualTreeAsset visualTreeAsset
        {
            get => sourceAsset;
            set { sourceAsset = value; if (live) Build(); }
        }

        // Built when the component is enabled; read before its own OnEnable ran (another script's OnEnable), it is built then.
        public VisualElement rootVisualElement
        {
            get
            {
                if (!live && isActiveAndEnabled) OnEnable();
                return root;
            }
        }

        // As Unity does, every enable rebuilds the tree from the asset, dropping what code added.
        void OnEnable()
        {
            if (live) return;
            UIHost.Live.Add(this);
            Build();
        }

        void OnDisable() => UIHost.Live.Remove(this);

        void Build()
        {
            root ??= new TemplateContainer { name = gameObject.name + "-container", document = this };
            root.Clear();
            root.sheets?.Clear();
            VisualElement.version++;
            if (sourceAsset != null) sourceAsset.CloneTree(root);
        }
    }

    public class PanelSettings : ScriptableObject
    {
        public ThemeStyleSheet themeStyleSheet { get; set; }
        public float sortingOrder { get; set; }
    }

    public class StyleSheet : ScriptableObject
    {
        internal readonly List<StyleRule> rules = new();

        static StyleSheet() => Resources.Loaders[".uss"] = LoadFromFile;

        // Host entry: reads a .uss file's rules (selectors of type, .class and #name, descendant; the inline subset of properties).
        public static StyleSheet LoadFromFile(string path)
        {
            var sheet = CreateInstance<StyleSheet>();
            sheet.name = Path.GetFileNameWithoutExtension(path);
            var text = Regex.Replace(File.ReadAllText(path), @"/\*.*?\*/|@import[^;]*;", "", RegexOptions.Singleline);
            foreach (Match block in Regex.Matches(text, @"([^{}]+)\{([^}]*)\}"))
            {
                var style = new InlineStyle();
                style.Parse(block.Groups[2].Value);
                foreach (var selector in block.Groups[1].Value.Split(','))
                {
                    // Pseudo-classes (:hover, :root) never apply here.
                    var parts = selector.Replace(">", " ").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    // A > child combinator is read as a plain descendant here, so a rule can match
                    // deeper elements than Unity would.
                    if (parts.Length == 0 || selector.Contains(':')) continue;
                    var compounds = parts.Select(p => Regex.Matches(p, @"[.#]?[^.#]+").Select(m => m.Value).ToArray()).ToArray();
                    int specificity = compounds.SelectMany(c => c).Sum(t => t[0] == '#' ? 100 : t[0] == '.' ? 10 : t == "*" ? 0 : 1);
                    sheet.rules.Add(new StyleRule { compounds = compounds, specificity = specificity, style = style });
                }
            }
            return sheet;
        }
    }

    public class ThemeStyleSheet : StyleSheet { }

    internal sealed class StyleRule
    {
        internal string[][] compounds;
        internal int specificity;
        internal InlineStyle style;

        internal bool Matches(VisualElement e) => Matches(compounds.Length - 1, e);

        bool Matches(int i, VisualElement e)
        {
            foreach (var token in compounds[i])
                if (token[0] == '.' ? !e.ClassListContains(token.Substring(1)) : token[0] == '#' ? e.name != token.Substring(1) : token != "*" && e.GetType().Name != token)
                    return false;
            if (i == 0) return true;
            for (var a = e.parent; a != null; a = a.parent)
                if (Matches(i - 1, a)) return true;
            return false;
        }
    }

    public class VisualTreeAsset : ScriptableObject
    {
        XElement uxml;
        readonly Dictionary<string, StyleSheet> sheets = new();

        // Host entry: reads a .uxml file in Unity's format. Style src paths are relative to the file; their sheets are read here too.
        public static VisualTreeAsset LoadFromFile(string path)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset.name = Path.GetFileNameWithoutExtension(path);
            asset.uxml = XDocument.Load(path).Root;
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            foreach (var x in asset.uxml.Descendants())
            {
                var src = (string)x.Attribute("src");
                if (src != null && x.Name.LocalName == "Style") asset.sheets[src] = StyleSheet.LoadFromFile(Path.Combine(directory, src));
            }
            return asset;
        }

        public TemplateContainer CloneTree()
        {
            var container = new TemplateContainer { name = name };
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target) => Build(uxml, target);

        void Build(XElement xml, VisualElement parent)
        {
            foreach (var x in xml.Elements())
            {
                var kind = x.Name.LocalName;
                if (kind == "Style")
                {
                    parent.styleSheets.Add(sheets[(string)x.Attribute("src")]);
                    continue;
                }
                // Tags other than Label and Button, such as ScrollView, Slider or Toggle, become a
                // plain VisualElement here; Unity builds the named control.
                VisualElement e = kind switch
                {
                    "Label" => new Label(),
                    "Button" => new Button(),
                    _ => new VisualElement()
                };
                // Only name, class, text and picking-mode are read; an inline style attribute is
                // dropped here, though Unity applies it.
                e.name = (string)x.Attribute("name");
                foreach (var c in ((string)x.Attribute("class") ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) e.AddToClassList(c);
                if (e is TextElement text && x.Attribute("text") != null) text.text = (string)x.Attribute("text");
                if ((string)x.Attribute("picking-mode") == "Ignore") e.pickingMode = PickingMode.Ignore;
                parent.Add(e);
                Build(x, e);
            }
        }
    }
}
