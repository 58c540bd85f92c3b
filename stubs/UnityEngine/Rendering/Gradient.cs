// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey: keys with linear blending.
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
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            System.Array.Sort(this.colorKeys, (a, b) => a.time.CompareTo(b.time));
            System.Array.Sort(this.alphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time)
        {
            var color = Blend(colorKeys, k => k.time, time, (a, b, t) => Color.Lerp(a.color, b.color, t));
            color.a = Blend(alphaKeys, k => k.time, time, (a, b, t) => Mathf.Lerp(a.alpha, b.alpha, t));
            return color;
        }

        private static TValue Blend<TKey, TValue>(TKey[] keys, System.Func<TKey, float> at, float time,
            System.Func<TKey, TKey, float, TValue> lerp)
        {
            int next = 0;
            while (next < keys.Length - 1 && at(keys[next]) < time) next++;
            var previous = keys[next > 0 ? next - 1 : 0];
            return lerp(previous, keys[next], Mathf.InverseLerp(at(previous), at(keys[next]), time));
        }
    }
}
