// Stand-in for UnityEngine.Random (Unity's global random generator), written from the game's calls.
using System;

namespace UnityEngine
{
    // One shared System.Random; InitState(seed) makes runs reproducible.
    public static class Random
    {
        private static System.Random s_Rng = new System.Random();

        public static void InitState(int seed) { s_Rng = new System.Random(seed); }

        // Uniform in [0, 1], both ends included, like Unity.
        public static float value => (float)(s_Rng.Next(0, (1 << 24) + 1) / (double)(1 << 24));

        // Float range: max inclusive.
        public static float Range(float minInclusive, float maxInclusive) =>
            (float)(minInclusive + ((double)maxInclusive - minInclusive) * value);

        // Int range: max exclusive; equal bounds give min; reversed bounds give a value in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive > minInclusive) return (int)s_Rng.NextInt64(minInclusive, maxExclusive);
            return (int)s_Rng.NextInt64((long)maxExclusive + 1, (long)minInclusive + 1);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Rng.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(s_Rng.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    double x = s_Rng.NextDouble() * 2.0 - 1.0, y = s_Rng.NextDouble() * 2.0 - 1.0, z = s_Rng.NextDouble() * 2.0 - 1.0;
                    if (x * x + y * y + z * z <= 1.0) return new Vector3((float)x, (float)y, (float)z);
                }
            }
        }
    }
}
