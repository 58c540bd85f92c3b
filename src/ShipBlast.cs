/*
 * Draws one of three pixel-art explosions into a UI Toolkit VisualElement through its painter, on
 * a 40-by-40 cell grid. The owner calls SetFrame with the elapsed time. SetFrame turns that into a
 * 16 FPS frame index and asks for a repaint only when the index changes. Draw, hooked to
 * generateVisualContent, runs the chosen variant's routine. Every shape is built from Block
 * rectangles or Puff rounded blobs, with offsets measured from the grid center.
 */
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>A quantised 16 FPS pixel-art blast drawn into a visual element.</summary>
internal sealed class ShipBlast
{
    private const float FramesPerSecond = 16f;
    private const int GridSize = 40;
    /// <summary>
    /// Offsets are added to 20, so values from -20 to 19 stay inside the grid, with y growing
    /// downward.
    /// </summary>
    private const int Center = 20;
    private static readonly Color32 Ember = new Color32(221, 95, 49, 255);
    private static readonly Color32 Flame = new Color32(255, 177, 70, 255);
    private static readonly Color32 Flash = new Color32(255, 239, 172, 255);
    private static readonly Color32 Smoke = new Color32(64, 62, 65, 255);
    private static readonly Color32 SmokeEdge = new Color32(101, 93, 88, 255);
    private static readonly Color32 Foam = new Color32(147, 196, 197, 255);
    private static readonly Color32 Water = new Color32(77, 137, 164, 255);
    private static readonly Color32 WhiteWater = new Color32(208, 236, 226, 255);
    private static readonly Color32 Timber = new Color32(150, 96, 60, 255);

    internal enum Variant { HullBreach, ReefSplash, Fuel }

    /// <summary>
    /// Final offsets of the fuel-blast sparks, each scaled by a travel value from 0 to 1.
    /// </summary>
    private static readonly Vector2Int[] Sparks =
    {
        new Vector2Int(-15, -7), new Vector2Int(-9, -14), new Vector2Int(-2, -18),
        new Vector2Int(8, -15), new Vector2Int(16, -8), new Vector2Int(18, 2),
        new Vector2Int(13, 8), new Vector2Int(-16, 5)
    };

    private readonly VisualElement visual;
    private readonly Variant variant;
    private int frame;

    /// <summary>
    /// At 16 FPS, Fuel runs through frames 0 to 17 (1.12 × 16 = 17.92) and the others through
    /// frames 0 to 12.
    /// </summary>
    public float Duration => variant == Variant.Fuel ? 1.12f : 0.8f;

    /// <summary>
    /// For a roll in [0,1), the odds are HullBreach 45%, ReefSplash 45% and Fuel 10%. For example,
    /// a roll of 0.5 gives ReefSplash.
    /// </summary>
    public static Variant PickVariant(float roll) =>
        roll < 0.45f ? Variant.HullBreach : roll < 0.9f ? Variant.ReefSplash : Variant.Fuel;

    public ShipBlast(VisualElement visual, Variant variant)
    {
        this.visual = visual;
        this.variant = variant;
        visual.generateVisualContent += Draw;
    }

    public void SetFrame(float time)
    {
        // For example, a time of 0.3 s gives 4.8, which floors to frame 4.
        int next = Mathf.FloorToInt(time * FramesPerSecond);
        if (next == frame)
        {
            return;
        }

        frame = next;
        visual.MarkDirtyRepaint();
    }

    private void Draw(MeshGenerationContext context)
    {
        // The cell size comes from the width alone; for example, a width of 160 gives 4-pixel
        // cells. The negated test also rejects a width of zero and NaN.
        float pixel = visual.contentRect.width / GridSize;
        if (!(pixel > 0f))
        {
            return;
        }

        var painter = context.painter2D;
        switch (variant)
        {
            case Variant.HullBreach: DrawHullBreach(painter, pixel); break;
            case Variant.ReefSplash: DrawReefSplash(painter, pixel); break;
            case Variant.Fuel: DrawFuelBlast(painter, pixel); break;
        }
    }

