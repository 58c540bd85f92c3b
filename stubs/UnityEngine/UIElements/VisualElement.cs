// Stand-in for UnityEngine.UIElements.VisualElement: the tree, classes, queries, callbacks, scheduling, style sheets and the plain layout's results.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IVisualElementScheduler { IVisualElementScheduledItem Execute(Action timerUpdateEvent); }
    public interface IVisualElementScheduledItem { IVisualElementScheduledItem Every(long intervalMs); }

    public class VisualElement : IVisualElementScheduler
    {
        // Bumped when names, classes, sheets or the tree change; each element's matched USS rules are cached against it.
        internal static int version;

        internal readonly List<VisualElement> children = new();
        readonly List<string> classes = new();
        readonly List<(Type type, Delegate callback)> callbacks = new();
        internal readonly InlineStyle inline = new();
        internal List<StyleSheet> sheets;
        readonly List<StyleRule> matched = new();
        int matchedVersion = -1;
        string elementName;

        internal VisualElement content;   // the contentContainer, when another element (ScrollView)
        internal UIDocument document;     // set on a UIDocument's root
        internal Rect rect = new Rect(float.NaN, float.NaN, float.NaN, float.NaN);
        internal Rect contentBox = new Rect(float.NaN, float.NaN, float.NaN, float.NaN);
        internal Vector2 world = new Vector2(float.NaN, float.NaN);
        internal bool needsRepaint = true;
        internal readonly List<PaintedPath> painted = new();

        public string name { get => elementName; set { elementName = value; version++; } }
        public VisualElement parent { get; private set; }
        public VisualElement contentContainer => content ?? this;
        public PickingMode pickingMode { get; set; }
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);
        /// <summary>
        /// Only the flag changes here, whereas Unity's SetEnabled also sets or clears the element's
        /// disabled pseudo-state that :disabled selectors match.
        /// </summary>
        public void SetEnabled(bool value) => enabledSelf = value;
        public IStyle style => inline;
        public IResolvedStyle resolvedStyle => new Resolved(this);
        public VisualElementStyleSheetSet styleSheets => new VisualElementStyleSheetSet(this);
        public Action<MeshGenerationContext> generateVisualContent;
        public void MarkDirtyRepaint() => needsRepaint = true;
        /// <summary>
        /// Here Focus only records the element in UIHost.Focused, whatever its focusable setting,
        /// and sends no focus events; Unity's Focus does nothing for an element that cannot take
        /// focus and otherwise raises the focus-out and focus-in events.
        /// </summary>
        public void Focus() => UIHost.Focused = this;

        public int childCount => contentContainer.children.Count;
        public VisualElement this[int index] => contentContainer.children[index];
        public IEnumerable<VisualElement> Children() => contentContainer.children;
        public void Add(VisualElement child) => contentContainer.InsertChild(int.MaxValue, child);
        public void Insert(int index, VisualElement element) => contentContainer.InsertChild(index, element);
        public void RemoveAt(int index) => contentContainer.children[index].RemoveFromHierarchy();
        public void Clear() { var c = contentContainer.children; while (c.Count > 0) c[^1].RemoveFromHierarchy(); }

        public void RemoveFromHierarchy()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent = null;
            version++;
        }

        internal void InsertChild(int index, VisualElement child)
        {
            child.RemoveFromHierarchy();
            // An index past the end is clamped to the end here, where Unity's Insert throws
            // ArgumentOutOfRangeException.
            children.Insert(Math.Min(index, children.Count), child);
            child.parent = this;
            version++;
        }

        public void AddToClassList(string className) { if (!classes.Contains(className)) { classes.Add(className); version++; } }
        public void RemoveFromClassList(string className) { if (classes.Remove(className)) version++; }
        public void EnableInClassList(string className, bool enable) { if (enable) AddToClassList(className); else RemoveFromClassList(className); }
        public bool ClassListContains(string className) => classes.Contains(className);
        public IEnumerable<string> GetClasses() => classes;

        // Queries search the element itself and all its descendants, depth first.
        public VisualElement Q(string name = null, string className = null) => Q<VisualElement>(name, className);
        public T Q<T>(string name = null, string className = null) where T : VisualElement
        {
            var found = new List<T>();
            Collect(name, className, found, true);
            return found.Count > 0 ? found[0] : null;
        }
        public UQueryBuilder<VisualElement> Query(string name = null, string className = null) => new UQueryBuilder<VisualElement>(this, name, className);

        internal void Collect<T>(string n, string c, List<T> into, bool first) where T : VisualElement
        {
            if (this is T t && (n == null || elementName == n) && (c == null || classes.Contains(c)))
            {
                into.Add(t);
                if (first) return;
            }
            foreach (var child in children)
            {
                child.Collect(n, c, into, first);
                if (first && into.Count > 0) return;
            }
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase
        {
            if (!callbacks.Exists(c => c.type == typeof(TEventType) && c.callback.Equals(callback))) callbacks.Add((typeof(TEventType), callback));
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase =>
            callbacks.RemoveAll(c => c.type == typeof(TEventType) && c.callback.Equals(callback));

        internal void Invoke<T>(T evt) where T : EventBase
        {
            foreach (var (type, callback) in callbacks.ToArray())
                if (type == typeof(T)) ((EventCallback<T>)callback)(evt);
        }

        public IVisualElementScheduler schedule => this;
        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action timerUpdateEvent)
        {
            var item = new ScheduledItem { element = this, action = timerUpdateEvent };
            UIHost.Scheduled.Add(item);
            return item;
        }

        // Unity sets these four inline values.
        public void StretchToParentSize()
        {
            inline.position = Position.Absolute;
            inline.left = inline.top = inline.right = inline.bottom = 0f;
        }

        // Layout results: NaN until the first layout pass of a panel the element is in.
        public Rect layout => rect;
        public Rect contentRect => contentBox;
        public Rect worldBound => new Rect(world, rect.size);
        public Vector2 WorldToLocal(Vector2 p) => p - world;

        // The live UIDocument whose root this element is under, or null.
        internal UIDocument Document
        {
            get
            {
                var e = this;
                while (e.parent != null) e = e.parent;
                return e.document != null && e.document.live ? e.document : null;
            }
        }

        // A style property as it applies: the inline value, else the most specific matching USS rule's, else unset (Null).
        internal T Computed<T>(Func<IStyle, T> get) where T : struct, IStyleValue
        {
            var value = get(inline);
            if (value.keyword != StyleKeyword.Null) return value;
            foreach (var rule in Rules())
            {
                var ruled = get(rule.style);
                if (ruled.keyword != StyleKeyword.Null) return ruled;
            }
            return value;
        }

        // Rules of the panel's theme and of every sheet on this element and its ancestors, most specific and latest first.
        List<StyleRule> Rules()
        {
            if (matchedVersion == version) return matched;
            matchedVersion = version;
            var found = new List<(int specificity, int order, StyleRule rule)>();
            var chain = new List<VisualElement>();
            for (var e = this; e != null; e = e.parent) chain.Insert(0, e);
            var all = new List<StyleSheet>();
            var theme = chain[0].document != null && chain[0].document.panelSettings != null ? chain[0].document.panelSettings.themeStyleSheet : null;
            if (theme != null) all.Add(theme);
            foreach (var e in chain) if (e.sheets != null) all.AddRange(e.sheets);
            foreach (var sheet in all)
                foreach (var rule in sheet.rules)
                    if (rule.Matches(this)) found.Add((rule.specificity, found.Count, rule));
            found.Sort((a, b) => a.specificity != b.specificity ? b.specificity.CompareTo(a.specificity) : b.order.CompareTo(a.order));
            matched.Clear();
            foreach (var f in found) matched.Add(f.rule);
            return matched;
        }

        sealed class Resolved : IResolvedStyle
        {
            readonly VisualElement e;
            public Resolved(VisualElement e) => this.e = e;
            public DisplayStyle display => e.Computed(s => s.display).value;
            public Visibility visibility
            {
                get
                {
                    var v = e.Computed(s => s.visibility);
                    return v.keyword == StyleKeyword.Undefined ? v.value : e.parent != null ? e.parent.resolvedStyle.visibility : Visibility.Visible;
                }
            }
        }
    }

    public struct VisualElementStyleSheetSet
    {
        readonly VisualElement element;
        internal VisualElementStyleSheetSet(VisualElement element) => this.element = element;
        public int count => element.sheets?.Count ?? 0;
        public StyleSheet this[int index] => element.sheets[index];
        public bool Contains(StyleSheet styleSheet) => element.sheets != null && element.sheets.Contains(styleSheet);
        public void Add(StyleSheet styleSheet)
        {
            element.sheets ??= new List<StyleSheet>();
            if (element.sheets.Contains(styleSheet)) return;
            element.sheets.Add(styleSheet);
            VisualElement.version++;
        }
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly string name, className;
        internal UQueryBuilder(VisualElement root, string name, string className) { this.root = root; this.name = name; this.className = className; }
        public void ForEach(Action<T> funcCall)
        {
            var found = new List<T>();
            root.Collect(name, className, found, false);
            found.ForEach(funcCall);
        }
    }

    public class TemplateContainer : VisualElement { }
}
