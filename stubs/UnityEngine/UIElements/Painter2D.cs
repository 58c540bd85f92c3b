// Stand-in for UI Toolkit's vector drawing (MeshGenerationContext, Painter2D): nothing is drawn, filled paths are recorded per element.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    // One filled subpath as recorded on repaint, in the element's local coordinates.
    public sealed class PaintedPath
    {
        public Color fillColor;
        public Vector2[] points;
        public bool closed;
    }

    public sealed class MeshGenerationContext
    {
        internal MeshGenerationContext(VisualElement element) => painter2D = new Painter2D(element.painted);
        public Painter2D painter2D { get; }
    }

    public sealed class Painter2D
    {
        readonly List<PaintedPath> record;
        readonly List<(List<Vector2> points, bool closed)> subpaths = new();
        internal Painter2D(List<PaintedPath> record) => this.record = record;

        public Color fillColor { get; set; } = Color.white;
        public void BeginPath() => subpaths.Clear();
        public void MoveTo(Vector2 pos) => subpaths.Add((new List<Vector2> { pos }, false));
        public void LineTo(Vector2 pos)
        {
            if (subpaths.Count == 0) MoveTo(pos);
            else subpaths[^1].points.Add(pos);
        }
        public void ClosePath() { if (subpaths.Count > 0) subpaths[^1] = (subpaths[^1].points, true); }
        public void Fill()
        {
            foreach (var (points, closed) in subpaths)
                record.Add(new PaintedPath { fillColor = fillColor, points = points.ToArray(), closed = closed });
        }
    }
}
