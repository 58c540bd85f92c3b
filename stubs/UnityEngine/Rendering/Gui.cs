// Stand-in for IMGUI (GUI, Event, EventType) and Cursor: each OnGUI pass's labels and textures are recorded for the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { Repaint = 7, Layout = 8 }
    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }

    public sealed class Event
    {
        public EventType type { get; set; }
        public static Event current { get; set; } = new() { type = EventType.Repaint };
    }

    public static class GUI
    {
        private static readonly List<string> drawn = new();

        static GUI() => RenderingFrame.Hook();

        public static Color color { get; set; } = Color.white;

        // What OnGUI drew in the last pass, one line a call: kind, text or texture, rect, colour.
        public static IReadOnlyList<string> Drawn => drawn;

        public static void Label(Rect position, string text) => drawn.Add($"label \"{text}\" {position} {color}");

        public static void DrawTexture(Rect position, Texture image) =>
            drawn.Add($"texture {image.name} {image.width}x{image.height} {position} {color}");

        internal static void BeginPass()
        {
            drawn.Clear();
            Event.current = new Event { type = EventType.Repaint };
        }

        internal static void ClearStatics()
        {
            drawn.Clear();
            color = Color.white;
        }
    }

    public static class Cursor
    {
        static Cursor() => RenderingFrame.Hook();

        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        // The cursor image last set (null: the system cursor) and its hotspot, for the host to show.
        public static Texture2D CurrentTexture { get; private set; }
        public static Vector2 CurrentHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
            CurrentHotspot = hotspot;
        }

        internal static void ClearStatics()
        {
            visible = true;
            lockState = CursorLockMode.None;
            CurrentTexture = null;
            CurrentHotspot = Vector2.zero;
        }
    }

    // Plugs the rendering and audio stand-ins into the frame the first time any of them is used.
    internal static class RenderingFrame
    {
        static RenderingFrame()
        {
            Engine.AfterUpdate += () =>
            {
                ParticleSystem.Advance(Time.deltaTime);
                AudioSource.Advance(Time.unscaledDeltaTime);
            };
            Engine.BeforeGui += GUI.BeginPass;
            Engine.Resetting += () =>
            {
                GUI.ClearStatics();
                Cursor.ClearStatics();
                ParticleSystem.ClearStatics();
                AudioSource.ClearStatics();
            };
        }

        internal static void Hook() { }
    }
}
