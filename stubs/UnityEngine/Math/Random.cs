// Stand-in for Unity's Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Rng = new System.Random();
        private static readonly object s_Lock = new object();

        private static int NextInt(int minInclusive, int maxExclusive)
        {
            // Any thread may call this stub behind the lock, unlike Unity, whose Random works only
            // on the main thread.
            lock (s_Lock) return s_Rng.Next(minInclusive, maxExclusive);
        }

        // A float in [0, 1], both ends inclusive.
        public static float value
        {
            get
            {
                const int steps = 1 << 24;
                return NextInt(0, steps + 1) / (float)steps;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }
    }
}
