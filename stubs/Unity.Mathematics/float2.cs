// Stands in for the Unity.Mathematics package (float2): a 2-component float vector, component-wise operators.
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2 : IEquatable<float2>
    {
        public float x;
        public float y;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float2(float v)
        {
            x = v;
            y = v;
        }

        public static implicit operator float2(float v) { return new float2(v, v); }
        public static implicit operator float2(UnityEngine.Vector2 v) { return new float2(v.x, v.y); }
        public static implicit operator UnityEngine.Vector2(float2 v) { return new UnityEngine.Vector2(v.x, v.y); }

        public static float2 operator +(float2 a, float2 b) { return new float2(a.x + b.x, a.y + b.y); }
        public static float2 operator +(float2 a, float b) { return new float2(a.x + b, a.y + b); }
        public static float2 operator +(float a, float2 b) { return new float2(a + b.x, a + b.y); }
        public static float2 operator -(float2 a, float2 b) { return new float2(a.x - b.x, a.y - b.y); }
        public static float2 operator -(float2 a, float b) { return new float2(a.x - b, a.y - b); }
        public static float2 operator -(float a, float2 b) { return new float2(a - b.x, a - b.y); }
        public static float2 operator *(float2 a, float2 b) { return new float2(a.x * b.x, a.y * b.y); }
        public static float2 operator *(float2 a, float b) { return new float2(a.x * b, a.y * b); }
        public static float2 operator *(float a, float2 b) { return new float2(a * b.x, a * b.y); }
        public static float2 operator /(float2 a, float2 b) { return new float2(a.x / b.x, a.y / b.y); }
        public static float2 operator /(float2 a, float b) { return new float2(a.x / b, a.y / b); }
        public static float2 operator /(float a, float2 b) { return new float2(a / b.x, a / b.y); }
        public static float2 operator -(float2 a) { return new float2(-a.x, -a.y); }

        public bool Equals(float2 rhs) { return x == rhs.x && y == rhs.y; }
        public override bool Equals(object o) { return o is float2 v && Equals(v); }
        public override int GetHashCode() { return x.GetHashCode() * 397 ^ y.GetHashCode(); }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "float2(" + x.ToString(c) + "f, " + y.ToString(c) + "f)";
        }
    }
}
