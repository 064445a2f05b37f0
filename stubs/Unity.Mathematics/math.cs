// Stands in for the Unity.Mathematics package (math): the shader-style functions the scripts call, computed
// component-wise on the vector types.
#pragma warning disable CS8981 // the package's type names are lower-case
using System;

namespace Unity.Mathematics
{
    public static partial class math
    {
        public const float PI = 3.14159265358979323846f;
        public const float EPSILON = 1.1920928955078125e-7f;

        public static int min(int x, int y) { return x < y ? x : y; }
        public static float min(float x, float y) { return float.IsNaN(y) || x < y ? x : y; }
        public static int max(int x, int y) { return x > y ? x : y; }
        public static float max(float x, float y) { return float.IsNaN(y) || x > y ? x : y; }

        public static float abs(float x) { return MathF.Abs(x); }
        public static float2 abs(float2 x) { return new float2(MathF.Abs(x.x), MathF.Abs(x.y)); }
        public static float3 abs(float3 x) { return new float3(MathF.Abs(x.x), MathF.Abs(x.y), MathF.Abs(x.z)); }

        /// -1, 0 or 1.
        public static float sign(float x) { return x > 0f ? 1f : (x < 0f ? -1f : 0f); }

        public static float sqrt(float x) { return MathF.Sqrt(x); }
        public static float pow(float x, float y) { return MathF.Pow(x, y); }
        public static float sin(float x) { return MathF.Sin(x); }
        public static float cos(float x) { return MathF.Cos(x); }
        public static float tan(float x) { return MathF.Tan(x); }
        public static float acos(float x) { return MathF.Acos(x); }
        public static float atan2(float y, float x) { return MathF.Atan2(y, x); }
        public static float ceil(float x) { return MathF.Ceiling(x); }

        /// Rounds half to even.
        public static float round(float x) { return MathF.Round(x); }

        public static float radians(float x) { return x * 0.0174532925f; }
        public static float3 radians(float3 x) { return x * 0.0174532925f; }

        public static float lerp(float x, float y, float s) { return x + s * (y - x); }
        public static float2 lerp(float2 x, float2 y, float s) { return x + s * (y - x); }
        public static float3 lerp(float3 x, float3 y, float s) { return x + s * (y - x); }

        public static float unlerp(float a, float b, float x) { return (x - a) / (b - a); }

        /// Maps x from the range a..b to the range c..d, without clamping.
        public static float3 remap(float3 a, float3 b, float3 c, float3 d, float3 x)
        {
            return c + (d - c) * ((x - a) / (b - a));
        }

        public static float clamp(float x, float a, float b) { return max(a, min(b, x)); }
        public static float3 clamp(float3 x, float3 a, float3 b)
        {
            return new float3(clamp(x.x, a.x, b.x), clamp(x.y, a.y, b.y), clamp(x.z, a.z, b.z));
        }

        public static float saturate(float x) { return clamp(x, 0f, 1f); }
        public static float3 saturate(float3 x) { return clamp(x, new float3(0f), new float3(1f)); }

        public static float smoothstep(float a, float b, float x)
        {
            float t = saturate((x - a) / (b - a));
            return t * t * (3f - 2f * t);
        }

        public static float cmax(float2 x) { return max(x.x, x.y); }
        public static float cmax(float3 x) { return max(max(x.x, x.y), x.z); }

        public static bool any(bool3 x) { return x.x || x.y || x.z; }
        public static bool all(bool3 x) { return x.x && x.y && x.z; }

        public static float dot(float3 x, float3 y) { return x.x * y.x + x.y * y.y + x.z * y.z; }
        public static float dot(float4 x, float4 y) { return x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w; }

        /// <summary>
        /// Internal here, though public in the package, so code outside this assembly cannot call
        /// math.cross.
        /// </summary>
        internal static float3 cross(float3 x, float3 y)
        {
            return new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);
        }

        public static float length(float3 x) { return MathF.Sqrt(dot(x, x)); }
        public static float length(float4 x) { return MathF.Sqrt(dot(x, x)); }
        public static float lengthsq(float3 x) { return dot(x, x); }
        public static float distance(float3 x, float3 y) { return length(y - x); }
        public static float distancesq(float3 x, float3 y) { return lengthsq(y - x); }

        /// x divided by its length (no guard: a zero vector gives NaN, as documented).
        public static float3 normalize(float3 x) { return x * (1f / MathF.Sqrt(dot(x, x))); }
        /// <summary>Like normalize, but a vector too short to normalise gives zero.</summary>
        public static float3 normalizesafe(float3 x)
        {
            // The package's normalizesafe also takes an optional fallback value; this stub has no
            // such parameter and always falls back to zero.
            float lengthSquared = dot(x, x);
            return lengthSquared > 1.175494e-38f ? x * (1f / MathF.Sqrt(lengthSquared)) : float3.zero;
        }

        public static float4 mul(float4x4 a, float4 b)
        {
            return a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3 * b.w;
        }

        public static float4x4 mul(float4x4 a, float4x4 b)
        {
            return new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
        }

        /// The point b transformed by a (w taken as 1, no divide).
        public static float3 transform(float4x4 a, float3 b)
        {
            return (a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3).xyz;
        }

        /// q2 applied first, then q1.
        public static quaternion mul(quaternion q1, quaternion q2)
        {
            float4 a = q1.value;
            float4 b = q2.value;
            return new quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        /// The vector v rotated by q.
        public static float3 mul(quaternion q, float3 v)
        {
            float3 u = q.value.xyz;
            float3 t = 2f * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        /// Spherical interpolation along the shorter arc; the result is normalised.
        public static quaternion slerp(quaternion q1, quaternion q2, float t)
        {
            float4 a = q1.value;
            float4 b = q2.value;
            float dt = dot(a, b);
            if (dt < 0f)
            {
                dt = -dt;
                b = -b;
            }
            float4 r;
            if (dt < 0.9995f)
            {
                float angle = MathF.Acos(dt);
                float s = 1f / MathF.Sqrt(1f - dt * dt);
                float w1 = MathF.Sin(angle * (1f - t)) * s;
                float w2 = MathF.Sin(angle * t) * s;
                r = a * w1 + b * w2;
            }
            else
            {
                r = a + t * (b - a);
            }
            return new quaternion(r * (1f / MathF.Sqrt(dot(r, r))));
        }
    }
}