    private void DrawHullBreach(Painter2D painter, float pixel)
    {
        DrawWake(painter, pixel);
        if (frame < 5)
        {
            // The flash lasts frames 0 to 4, with a radius of 5, 7, 9, 11 and then 13.
            int radius = 5 + frame * 2;
            Block(painter, pixel, -radius + 2, -2, radius * 2 - 2, 5, Ember);
            Block(painter, pixel, -radius + 5, -4, radius * 2 - 8, 6, Flame);
            Block(painter, pixel, -4 + frame, -3, 9 - frame, 3, Flash);
            Block(painter, pixel, 8 + frame, -1, 3, 2, Flame);
        }

        for (int i = 0; i < 6; i++)
        {
            int x = 3 + i * 2 + frame / 2;
            // Integer arc: -frame + frame²/11 rises at first, then curves back down. Debris turns
            // to timber color from frame 6.
            int y = (i % 3) * 3 - frame + frame * frame / 11;
            Block(painter, pixel, x, y, 3 - i % 2, 1, frame < 6 ? Flame : Timber);
        }

        if (frame is >= 2 and <= 8)
        {
            // Peaks at 5 on frame 5, rising from 2 at frame 2 and falling back to 2 at frame 8.
            int splash = 5 - Mathf.Abs(frame - 5);
            Block(painter, pixel, -10 - frame / 2, 3 - splash, 2, 4, Foam);
            Block(painter, pixel, 7 + frame, 3 - splash, 2, 4, WhiteWater);
        }
    }
    private void DrawReefSplash(Painter2D painter, float pixel)
    {
        DrawWake(painter, pixel);

        if (frame < 8)
        {
            // The column peaks at 13 on frame 3, and is 7 at frames 0 and 6.
            int height = 13 - 2 * Mathf.Abs(frame - 3);
            Block(painter, pixel, -7, 1 - height / 2, 15, height / 2 + 4, Water);
            Block(painter, pixel, -2, 3 - height, 7, height, Foam);
            Block(painter, pixel, 3, 1 - height, 4, height - 1, WhiteWater);
            Block(painter, pixel, 7, 4 - height, 3, height / 2, Foam);
            Block(painter, pixel, 10, 8 - height, 2, 3, WhiteWater);
        }

        if (frame < 3)
        {
            Block(painter, pixel, -6, -2, 2, 1, Flash);
            Block(painter, pixel, -9, -4, 1, 2, Flame);
        }

        for (int i = 0; i < 6; i++)
        {
            int x = (i - 2) * (3 + frame / 4);
            // Each droplet's upward speed depends on i%3, and the frame²/5 term pulls it back
            // down. Spacing widens every 4 frames.
            int y = 5 - (3 + i % 3) * frame / 2 + frame * frame / 5;
            Block(painter, pixel, x, y, 1, frame < 7 ? 2 : 1, i % 2 == 0 ? WhiteWater : Foam);
        }
    }

    private void DrawWake(Painter2D painter, float pixel)
    {
        if (frame is >= 2 and <= 10)
        {
            int spread = 6 + frame;
            Color wake = Foam;
            // Fades from alpha 1 at frame 2 to 0.2 at frame 10.
            wake.a = 1f - (frame - 2) / 10f;
            Block(painter, pixel, -spread, 4, 4, 1, wake);
            Block(painter, pixel, spread - 3, 4, 4, 1, wake);
            Block(painter, pixel, -spread + 3, 6, 5, 1, wake);
            Block(painter, pixel, spread - 7, 6, 5, 1, wake);
            Block(painter, pixel, -5, 8 + frame / 3, 4, 1, wake);
            Block(painter, pixel, 2, 8 + frame / 3, 4, 1, wake);
        }
    }

