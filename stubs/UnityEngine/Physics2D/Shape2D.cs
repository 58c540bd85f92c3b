// Stand-in geometry for 2D physics: an axis-aligned box or a circle, with overlap, push-out and sweep tests.
namespace UnityEngine
{
    /// <summary>
    /// Only axis-aligned boxes and circles exist here, while Unity's 2D colliders can be rotated
    /// and also come as polygon, capsule and edge shapes.
    /// </summary>
    internal readonly struct Shape2D
    {
        public readonly Vector2 Center, Half;
        public readonly bool Circle;

        public Shape2D(Vector2 center, Vector2 half, bool circle) { Center = center; Half = half; Circle = circle; }

        float R => Half.x;

        Vector2 Clamp(Vector2 p) => new(Mathf.Clamp(p.x, Center.x - Half.x, Center.x + Half.x), Mathf.Clamp(p.y, Center.y - Half.y, Center.y + Half.y));

        public bool Contains(Vector2 p) => Circle ? (p - Center).sqrMagnitude <= R * R
            : Mathf.Abs(p.x - Center.x) <= Half.x && Mathf.Abs(p.y - Center.y) <= Half.y;

        public Vector2 Closest(Vector2 p) => Contains(p) ? p : Circle ? Center + (p - Center).normalized * R : Clamp(p);

        public bool Overlaps(Shape2D o)
        {
            if (Circle && o.Circle) return (Center - o.Center).sqrMagnitude <= (R + o.R) * (R + o.R);
            if (Circle) return (Center - o.Clamp(Center)).sqrMagnitude <= R * R;
            if (o.Circle) return o.Overlaps(this);
            return Mathf.Abs(Center.x - o.Center.x) <= Half.x + o.Half.x && Mathf.Abs(Center.y - o.Center.y) <= Half.y + o.Half.y;
        }

        // The shortest move that takes this shape out of o (zero when they don't overlap).
        public Vector2 PushOutOf(Shape2D o)
        {
            if (o.Circle && !Circle) return -o.PushOutOf(this);
            Vector2 d = Center - o.Center;
            if (Circle && o.Circle)
            {
                float depth = R + o.R - d.magnitude;
                return depth <= 0f ? Vector2.zero : (d.sqrMagnitude > 0f ? d.normalized : Vector2.up) * depth;
            }
            Vector2 gap = new(Mathf.Abs(d.x), Mathf.Abs(d.y));
            if (!Circle) return Axis(d, Half + o.Half - gap);
            Vector2 outside = Center - o.Clamp(Center);
            if (outside.sqrMagnitude == 0f) return Axis(d, o.Half + new Vector2(R, R) - gap);
            float distance = outside.magnitude;
            return distance >= R ? Vector2.zero : outside / distance * (R - distance);
        }

        static Vector2 Axis(Vector2 d, Vector2 depth) =>
            depth.x <= 0f || depth.y <= 0f ? Vector2.zero
            : depth.x < depth.y ? new Vector2(d.x < 0f ? -depth.x : depth.x, 0f)
            : new Vector2(0f, d.y < 0f ? -depth.y : depth.y);

        // Sweeps a box of half size `half` (zero: a ray) from origin along the unit dir; starting inside hits at 0
        // with the normal against dir.
        public bool Sweep(Vector2 origin, Vector2 dir, Vector2 half, out float t, out Vector2 normal)
        {
            if (!Circle) return RayBox(origin, dir, Center, Half + half, out t, out normal);
            if (half.x == 0f && half.y == 0f) return RayCircle(origin, dir, Center, R, out t, out normal);
            // A box against a circle: the ray against the rounded box they span together.
            bool any = RayBox(origin, dir, Center, new Vector2(half.x + R, half.y), out t, out normal);
            Keep(RayBox(origin, dir, Center, new Vector2(half.x, half.y + R), out float t2, out Vector2 n2), t2, n2, ref any, ref t, ref normal);
            for (int corner = 0; corner < 4; corner++)
            {
                var at = Center + new Vector2(corner % 2 == 0 ? -half.x : half.x, corner < 2 ? -half.y : half.y);
                Keep(RayCircle(origin, dir, at, R, out t2, out n2), t2, n2, ref any, ref t, ref normal);
            }
            return any;
        }

        static void Keep(bool hit, float t2, Vector2 n2, ref bool any, ref float t, ref Vector2 normal)
        {
            if (!hit || any && t2 >= t) return;
            any = true; t = t2; normal = n2;
        }

        static bool RayBox(Vector2 o, Vector2 d, Vector2 c, Vector2 h, out float t, out Vector2 n)
        {
            t = 0f; n = -d;
            Vector2 m = o - c;
            if (Mathf.Abs(m.x) <= h.x && Mathf.Abs(m.y) <= h.y) return true;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                if (d[i] == 0f)
                {
                    if (Mathf.Abs(m[i]) > h[i]) return false;
                    continue;
                }
                float a = (-h[i] - m[i]) / d[i], b = (h[i] - m[i]) / d[i];
                if (a > b) (a, b) = (b, a);
                if (a > enter)
                {
                    enter = a;
                    n = i == 0 ? new Vector2(-Mathf.Sign(d.x), 0f) : new Vector2(0f, -Mathf.Sign(d.y));
                }
                exit = Mathf.Min(exit, b);
            }
            t = enter;
            return enter >= 0f && enter <= exit;
        }

        static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t, out Vector2 n)
        {
            t = 0f; n = -d;
            Vector2 m = o - c;
            float outside = m.sqrMagnitude - r * r;
            if (outside <= 0f) return true;
            float b = Vector2.Dot(m, d), disc = b * b - outside;
            if (b > 0f || disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            n = (m + d * t) / r;
            return true;
        }
    }
}
