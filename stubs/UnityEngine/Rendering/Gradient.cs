// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey: the keys as set, sorted by time.
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new(Color.white, 0f), new(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new(1f, 0f), new(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            // Any number of keys is taken here, while Unity allows at most eight colour keys and
            // eight alpha keys.
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            System.Array.Sort(this.colorKeys, (a, b) => a.time.CompareTo(b.time));
            System.Array.Sort(this.alphaKeys, (a, b) => a.time.CompareTo(b.time));
        }
    }
}
