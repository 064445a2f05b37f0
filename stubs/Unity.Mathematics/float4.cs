// Stands in for the Unity.Mathematics package (float4): a 4-component float vector, component-wise operators,
// the xyz swizzle, implicit conversions to and from UnityEngine.Vector4.
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float4 : IEquatable<float4>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static readonly float4 zero;

        public float4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public float4(float3 xyz, float w)
        {
            x = xyz.x;
            y = xyz.y;
            z = xyz.z;
            this.w = w;
        }

        public float4(float v)
        {
            x = v;
            y = v;
            z = v;
            w = v;
        }

        public float3 xyz
        {
            get { return new float3(x, y, z); }
            set { x = value.x; y = value.y; z = value.z; }
        }

        public static implicit operator float4(float v) { return new float4(v); }
        public static implicit operator float4(UnityEngine.Vector4 v) { return new float4(v.x, v.y, v.z, v.w); }
        public static implicit operator UnityEngine.Vector4(float4 v) { return new UnityEngine.Vector4(v.x, v.y, v.z, v.w); }

        public static float4 operator +(float4 a, float4 b) { return new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
        public static float4 operator +(float4 a, float b) { return new float4(a.x + b, a.y + b, a.z + b, a.w + b); }
        public static float4 operator +(float a, float4 b) { return new float4(a + b.x, a + b.y, a + b.z, a + b.w); }
        public static float4 operator -(float4 a, float4 b) { return new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }
        public static float4 operator -(float4 a, float b) { return new float4(a.x - b, a.y - b, a.z - b, a.w - b); }
        public static float4 operator -(float a, float4 b) { return new float4(a - b.x, a - b.y, a - b.z, a - b.w); }
        public static float4 operator *(float4 a, float4 b) { return new float4(a.x * b.x, a.y * b.y, a.z * b.z, a.w * b.w); }
        public static float4 operator *(float4 a, float b) { return new float4(a.x * b, a.y * b, a.z * b, a.w * b); }
        public static float4 operator *(float a, float4 b) { return new float4(a * b.x, a * b.y, a * b.z, a * b.w); }
        public static float4 operator /(float4 a, float4 b) { return new float4(a.x / b.x, a.y / b.y, a.z / b.z, a.w / b.w); }
        public static float4 operator /(float4 a, float b) { return new float4(a.x / b, a.y / b, a.z / b, a.w / b); }
        public static float4 operator /(float a, float4 b) { return new float4(a / b.x, a / b.y, a / b.z, a / b.w); }
        public static float4 operator -(float4 a) { return new float4(-a.x, -a.y, -a.z, -a.w); }

        public bool Equals(float4 rhs) { return x == rhs.x && y == rhs.y && z == rhs.z && w == rhs.w; }
        public override bool Equals(object o) { return o is float4 v && Equals(v); }
        public override int GetHashCode() { return ((x.GetHashCode() * 397 ^ y.GetHashCode()) * 397 ^ z.GetHashCode()) * 397 ^ w.GetHashCode(); }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "float4(" + x.ToString(c) + "f, " + y.ToString(c) + "f, " + z.ToString(c) + "f, " + w.ToString(c) + "f)";
        }
    }
}
