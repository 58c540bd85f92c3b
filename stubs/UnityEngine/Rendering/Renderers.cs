// Stand-in for UnityEngine.Renderer, SpriteRenderer, TrailRenderer and SortingLayer: what would be drawn, kept as state.
namespace UnityEngine
{
    public static class SortingLayer
    {
        /// <summary>
        /// Any name but Default hashes here, defined or not; Unity uses the project's sorting layer
        /// IDs.
        /// </summary>
        public static int NameToID(string name) => name == "Default" ? 0 : Animator.StringToHash(name);
    }

    public class Renderer : Component
    {
        private MaterialPropertyBlock properties;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        /// <summary>
        /// A zero-size box here; Unity's bounds enclose what the renderer draws.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // A copy is kept, as Unity does, so later changes to the caller's block don't reach the renderer.
        public void SetPropertyBlock(MaterialPropertyBlock block)
        {
            properties = new MaterialPropertyBlock();
            foreach (var pair in block.values) properties.values[pair.Key] = pair.Value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock block)
        {
            block.Clear();
            if (properties == null) return;
            foreach (var pair in properties.values) block.values[pair.Key] = pair.Value;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var local = sprite.bounds;
                var center = local.center;
                if (flipX) center.x = -center.x;
                if (flipY) center.y = -center.y;
                var world = new Bounds(transform.TransformPoint(center), Vector3.zero);
                var e = local.extents;
                for (int i = 0; i < 4; i++)
                    world.Encapsulate(transform.TransformPoint(center + new Vector3(i % 2 == 0 ? -e.x : e.x, i < 2 ? -e.y : e.y)));
                return world;
            }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool emitting { get; set; } = true;
        /// <summary>
        /// Empty here, since no trail points are kept; Unity's Clear erases the trail.
        /// </summary>
        public void Clear() { }
    }
}
