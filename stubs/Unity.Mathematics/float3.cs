// Stands in for the Unity.Mathematics package (float3): a 3-component float vector, component-wise operators,
// implicit conversions to and from UnityEngine.Vector3.
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x;
        public float y;
        public float z;

        public static readonly float3 zero;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float3(float2 xy, float z)
        {
            x = xy.x;
            y = xy.y;
            this.z = z;
        }

        public float3(float v)
        {
            x = v;
            y = v;
            z = v;
        }

        public float3(float3 xyz)
        {
            x = xyz.x;
            y = xyz.y;
            z = xyz.z;
        }

        public static implicit operator float3(float v) { return new float3(v, v, v); }
        public static implicit operator float3(UnityEngine.Vector3 v) { return new float3(v.x, v.y, v.z); }
        public static implicit operator UnityEngine.Vector3(float3 v) { return new UnityEngine.Vector3(v.x, v.y, v.z); }

        public static float3 operator +(float3 a, float3 b) { return new float3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static float3 operator +(float3 a, float b) { return new float3(a.x + b, a.y + b, a.z + b); }
        public static float3 operator +(float a, float3 b) { return new float3(a + b.x, a + b.y, a + b.z); }
        public static float3 operator -(float3 a, float3 b) { return new float3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static float3 operator -(float3 a, float b) { return new float3(a.x - b, a.y - b, a.z - b); }
        public static float3 operator -(float a, float3 b) { return new float3(a - b.x, a - b.y, a - b.z); }
        public static float3 operator *(float3 a, float3 b) { return new float3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static float3 operator *(float3 a, float b) { return new float3(a.x * b, a.y * b, a.z * b); }
        public static float3 operator *(float a, float3 b) { return new float3(a * b.x, a * b.y, a * b.z); }
        public static float3 operator /(float3 a, float3 b) { return new float3(a.x / b.x, a.y / b.y, a.z / b.z); }
        public static float3 operator /(float3 a, float b) { return new float3(a.x / b, a.y / b, a.z / b); }
        public static float3 operator /(float a, float3 b) { return new float3(a / b.x, a / b.y, a / b.z); }
        public static float3 operator -(float3 a) { return new float3(-a.x, -a.y, -a.z); }

        public static bool3 operator <(float3 a, float3 b) { return new bool3(a.x < b.x, a.y < b.y, a.z < b.z); }
        public static bool3 operator >(float3 a, float3 b) { return new bool3(a.x > b.x, a.y > b.y, a.z > b.z); }
        public static bool3 operator ==(float3 a, float3 b) { return new bool3(a.x == b.x, a.y == b.y, a.z == b.z); }
        public static bool3 operator !=(float3 a, float3 b) { return new bool3(a.x != b.x, a.y != b.y, a.z != b.z); }

        public bool Equals(float3 rhs) { return x == rhs.x && y == rhs.y && z == rhs.z; }
        public override bool Equals(object o) { return o is float3 v && Equals(v); }
        public override int GetHashCode() { return (x.GetHashCode() * 397 ^ y.GetHashCode()) * 397 ^ z.GetHashCode(); }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "float3(" + x.ToString(c) + "f, " + y.ToString(c) + "f, " + z.ToString(c) + "f)";
        }
    }
}
