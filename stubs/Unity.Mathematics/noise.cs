// Stands in for the Unity.Mathematics package (noise): classic 3D gradient (Perlin) noise of our own, values about -1..1,
// 0 at integer coordinates, repeating every 256 units.
#pragma warning disable CS8981 // the package's type names are lower-case
using System;

namespace Unity.Mathematics
{
    public static class noise
    {
        private static readonly int[] s_Perm = BuildPermutation();

        private static int[] BuildPermutation()
        {
            int[] p = new int[512];
            for (int i = 0; i < 256; i++)
            {
                p[i] = i;
            }
            uint seed = 0x9E3779B9u;
            for (int i = 255; i > 0; i--)
            {
                seed ^= seed << 13;
                seed ^= seed >> 17;
                seed ^= seed << 5;
                int j = (int)(seed % (uint)(i + 1));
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

        private static float Fade(float t)
        {
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        /// Dot product with one of the twelve cube-edge directions.
        private static float Grad(int hash, float x, float y, float z)
        {
            switch (hash % 12)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x + z;
                case 5: return -x + z;
                case 6: return x - z;
                case 7: return -x - z;
                case 8: return y + z;
                case 9: return -y + z;
                case 10: return y - z;
                default: return -y - z;
            }
        }

        private static float Lerp(float a, float b, float t)
        {
            return a + t * (b - a);
        }

        /// <summary>
        /// The package builds cnoise differently, so the same point gives a different value here
        /// than in Unity; tuning against these outputs may not carry over.
        /// </summary>
        public static float cnoise(float3 P)
        {
            float fx = MathF.Floor(P.x), fy = MathF.Floor(P.y), fz = MathF.Floor(P.z);
            int X = (int)((long)fx & 255), Y = (int)((long)fy & 255), Z = (int)((long)fz & 255);
            float x = P.x - fx, y = P.y - fy, z = P.z - fz;
            float u = Fade(x), v = Fade(y), w = Fade(z);
            int[] p = s_Perm;
            int a = p[X] + Y, aa = p[a] + Z, ab = p[a + 1] + Z;
            int b = p[X + 1] + Y, ba = p[b] + Z, bb = p[b + 1] + Z;
            float n = Lerp(
                Lerp(Lerp(Grad(p[aa], x, y, z), Grad(p[ba], x - 1f, y, z), u),
                     Lerp(Grad(p[ab], x, y - 1f, z), Grad(p[bb], x - 1f, y - 1f, z), u), v),
                Lerp(Lerp(Grad(p[aa + 1], x, y, z - 1f), Grad(p[ba + 1], x - 1f, y, z - 1f), u),
                     Lerp(Grad(p[ab + 1], x, y - 1f, z - 1f), Grad(p[bb + 1], x - 1f, y - 1f, z - 1f), u), v),
                w);
            return n;
        }
    }
}
