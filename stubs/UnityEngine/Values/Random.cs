// Stand-in for UnityEngine.Random: a shared System.Random with Unity's range rules.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        public static float value => (float)rng.NextDouble();

        // Both ends included for floats.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Max excluded for ints; with max < min the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive == maxExclusive ? minInclusive
            : minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive)
            : rng.Next(maxExclusive + 1, minInclusive + 1);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI, radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }
    }
}
