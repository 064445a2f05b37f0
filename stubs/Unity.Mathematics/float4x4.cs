// Stands in for the Unity.Mathematics package (float4x4): a column-major 4x4 float matrix (columns c0..c3),
// implicit conversions to and from UnityEngine.Matrix4x4.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float4x4 : IEquatable<float4x4>
    {
        public float4 c0;
        public float4 c1;
        public float4 c2;
        public float4 c3;

        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3)
        {
            this.c0 = c0;
            this.c1 = c1;
            this.c2 = c2;
            this.c3 = c3;
        }

        /// Rotation then translation.
        public float4x4(quaternion rotation, float3 translation)
        {
            float4 v = rotation.value;
            float x2 = v.x * 2f, y2 = v.y * 2f, z2 = v.z * 2f;
            float xx = v.x * x2, yy = v.y * y2, zz = v.z * z2;
            float xy = v.x * y2, xz = v.x * z2, yz = v.y * z2;
            float wx = v.w * x2, wy = v.w * y2, wz = v.w * z2;
            c0 = new float4(1f - (yy + zz), xy + wz, xz - wy, 0f);
            c1 = new float4(xy - wz, 1f - (xx + zz), yz + wx, 0f);
            c2 = new float4(xz + wy, yz - wx, 1f - (xx + yy), 0f);
            c3 = new float4(translation, 1f);
        }

        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
        {
            float4x4 r = new float4x4(rotation, translation);
            r.c0 *= scale.x;
            r.c1 *= scale.y;
            r.c2 *= scale.z;
            return r;
        }

        public static float4x4 Translate(float3 vector)
        {
            return new float4x4(new float4(1f, 0f, 0f, 0f), new float4(0f, 1f, 0f, 0f), new float4(0f, 0f, 1f, 0f), new float4(vector, 1f));
        }

        public static float4x4 Scale(float3 scales)
        {
            return new float4x4(new float4(scales.x, 0f, 0f, 0f), new float4(0f, scales.y, 0f, 0f), new float4(0f, 0f, scales.z, 0f), new float4(0f, 0f, 0f, 1f));
        }

        public static implicit operator float4x4(UnityEngine.Matrix4x4 m)
        {
            return new float4x4(m.GetColumn(0), m.GetColumn(1), m.GetColumn(2), m.GetColumn(3));
        }

        public static implicit operator UnityEngine.Matrix4x4(float4x4 m)
        {
            return new UnityEngine.Matrix4x4(m.c0, m.c1, m.c2, m.c3);
        }

        public bool Equals(float4x4 rhs) { return c0.Equals(rhs.c0) && c1.Equals(rhs.c1) && c2.Equals(rhs.c2) && c3.Equals(rhs.c3); }
        public override bool Equals(object o) { return o is float4x4 m && Equals(m); }
        public override int GetHashCode() { return ((c0.GetHashCode() * 397 ^ c1.GetHashCode()) * 397 ^ c2.GetHashCode()) * 397 ^ c3.GetHashCode(); }

        public override string ToString()
        {
            return "float4x4(" + c0 + ", " + c1 + ", " + c2 + ", " + c3 + ")";
        }
    }
}
