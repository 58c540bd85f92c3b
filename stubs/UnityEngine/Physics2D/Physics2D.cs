// Stand-in for UnityEngine.Physics2D, ContactFilter2D and RaycastHit2D: queries over enabled colliders of active scene objects; the fixed step moves bodies, pushes them out of solid colliders without a body and sends trigger enter/exit.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }

        internal bool Accepts(Collider2D collider) => (useTriggers || !collider.isTrigger)
            && (!useLayerMask || (layerMask.value & (1 << collider.gameObject.layer)) != 0);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
    }

    public static class Physics2D
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        // Queries without a filter hit triggers (queriesHitTriggers is true by default).
        static ContactFilter2D Filter(int layerMask) => new() { useTriggers = true, useLayerMask = true, layerMask = layerMask };

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            Cast(origin, Vector2.zero, direction, Filter(layerMask), hits, distance);
            return hits.Count > 0 ? hits[0] : default;
        }

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = Mathf.Infinity) =>
            Cast(origin, Vector2.zero, direction, contactFilter, results, distance);

        // The angle is ignored: boxes are axis-aligned here.
        public static int BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = Mathf.Infinity) =>
            Cast(origin, new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * .5f, direction, contactFilter, results, distance);

        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, List<Collider2D> results)
        {
            results.Clear();
            results.AddRange(Overlapping(new Shape2D(point, new Vector2(radius, radius), true), contactFilter));
            return results.Count;
        }

        /// <summary>
        /// The angle argument is ignored and the box stays axis-aligned, whereas Unity rotates the
        /// box by angle degrees.
        /// </summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers) =>
            Overlapping(new Shape2D(point, new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * .5f, false), Filter(layerMask)).ToArray();

        static IEnumerable<Collider2D> Live() =>
            Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None).Where(collider => collider.Live);

        static IEnumerable<Collider2D> Overlapping(Shape2D area, ContactFilter2D filter) =>
            Live().Where(collider => filter.Accepts(collider) && collider.Shape.Overlaps(area));

        // One hit per collider, nearest first; a cast starting inside a collider hits it at distance 0.
        static int Cast(Vector2 origin, Vector2 half, Vector2 direction, ContactFilter2D filter, List<RaycastHit2D> results, float distance)
        {
            results.Clear();
            direction = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var collider in Live())
            {
                var shape = collider.Shape;
                if (!filter.Accepts(collider) || !shape.Sweep(origin, direction, half, out float t, out Vector2 normal) || t > distance) continue;
                var centroid = origin + direction * t;
                hits.Add(new RaycastHit2D
                {
                    collider = collider,
                    point = half.x == 0f && half.y == 0f ? centroid : shape.Closest(centroid),
                    normal = normal,
                    distance = t,
                });
            }
            results.AddRange(hits.OrderBy(hit => hit.distance));
            return results.Count;
        }

        static List<(Collider2D a, Collider2D b)> touching = new();
        static HashSet<(int, int)> touchingKeys = new();

        // Hooked in as the stand-in loads, so bodies move and triggers fire from the first fixed step.
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Hook()
        {
            Engine.FixedStep += Step;
            Engine.Resetting += () =>
            {
                touching = new();
                touchingKeys = new();
            };
        }

        static (int, int) Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        /// <summary>
        /// Bodies move at their velocity with no gravity, drag or mass, and no collision messages
        /// such as OnCollisionEnter2D are sent, unlike Unity's simulation of dynamic bodies.
        /// </summary>
        static void Step()
        {
            foreach (var body in Object.FindObjectsByType<Rigidbody2D>(FindObjectsSortMode.None))
                if (body.linearVelocity.sqrMagnitude > 0f) body.position += body.linearVelocity * Time.fixedDeltaTime;

            var colliders = Live().ToList();
            var bodies = colliders.Select(collider => collider.attachedRigidbody).ToList();
            var shapes = colliders.Select(collider => collider.Shape).ToList();
            bool moved = false;
            for (int i = 0; i < colliders.Count; i++)
            {
                // Only bodies are pushed out of solid colliders that have no body, so two bodies
                // never push each other and velocity is left as it was, while Unity resolves
                // contacts between bodies and changes their velocity on contact.
                if (bodies[i] == null || colliders[i].isTrigger) continue;
                for (int j = 0; j < colliders.Count; j++)
                {
                    if (bodies[j] != null || colliders[j].isTrigger) continue;
                    var push = colliders[i].Shape.PushOutOf(shapes[j]);
                    if (push.sqrMagnitude == 0f) continue;
                    bodies[i].position += push;
                    moved = true;
                }
            }
            if (moved) shapes = colliders.Select(collider => collider.Shape).ToList();

            // A pair counts when one side is a trigger and the sides are not both without a body or on the same body.
            var now = new List<(Collider2D a, Collider2D b)>();
            var keys = new HashSet<(int, int)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger || ReferenceEquals(bodies[i], bodies[j]) || !shapes[i].Overlaps(shapes[j])) continue;
                    now.Add((a, b));
                    keys.Add(Key(a, b));
                }
            var before = touching;
            var beforeKeys = touchingKeys;
            touching = now;
            touchingKeys = keys;
            foreach (var (a, b) in before)
                if (!keys.Contains(Key(a, b)))
                {
                    Send(a, b, "OnTriggerExit2D");
                    Send(b, a, "OnTriggerExit2D");
                }
            // No OnTriggerStay2D is sent while a pair keeps overlapping, unlike Unity, which sends
            // it each step.
            foreach (var (a, b) in now)
                if (!beforeKeys.Contains(Key(a, b)))
                {
                    Send(a, b, "OnTriggerEnter2D");
                    Send(b, a, "OnTriggerEnter2D");
                }
        }

        // To the collider's object and, when it differs, its body's object.
        static void Send(Collider2D self, Collider2D other, string message)
        {
            if (self == null) return;
            var target = self.gameObject;
            target.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != target) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
