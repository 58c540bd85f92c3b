// Stand-in for UnityEngine.Collider2D, BoxCollider2D and CircleCollider2D: world shapes (boxes axis-aligned) for queries and triggers.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public Bounds bounds
        {
            get
            {
                var shape = Shape;
                return new Bounds(new Vector3(shape.Center.x, shape.Center.y, transform.position.z), shape.Half * 2f);
            }
        }

        // A point inside the collider is its own closest point.
        public Vector2 ClosestPoint(Vector2 position) => Shape.Closest(position);
        public bool OverlapPoint(Vector2 point) => Shape.Contains(point);

        internal bool Live => enabled && gameObject.activeInHierarchy;
        internal Vector2 WorldCenter => transform.TransformPoint(offset);
        internal virtual Shape2D Shape => new(WorldCenter, Vector2.zero, false);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Shape2D Shape
        {
            get
            {
                var scale = transform.lossyScale;
                // The box stays axis-aligned and ignores the transform's rotation, whereas Unity's
                // BoxCollider2D turns with the object.
                return new(WorldCenter, new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y)) * .5f, false);
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = .5f;

        internal override Shape2D Shape
        {
            get
            {
                var scale = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
                return new(WorldCenter, new Vector2(r, r), true);
            }
        }
    }
}
