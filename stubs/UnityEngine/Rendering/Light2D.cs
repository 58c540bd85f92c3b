// Stand-in for URP's Light2D: the light's settings, nothing lit.
namespace UnityEngine.Rendering.Universal
{
    public sealed class Light2D : Behaviour
    {
        public enum LightType { Parametric, Freeform, Sprite, Point, Global }

        public LightType lightType { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float pointLightInnerRadius { get; set; }
        public float pointLightOuterRadius { get; set; } = 1f;
        public Sprite lightCookieSprite { get; set; }
        public int[] targetSortingLayers { get; set; } = { 0 };
    }
}
