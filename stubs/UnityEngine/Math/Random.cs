// Stands in for the Unity engine (UnityEngine.Random): one shared xorshift128 generator of our own, seeded from the
// clock at start-up (as Unity seeds randomly), re-seedable with InitState and saveable through state.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] private int s0;
            [SerializeField] private int s1;
            [SerializeField] private int s2;
            [SerializeField] private int s3;

            internal State(uint a, uint b, uint c, uint d)
            {
                s0 = (int)a;
                s1 = (int)b;
                s2 = (int)c;
                s3 = (int)d;
            }

            internal uint A { get { return (uint)s0; } }
            internal uint B { get { return (uint)s1; } }
            internal uint C { get { return (uint)s2; } }
            internal uint D { get { return (uint)s3; } }
        }

        private static uint s_X, s_Y, s_Z, s_W;

        static Random()
        {
            InitState(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks);
        }

        /// Same seed, same sequence.
        public static void InitState(int seed)
        {
            // Spread the seed over the four words with a 32-bit linear recurrence; never all zero.
            uint s = (uint)seed;
            s_X = s;
            s_Y = s_X * 1812433253u + 1u;
            s_Z = s_Y * 1812433253u + 1u;
            s_W = s_Z * 1812433253u + 1u;
            if ((s_X | s_Y | s_Z | s_W) == 0u)
            {
                s_W = 1u;
            }
        }

        public static State state
        {
            get { return new State(s_X, s_Y, s_Z, s_W); }
            set
            {
                s_X = value.A;
                s_Y = value.B;
                s_Z = value.C;
                s_W = value.D;
                if ((s_X | s_Y | s_Z | s_W) == 0u)
                {
                    s_W = 1u;
                }
            }
        }

        private static uint NextUInt()
        {
            uint t = s_X ^ (s_X << 11);
            s_X = s_Y;
            s_Y = s_Z;
            s_Z = s_W;
            s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
            return s_W;
        }

        /// A float in [0,1], both ends included.
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        /// A float in [minInclusive, maxInclusive].
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// An int in [minInclusive, maxExclusive); min itself when both are equal. With min above max the
        /// result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(NextUInt() % span));
            }
            if (minInclusive > maxExclusive)
            {
                uint span = (uint)((long)minInclusive - maxExclusive);
                return (int)(minInclusive - (long)(NextUInt() % span));
            }
            return minInclusive;
        }

        [Obsolete("Use Random.Range instead")]
        public static float RandomRange(float min, float max)
        {
            return Range(min, max);
        }

        [Obsolete("Use Random.Range instead")]
        public static int RandomRange(int min, int max)
        {
            return Range(min, max);
        }

        /// A point inside or on the sphere of radius 1.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        }

        /// <summary>
        /// Private here, while Unity's matching eight-argument ColorHSV is public. Unity also has
        /// ColorHSV with no arguments and with hue bounds only, which this stub lacks.
        /// </summary>
        private static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = HsvToRgb(h, s, v);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }

        private static Color HsvToRgb(float h, float s, float v)
        {
            h = Mathf.Repeat(h, 1f) * 6f;
            int sector = (int)MathF.Floor(h);
            float f = h - sector;
            float p = v * (1f - s);
            float q = v * (1f - s * f);
            float t = v * (1f - s * (1f - f));
            switch (sector % 6)
            {
                case 0: return new Color(v, t, p, 1f);
                case 1: return new Color(q, v, p, 1f);
                case 2: return new Color(p, v, t, 1f);
                case 3: return new Color(p, q, v, 1f);
                case 4: return new Color(t, p, v, 1f);
                default: return new Color(v, p, q, 1f);
            }
        }
    }
}
