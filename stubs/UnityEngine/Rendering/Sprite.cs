// Stand-in for UnityEngine.Sprite: a rect of a texture with a pivot and pixels-per-unit; no physics shape.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Bounds bounds => new Bounds((rect.size * 0.5f - pivot) / pixelsPerUnit, rect.size / pixelsPerUnit);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f,
            uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight) =>
            new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };

        /// <summary>
        /// Fixed at 0 here, so no outline is ever read; Unity counts the sprite's physics shapes.
        /// </summary>
        public int GetPhysicsShapeCount() => 0;

        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            physicsShape.Clear();
            return 0;
        }
    }
}
