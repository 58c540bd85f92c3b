// Stand-in for UI Toolkit's events: pointer, geometry and change events, dispatched to a target and bubbling up its parents.
namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public enum MouseButton { LeftMouse, RightMouse, MiddleMouse }

    public abstract class EventBase
    {
        public VisualElement target { get; internal set; }
        public VisualElement currentTarget { get; internal set; }

        // To the target, then (when it bubbles) each parent; disabled elements are skipped when asked.
        internal static void Send<T>(T evt, VisualElement target, bool bubbles, bool skipDisabled = false) where T : EventBase
        {
            evt.target = target;
            for (var e = target; e != null; e = bubbles ? e.parent : null)
            {
                if (skipDisabled && !e.enabledInHierarchy) continue;
                evt.currentTarget = e;
                if (evt is PointerEventBase pointer) pointer.localPosition = e.WorldToLocal(pointer.position);
                e.Invoke(evt);
            }
        }
    }

    public abstract class PointerEventBase : EventBase
    {
        // Panel coordinates, origin top-left; localPosition is relative to currentTarget's layout rect.
        public Vector3 position { get; internal set; }
        public Vector3 localPosition { get; internal set; }
        // 0 left, 1 right; -1 when no button changed (moves, enter, leave).
        public int button { get; internal set; } = -1;
    }

    public sealed class PointerMoveEvent : PointerEventBase { }
    public sealed class PointerDownEvent : PointerEventBase { }
    public sealed class PointerUpEvent : PointerEventBase { }
    public sealed class PointerEnterEvent : PointerEventBase { }
    public sealed class PointerLeaveEvent : PointerEventBase { }

    public sealed class GeometryChangedEvent : EventBase
    {
        public Rect oldRect { get; internal set; }
        public Rect newRect { get; internal set; }
    }

    public sealed class ChangeEvent<T> : EventBase
    {
        public T previousValue { get; internal set; }
        public T newValue { get; internal set; }
    }
}