    private void DrawFuelBlast(Painter2D painter, float pixel)
    {
        DrawWake(painter, pixel);
        if (frame >= 4)
        {
            int rise = frame / 2;
            Color smoke = Smoke;
            Color smokeEdge = SmokeEdge;
            // Fully opaque up to frame 10, then fading: 0.5 at frame 14 and 0 at frame 18.
            smoke.a = smokeEdge.a = Mathf.Clamp01((18 - frame) / 8f);
            Puff(painter, pixel, -8 - rise / 2, -6 - rise, 4, smoke);
            Puff(painter, pixel, 3, -8 - rise, 5, smoke);
            Puff(painter, pixel, 9 + rise / 2, -4 - rise, 3, smoke);
            Puff(painter, pixel, -5, -9 - rise, 3, smokeEdge);
            Puff(painter, pixel, 4, -11 - rise, 3, smokeEdge);
        }

        if (frame < 2)
        {
            Puff(painter, pixel, -4, 2, 3 + frame, Ember);
            Puff(painter, pixel, -3, 2, 2, Flash);
        }

        if (frame is >= 4 and <= 10)
        {
            int age = frame - 4;
            // Grows 5, 7, 9 over ages 0 to 2, then shrinks 9, 8, 7, 6 over ages 3 to 6.
            int diameter = age < 3 ? 5 + 2 * age : 12 - age;
            int centerY = -4 - age / 2;
            Puff(painter, pixel, -diameter / 2, centerY, diameter - 1, Ember);
            Puff(painter, pixel, diameter / 2, centerY - 2, diameter - 1, Ember);
            Puff(painter, pixel, 3, centerY - 1, diameter, Flame);
            if (age <= 3)
            {
                Puff(painter, pixel, 0, centerY - 1, Mathf.Max(2, diameter / 2), Flash);
                Block(painter, pixel, -1, centerY - diameter - 2, 2, diameter + 1, Flash);
            }
        }

        if (frame is < 5 or > 15)
        {
            return;
        }

        // Travel runs from 1/11 at frame 5 to 1 at frame 15, and 9·travel² adds a downward drop.
        float travel = (frame - 4) / 11f;
        for (int i = 0; i < Sparks.Length; i++)
        {
            Vector2Int spark = Sparks[i];
            int x = Mathf.RoundToInt(spark.x * travel);
            int y = Mathf.RoundToInt(spark.y * travel + 9f * travel * travel);
            int size = frame < 7 && i % 2 == 0 ? 2 : 1;
            Block(painter, pixel, x, y, size, size, frame < 8 ? Flash : i % 2 == 0 ? Ember : Flame);
        }
    }

    private static void Puff(Painter2D painter, float pixel, int x, int y, int radius, Color color)
    {
        // A cross with trimmed corners, 2r+1 cells across. For example, radius 3 gives step 1: a
        // 5-wide top row, a 7×5 middle and a 5-wide bottom row.
        int step = Mathf.Max(1, radius / 3);
        int width = radius * 2 + 1;
        Block(painter, pixel, x - radius + step, y - radius, width - step * 2, step, color);
        Block(painter, pixel, x - radius, y - radius + step, width, width - step * 2, color);
        Block(painter, pixel, x - radius + step, y + radius - step + 1, width - step * 2, step, color);
    }

    private static void Block(Painter2D painter, float pixel, int x, int y, int width, int height, Color color)
    {
        // Converts grid cells to element pixels and fills an axis-aligned rectangle.
        Vector2 start = new Vector2((Center + x) * pixel, (Center + y) * pixel);
        Vector2 end = start + new Vector2(width * pixel, height * pixel);
        painter.fillColor = color;
        painter.BeginPath();
        painter.MoveTo(start);
        painter.LineTo(new Vector2(end.x, start.y));
        painter.LineTo(end);
        painter.LineTo(new Vector2(start.x, end.y));
        painter.ClosePath();
        painter.Fill();
    }
}
