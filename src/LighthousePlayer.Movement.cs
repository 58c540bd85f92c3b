using UnityEngine;

public sealed partial class LighthousePlayer
{
    /// <summary>
    /// Half the width of the stairs walkway, which runs from the nearest yard point to the stairs
    /// and on to the nearest room point.
    /// </summary>
    private const float StairsHalfWidth = 0.3f;

    private bool IsInside => Room.Contains(transform.position);

    /// <summary>
    /// A step that would leave the walkable area is dropped whole. Update moves one axis at a time,
    /// so the player still slides along the edges.
    /// </summary>
    private void Move(Vector2 delta)
    {
        var next = (Vector2)transform.position + delta;
        if (IsWalkable(next)) transform.position = new Vector3(next.x, next.y, transform.position.z);
    }

    private bool IsWalkable(Vector2 point)
    {
        if (Yard.Contains(point) || Room.Contains(point)) return true;
        if (!stairs) return false;
        Vector2 step = stairs.position;
        return NearSegment(point, Closest(Yard, step), step) || NearSegment(point, step, Closest(Room, step));
    }

    private static Vector2 Closest(Rect rect, Vector2 point) =>
        new Vector2(Mathf.Clamp(point.x, rect.xMin, rect.xMax), Mathf.Clamp(point.y, rect.yMin, rect.yMax));

    private static bool NearSegment(Vector2 point, Vector2 start, Vector2 end)
    {
        var edge = end - start;
        // The Max keeps a zero-length segment, when the stairs sit on a rect, from dividing by zero.
        float t = Mathf.Clamp01(Vector2.Dot(point - start, edge) / Mathf.Max(edge.sqrMagnitude, 0.0001f));
        return (point - start - edge * t).sqrMagnitude <= StairsHalfWidth * StairsHalfWidth;
    }
}
