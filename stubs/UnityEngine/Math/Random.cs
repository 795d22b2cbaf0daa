// Stand-in for UnityEngine.Random: a shared seeded generator with Unity's ranges
// (Range(int, int) excludes max, Range(float, float) and value include it).
using System;

namespace UnityEngine
{
    public static class Random
    {
        const int Steps = 1 << 24;
        static System.Random s_Rng = new System.Random();
        static readonly object s_Lock = new object();

        // Restarts the sequence, so that a run or a test can repeat the same draws.
        public static void InitState(int seed)
        {
            lock (s_Lock) s_Rng = new System.Random(seed);
        }

        // A float in [0, 1], both ends included.
        public static float value
        {
            get { lock (s_Lock) return s_Rng.Next(0, Steps + 1) / (float)Steps; }
        }

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        // [min, max) when min < max; (max, min] when max < min; min when they are equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            lock (s_Lock)
            {
                return minInclusive < maxExclusive
                    ? s_Rng.Next(minInclusive, maxExclusive)
                    : s_Rng.Next(maxExclusive + 1, minInclusive + 1);
            }
        }
    }
}
