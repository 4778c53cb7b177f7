// Stand-in for UnityEngine's Random (Unity engine), written from what the game's scripts call.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Global pseudo-random generator (xorshift128). Unlike Unity, which seeds from the clock, it
    /// starts from a fixed seed so that a run gives the same result every time; reseed it with
    /// InitState, and save and restore its whole state through state.
    /// </summary>
    public static class Random
    {
        /// <summary>Opaque snapshot of the generator, for saving and restoring a sequence.</summary>
        [Serializable]
        public struct State
        {
            internal uint s0;
            internal uint s1;
            internal uint s2;
            internal uint s3;
        }

        private const int DefaultSeed = 1;

        private static State s_State = Seeded(DefaultSeed);

        public static State state
        {
            get => s_State;
            set => s_State = value;
        }

        /// <summary>Reseeds the generator; the same seed always gives the same sequence.</summary>
        public static void InitState(int seed)
        {
            s_State = Seeded(seed);
        }

        private static State Seeded(int seed)
        {
            State st;
            st.s0 = (uint)seed;
            st.s1 = unchecked(st.s0 * 1812433253u + 1u);
            st.s2 = unchecked(st.s1 * 1812433253u + 1u);
            st.s3 = unchecked(st.s2 * 1812433253u + 1u);
            return st;
        }

        private static uint NextUInt()
        {
            uint t = s_State.s0 ^ (s_State.s0 << 11);
            s_State.s0 = s_State.s1;
            s_State.s1 = s_State.s2;
            s_State.s2 = s_State.s3;
            s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
            return s_State.s3;
        }

        /// <summary>Random float in [0, 1], both ends inclusive.</summary>
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        /// <summary>Random float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// <summary>Random int in [minInclusive, maxExclusive); returns min when both are equal.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (maxExclusive > minInclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(NextUInt() % span));
            }
            // Reversed arguments: the result lies in (maxExclusive, minInclusive].
            uint reversedSpan = (uint)((long)minInclusive - maxExclusive);
            return (int)(minInclusive - (long)(NextUInt() % reversedSpan));
        }

        /// <summary>Random point inside or on a circle of radius 1, uniformly distributed over its area.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = value * 2.0 * Math.PI;
                double radius = Math.Sqrt(value);
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        /// <summary>Random opaque colour with hue, saturation and value drawn from the given ranges.</summary>
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color result = Color.HSVToRGB(h, s, v);
            result.a = 1f;
            return result;
        }
    }
}
