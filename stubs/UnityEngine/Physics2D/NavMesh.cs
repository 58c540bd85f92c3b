// Stand-in for UnityEngine.AI navigation on the XY plane. The navmesh is a grid of small square cells that a
// NavMeshSurface builds (see NavMeshPlus); queries use the surface built last. SamplePosition snaps to the nearest
// walkable point within the distance; CalculatePath runs A* over the cells and keeps the turning points whose
// neighbours cannot see each other: complete when the target is reached, else partial to the closest reachable cell.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] points = new Vector3[0];
        public Vector3[] corners => (Vector3[])points.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    // The grid: a cell is walkable when its centre lies in a walkable area and in no obstacle.
    public sealed class NavMeshData : Object
    {
        internal const float Cell = .1f;
        Vector2 origin;
        int width, height;
        bool[] walkable = new bool[0];

        internal void Fill(List<Rect> areas, List<Rect> obstacles)
        {
            width = height = 0;
            walkable = new bool[0];
            if (areas.Count == 0) return;
            var all = areas[0];
            foreach (var area in areas) all = Rect.MinMaxRect(Mathf.Min(all.xMin, area.xMin), Mathf.Min(all.yMin, area.yMin),
                Mathf.Max(all.xMax, area.xMax), Mathf.Max(all.yMax, area.yMax));
            origin = all.min;
            width = Mathf.CeilToInt(all.width / Cell);
            height = Mathf.CeilToInt(all.height / Cell);
            walkable = new bool[width * height];
            for (int i = 0; i < walkable.Length; i++)
            {
                var centre = Centre(i);
                walkable[i] = areas.Exists(a => a.Contains(centre)) && !obstacles.Exists(o => o.Contains(centre));
            }
        }

        internal Vector2 Centre(int cell) => origin + new Vector2(cell % width + .5f, cell / width + .5f) * Cell;

        internal bool IsWalkable(int x, int y) => x >= 0 && y >= 0 && x < width && y < height && walkable[x + y * width];

        Vector2Int CellOf(Vector2 point) => new Vector2Int(Mathf.FloorToInt((point.x - origin.x) / Cell), Mathf.FloorToInt((point.y - origin.y) / Cell));

        internal bool IsWalkable(Vector2 point)
        {
            var cell = CellOf(point);
            return IsWalkable(cell.x, cell.y);
        }

        int Index(Vector2 point)
        {
            var cell = CellOf(point);
            return cell.x + cell.y * width;
        }

        // The point of a cell nearest to point, kept just inside the cell.
        internal Vector2 Closest(int x, int y, Vector2 point)
        {
            var min = origin + new Vector2(x, y) * Cell;
            return new Vector2(Mathf.Clamp(point.x, min.x + .001f, min.x + Cell - .001f), Mathf.Clamp(point.y, min.y + .001f, min.y + Cell - .001f));
        }

        // A nearest walkable point within maxDistance of point.
        internal bool Sample(Vector2 point, float maxDistance, out Vector2 found)
        {
            found = point;
            if (IsWalkable(point)) return true;
            int reach = Mathf.CeilToInt(maxDistance / Cell) + 1;
            var centre = CellOf(point);
            float best = float.PositiveInfinity;
            for (int y = centre.y - reach; y <= centre.y + reach; y++)
                for (int x = centre.x - reach; x <= centre.x + reach; x++)
                {
                    if (!IsWalkable(x, y)) continue;
                    var near = Closest(x, y, point);
                    float distance = Vector2.Distance(near, point);
                    if (distance > maxDistance || distance >= best) continue;
                    best = distance;
                    found = near;
                }
            return best <= maxDistance;
        }

        // The straight segment stays on walkable cells (sampled every quarter cell).
        internal bool IsClear(Vector2 from, Vector2 to)
        {
            int steps = Mathf.CeilToInt(Vector2.Distance(from, to) / (Cell * .25f));
            for (int i = 1; i <= steps; i++)
                if (!IsWalkable(Vector2.Lerp(from, to, (float)i / steps))) return false;
            return true;
        }

        // A* over the eight neighbours (no corner cutting). Returns the cells from start to the target's cell, or
        // to the reachable cell nearest the target when it cannot be reached.
        internal List<int> FindCells(Vector2 from, Vector2 to, out bool complete)
        {
            int start = Index(from), goal = IsWalkable(to) ? Index(to) : -1;
            var cost = new float[walkable.Length];
            var previous = new int[walkable.Length];
            var closed = new bool[walkable.Length];
            System.Array.Fill(cost, float.PositiveInfinity);
            cost[start] = 0f;
            previous[start] = -1;
            var open = new PriorityQueue<int, float>();
            open.Enqueue(start, 0f);
            int nearest = start;
            float nearestDistance = float.PositiveInfinity;
            complete = false;
            while (open.TryDequeue(out int cell, out _))
            {
                if (closed[cell]) continue;
                closed[cell] = true;
                float distance = Vector2.Distance(Centre(cell), to);
                if (distance < nearestDistance) { nearest = cell; nearestDistance = distance; }
                if (cell == goal) { complete = true; break; }
                int x = cell % width, y = cell / width;
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        if (dx == 0 && dy == 0 || !IsWalkable(x + dx, y + dy)) continue;
                        if (dx != 0 && dy != 0 && (!IsWalkable(x + dx, y) || !IsWalkable(x, y + dy))) continue;
                        int next = cell + dx + dy * width;
                        float nextCost = cost[cell] + (dx != 0 && dy != 0 ? 1.4142f : 1f);
                        if (nextCost >= cost[next]) continue;
                        cost[next] = nextCost;
                        previous[next] = cell;
                        var left = (to - Centre(next)) / Cell;
                        float ax = Mathf.Abs(left.x), ay = Mathf.Abs(left.y);
                        open.Enqueue(next, nextCost + Mathf.Max(ax, ay) + .4142f * Mathf.Min(ax, ay));
                    }
            }
            var cells = new List<int>();
            for (int cell = complete ? goal : nearest; cell != -1; cell = previous[cell]) cells.Add(cell);
            cells.Reverse();
            return cells;
        }

        internal Vector2Int XY(int cell) => new Vector2Int(cell % width, cell / width);
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // The data of the surface built last; none before a build or once that surface is gone.
        internal static NavMeshData current;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            if (current is null || !current.Sample(sourcePosition, maxDistance, out var found)) return false;
            hit.position = new Vector3(found.x, found.y, sourcePosition.z);
            return true;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter) =>
            SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
        {
            path.points = new Vector3[0];
            path.status = NavMeshPathStatus.PathInvalid;
            var mesh = current;
            if (mesh is null || !mesh.IsWalkable(sourcePosition)) return false;
            var cells = mesh.FindCells(sourcePosition, targetPosition, out bool complete);

            // The start, the cells where the direction turns, and the end.
            var points = new List<Vector2> { sourcePosition };
            for (int i = 1; i < cells.Count - 1; i++)
                if (mesh.XY(cells[i]) - mesh.XY(cells[i - 1]) != mesh.XY(cells[i + 1]) - mesh.XY(cells[i]))
                    points.Add(mesh.Centre(cells[i]));
            var end = mesh.XY(cells[^1]);
            points.Add(complete ? targetPosition : mesh.Closest(end.x, end.y, targetPosition));

            // From each corner, straight on to the farthest point it can see.
            var corners = new List<Vector3> { sourcePosition };
            for (int i = 0; i < points.Count - 1;)
            {
                int j = points.Count - 1;
                while (j > i + 1 && !mesh.IsClear(points[i], points[j])) j--;
                corners.Add(j == points.Count - 1 && complete ? targetPosition : (Vector3)points[j]);
                i = j;
            }
            path.points = corners.ToArray();
            path.status = complete ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
            return true;
        }
    }
}
