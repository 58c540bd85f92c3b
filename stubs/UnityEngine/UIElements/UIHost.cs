// Stand-in for UI Toolkit's panels: each frame (after LateUpdate) runs schedules, the plain layout, pointer events from
// the mouse and repaint for the enabled UIDocuments; plus the host's entry points (documents, click, pick, paths drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine.UIElements
{
    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        internal VisualElement element;
        internal Action action;
        internal long interval;
        internal double next = double.NegativeInfinity;
        public IVisualElementScheduledItem Every(long intervalMs) { interval = intervalMs; return this; }
    }

    public static class UIHost
    {
        internal static readonly List<UIDocument> Live = new();
        internal static readonly List<ScheduledItem> Scheduled = new();
        static List<VisualElement> hovered = new();
        static VisualElement pressed;
        static Vector2? lastPointer;

        static readonly Func<IStyle, StyleLength>[] Sizes = { s => s.width, s => s.height };
        static readonly Func<IStyle, StyleLength>[] Mins = { s => s.minWidth, s => s.minHeight };
        static readonly Func<IStyle, StyleLength>[] Maxes = { s => s.maxWidth, s => s.maxHeight };
        static readonly Func<IStyle, StyleLength>[] Starts = { s => s.left, s => s.top };
        static readonly Func<IStyle, StyleLength>[] Ends = { s => s.right, s => s.bottom };

        static UIHost()
        {
            Engine.AfterLateUpdate += Tick;
            Engine.Resetting += () =>
            {
                Live.Clear();
                Scheduled.Clear();
                hovered.Clear();
                pressed = null;
                lastPointer = null;
                Focused = null;
            };
        }

        // The element Focus() was last called on.
        public static VisualElement Focused { get; internal set; }

        // Enabled documents bottom to top: by their PanelSettings' sortingOrder, then their own, then enable order.
        public static IReadOnlyList<UIDocument> Documents =>
            Live.OrderBy(d => d.panelSettings != null ? d.panelSettings.sortingOrder : 0f).ThenBy(d => d.sortingOrder).ToList();

        // What generateVisualContent filled on the element's last repaint.
        public static IReadOnlyList<PaintedPath> Painted(VisualElement element) => element.painted;

        // A click as the pointer would make it: only on a shown, enabled Button (clicked) or Toggle (flips its value).
        public static bool Click(VisualElement element)
        {
            if (element == null || !element.enabledInHierarchy || !IsShown(element)) return false;
            if (element is Button button) button.Click();
            else if (element is Toggle toggle) toggle.value = !toggle.value;
            else return false;
            return true;
        }

        // The topmost shown Button whose name or text is the given one, else null.
        public static Button FindButton(string nameOrText)
        {
            foreach (var document in Documents.Reverse())
            {
                var found = new List<Button>();
                document.root.Collect<Button>(null, null, found, false);
                var button = found.LastOrDefault(b => (b.name == nameOrText || b.text == nameOrText) && IsShown(b));
                if (button != null) return button;
            }
            return null;
        }

        // In an enabled document, displayed and visible (after class rules) with all its parents.
        public static bool IsShown(VisualElement element)
        {
            if (element.Document == null || element.resolvedStyle.visibility != Visibility.Visible) return false;
            for (var e = element; e != null; e = e.parent)
                if (e.resolvedStyle.display == DisplayStyle.None) return false;
            return true;
        }

        // The topmost pickable element under a panel point (origin top-left), across documents.
        public static VisualElement Pick(Vector2 point)
        {
            var documents = Documents;
            for (int i = documents.Count - 1; i >= 0; i--)
            {
                var hit = Pick(documents[i].root, point, Visibility.Visible);
                if (hit != null) return hit;
            }
            return null;
        }

        static VisualElement Pick(VisualElement e, Vector2 point, Visibility inherited)
        {
            if (e.Computed(s => s.display).value == DisplayStyle.None) return null;
            var own = e.Computed(s => s.visibility);
            var visibility = own.keyword == StyleKeyword.Undefined ? own.value : inherited;
            for (int i = e.children.Count - 1; i >= 0; i--)
            {
                var hit = Pick(e.children[i], point, visibility);
                if (hit != null) return hit;
            }
            return e.pickingMode == PickingMode.Position && visibility == Visibility.Visible && e.worldBound.Contains(point) ? e : null;
        }

        static void Tick()
        {
            if (Live.Count == 0) return;
            RunSchedules();
            // Geometry callbacks may change styles: lay out again until nothing moves (a few passes at most).
            for (int pass = 0; pass < 8; pass++)
            {
                var changed = new List<(VisualElement element, Rect old)>();
                foreach (var document in Documents)
                    Place(document.root, new Rect(0f, 0f, Screen.width, Screen.height), Vector2.zero, changed);
                foreach (var (element, old) in changed)
                    EventBase.Send(new GeometryChangedEvent { oldRect = old, newRect = element.rect }, element, false);
                if (changed.Count == 0) break;
            }
            PointerEvents();
            foreach (var document in Documents) Repaint(document.root);
        }

        static void RunSchedules()
        {
            double now = Time.unscaledTimeAsDouble * 1000.0;
            foreach (var item in Scheduled.ToArray())
            {
                // Runs only while the element is in an enabled document's tree.
                if (now < item.next || item.element.Document == null) continue;
                if (item.interval > 0) item.next = now + item.interval;
                else Scheduled.Remove(item);
                item.action();
            }
        }

        static float Value(VisualElement e, Func<IStyle, StyleFloat> get)
        {
            var v = e.Computed(get);
            return v.keyword == StyleKeyword.Undefined ? v.value : 0f;
        }

        static float Value(VisualElement e, Func<IStyle, StyleLength> get, float basis)
        {
            var v = e.Computed(get);
            return v.keyword == StyleKeyword.Undefined ? v.value.Resolve(basis) : 0f;
        }

        // The plain layout: an element's size is its width/height (px or % of the parent), else the parent's for
        // flex-grow, or what left+right (top+bottom) leave when absolute, else zero; it sits at its left/top
        // (absolute: or right/bottom) inside the parent's content box (absolute: padding box). Display none: zero size.
        static void Place(VisualElement e, Rect r, Vector2 origin, List<(VisualElement, Rect)> changed)
        {
            if (!(e.rect.x == r.x && e.rect.y == r.y && e.rect.width == r.width && e.rect.height == r.height))
            {
                changed.Add((e, e.rect));
                e.rect = r;
                e.needsRepaint = true;
            }
            var translate = e.Computed(s => s.translate);
            var shift = translate.keyword == StyleKeyword.Undefined
                ? new Vector2(translate.value.x.Resolve(r.width), translate.value.y.Resolve(r.height)) : Vector2.zero;
            e.world = origin + r.position + shift;
            float bl = Value(e, s => s.borderLeftWidth), br = Value(e, s => s.borderRightWidth);
            float bt = Value(e, s => s.borderTopWidth), bb = Value(e, s => s.borderBottomWidth);
            var padding = new Rect(bl, bt, Math.Max(0f, r.width - bl - br), Math.Max(0f, r.height - bt - bb));
            float pl = Value(e, s => s.paddingLeft, r.width), pr = Value(e, s => s.paddingRight, r.width);
            float pt = Value(e, s => s.paddingTop, r.width), pb = Value(e, s => s.paddingBottom, r.width);
            e.contentBox = new Rect(bl + pl, bt + pt, Math.Max(0f, padding.width - pl - pr), Math.Max(0f, padding.height - pt - pb));
            foreach (var child in e.children)
            {
                bool absolute = child.Computed(s => s.position).value == Position.Absolute;
                var box = absolute ? padding : e.contentBox;
                var size = new Vector2(Size(child, 0, box.width, absolute), Size(child, 1, box.height, absolute));
                if (child.Computed(s => s.display).value == DisplayStyle.None) size = Vector2.zero;
                var at = new Vector2(Offset(child, 0, box.width, size.x, absolute), Offset(child, 1, box.height, size.y, absolute));
                Place(child, new Rect(box.position + at, size), e.world, changed);
            }
        }

        static float Size(VisualElement e, int axis, float basis, bool absolute)
        {
            var size = e.Computed(Sizes[axis]);
            var start = e.Computed(Starts[axis]);
            var end = e.Computed(Ends[axis]);
            float v = size.keyword == StyleKeyword.Undefined ? size.value.Resolve(basis)
                : absolute && start.keyword == StyleKeyword.Undefined && end.keyword == StyleKeyword.Undefined
                    ? basis - start.value.Resolve(basis) - end.value.Resolve(basis)
                : Value(e, s => s.flexGrow) > 0f ? basis : 0f;
            var max = e.Computed(Maxes[axis]);
            if (max.keyword == StyleKeyword.Undefined) v = Math.Min(v, max.value.Resolve(basis));
            var min = e.Computed(Mins[axis]);
            if (min.keyword == StyleKeyword.Undefined) v = Math.Max(v, min.value.Resolve(basis));
            return Math.Max(0f, v);
        }

        static float Offset(VisualElement e, int axis, float basis, float size, bool absolute)
        {
            var start = e.Computed(Starts[axis]);
            if (start.keyword == StyleKeyword.Undefined) return start.value.Resolve(basis);
            var end = e.Computed(Ends[axis]);
            return absolute && end.keyword == StyleKeyword.Undefined ? basis - end.value.Resolve(basis) - size : 0f;
        }

        // Mouse screen position (origin bottom-left) to panel (origin top-left); Enter/Leave as the hovered chain
        // changes (sent to disabled elements too, as in Unity), Move when the position changed, Down/Up per button,
        // and a click on left release over the Button/Toggle that took the press.
        static void PointerEvents()
        {
            var mouse = Mouse.current;
            if (mouse == null) return;
            var m = mouse.position.ReadValue();
            var point = new Vector2(m.x, Screen.height - m.y);
            var hit = Pick(point);
            var chain = new List<VisualElement>();
            for (var e = hit; e != null; e = e.parent) chain.Add(e);
            foreach (var e in hovered)
                if (!chain.Contains(e)) EventBase.Send(new PointerLeaveEvent { position = point }, e, false);
            for (int i = chain.Count - 1; i >= 0; i--)
                if (!hovered.Contains(chain[i])) EventBase.Send(new PointerEnterEvent { position = point }, chain[i], false);
            hovered = chain;

            if (lastPointer != point) EventBase.Send(new PointerMoveEvent { position = point }, hit, true, true);
            lastPointer = point;

            Buttons(mouse.leftButton.wasPressedThisFrame, mouse.leftButton.wasReleasedThisFrame, 0, hit, point);
            Buttons(mouse.rightButton.wasPressedThisFrame, mouse.rightButton.wasReleasedThisFrame, 1, hit, point);
        }

        static void Buttons(bool down, bool up, int button, VisualElement hit, Vector2 point)
        {
            if (down)
            {
                if (button == 0) pressed = hit;
                EventBase.Send(new PointerDownEvent { position = point, button = button }, hit, true, true);
            }
            if (!up) return;
            EventBase.Send(new PointerUpEvent { position = point, button = button }, hit, true, true);
            if (button != 0) return;
            var clickable = pressed;
            while (clickable != null && clickable is not Button && clickable is not Toggle) clickable = clickable.parent;
            for (var e = hit; e != null && clickable != null; e = e.parent)
                if (e == clickable)
                {
                    Click(clickable);
                    break;
                }
            pressed = null;
        }

        // generateVisualContent runs for displayed elements marked dirty (new, MarkDirtyRepaint, or rect changed).
        static void Repaint(VisualElement e)
        {
            if (e.Computed(s => s.display).value == DisplayStyle.None) return;
            if (e.needsRepaint && e.generateVisualContent != null)
            {
                e.needsRepaint = false;
                e.painted.Clear();
                e.generateVisualContent(new MeshGenerationContext(e));
            }
            foreach (var child in e.children.ToArray()) Repaint(child);
        }
    }
}
