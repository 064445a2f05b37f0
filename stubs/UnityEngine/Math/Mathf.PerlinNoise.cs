// Stands in for the Unity engine (UnityEngine.Mathf.PerlinNoise): 2D gradient noise of our own, giving values in [0,1]
// that vary smoothly, repeat every 256 units, and sit at 0.5 on integer coordinates.
using System;

namespace UnityEngine
{
    public static partial class Mathf
    {
        private static readonly int[] s_NoisePerm = BuildNoisePermutation();

        private static int[] BuildNoisePermutation()
        {
            int[] p = new int[512];
            for (int i = 0; i < 256; i++)
            {
                p[i] = i;
            }
            uint seed = 0x2545F491u;
            for (int i = 255; i > 0; i--)
            {
                seed = seed * 1664525u + 1013904223u;
                int j = (int)((seed >> 8) % (uint)(i + 1));
                int t = p[i];
                p[i] = p[j];
                p[j] = t;
            }
            for (int i = 0; i < 256; i++)
            {
                p[256 + i] = p[i];
            }
            return p;
        }

        private static float NoiseGrad(int hash, float x, float y)
        {
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }

        private static float NoiseFade(float t)
        {
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        public static float PerlinNoise(float x, float y)
        {
            float fx = MathF.Floor(x);
            float fy = MathF.Floor(y);
            int xi = (int)((long)fx & 255);
            int yi = (int)((long)fy & 255);
            float xf = x - fx;
            float yf = y - fy;
            float u = NoiseFade(xf);
            float v = NoiseFade(yf);
            int[] p = s_NoisePerm;
            int aa = p[p[xi] + yi];
            int ab = p[p[xi] + yi + 1];
            int ba = p[p[xi + 1] + yi];
            int bb = p[p[xi + 1] + yi + 1];
            float x1 = LerpUnclamped(NoiseGrad(aa, xf, yf), NoiseGrad(ba, xf - 1f, yf), u);
            float x2 = LerpUnclamped(NoiseGrad(ab, xf, yf - 1f), NoiseGrad(bb, xf - 1f, yf - 1f), u);
            float n = LerpUnclamped(x1, x2, v);
            return (n + 1f) * 0.5f;
        }
    }
}
