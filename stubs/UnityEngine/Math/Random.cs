// Stand-in for the engine's Random (UnityEngine), written for this project's game scripts.
namespace UnityEngine
{
    // Repeatable: starts from a fixed seed (0) every run unless a script sets Random.seed / InitState.
    public static class Random
    {
        private static int s_Seed;
        private static System.Random s_Rng = new System.Random(0);

        public static int seed
        {
            get { return s_Seed; }
            set
            {
                s_Seed = value;
                s_Rng = new System.Random(value);
            }
        }

        public static void InitState(int seed)
        {
            Random.seed = seed;
        }

        // Inclusive [0, 1] like the engine.
        public static float value
        {
            get { return (float)(s_Rng.Next() / (double)(int.MaxValue - 1)); }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            return s_Rng.Next(minInclusive, maxExclusive);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float sq = v.sqrMagnitude;
                    if (sq <= 1f && sq > 1e-6f)
                    {
                        return v / (float)System.Math.Sqrt(sq);
                    }
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }

        // Uniformly distributed rotation (Shoemake's method).
        public static Quaternion rotation
        {
            get
            {
                float u1 = value;
                float u2 = value * 2f * Mathf.PI;
                float u3 = value * 2f * Mathf.PI;
                float a = (float)System.Math.Sqrt(1f - u1);
                float b = (float)System.Math.Sqrt(u1);
                return new Quaternion(
                    a * (float)System.Math.Sin(u2),
                    a * (float)System.Math.Cos(u2),
                    b * (float)System.Math.Sin(u3),
                    b * (float)System.Math.Cos(u3));
            }
        }

        /// <summary>
        /// In this stub rotationUniform just returns rotation, so both give the same Shoemake draw
        /// from the shared generator; in Unity they are separate properties, and rotationUniform is
        /// the one documented as uniformly distributed.
        /// </summary>
        public static Quaternion rotationUniform { get { return rotation; } }
    }
}
