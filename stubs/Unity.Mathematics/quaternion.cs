// Stands in for the Unity.Mathematics package (quaternion): a rotation stored as a float4 (x, y, z, w), angles in
// radians, implicit conversions to and from UnityEngine.Quaternion.
#pragma warning disable CS8981 // the package's type names are lower-case
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w)
        {
            value = new float4(x, y, z, w);
        }

        public quaternion(float4 value)
        {
            this.value = value;
        }

        public static implicit operator quaternion(UnityEngine.Quaternion q) { return new quaternion(q.x, q.y, q.z, q.w); }
        public static implicit operator UnityEngine.Quaternion(quaternion q) { return new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w); }

        /// Rotation of 'angle' radians about 'axis' (expected to be of unit length).
        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = MathF.Sin(0.5f * angle);
            float c = MathF.Cos(0.5f * angle);
            return new quaternion(new float4(axis * s, c));
        }

        /// Angles in radians applied z first, then x, then y (the default ZXY order).
        public static quaternion Euler(float x, float y, float z)
        {
            return math.mul(AxisAngle(new float3(0f, 1f, 0f), y), math.mul(AxisAngle(new float3(1f, 0f, 0f), x), AxisAngle(new float3(0f, 0f, 1f), z)));
        }

        /// Angles in radians applied x first, then y, then z.
        public static quaternion EulerXYZ(float3 xyz)
        {
            return math.mul(AxisAngle(new float3(0f, 0f, 1f), xyz.z), math.mul(AxisAngle(new float3(0f, 1f, 0f), xyz.y), AxisAngle(new float3(1f, 0f, 0f), xyz.x)));
        }

        /// Rotation turning +Z to 'forward' and +Y as near to 'up' as possible; a zero forward, or an up
        /// parallel to it, gives identity.
        public static quaternion LookRotation(float3 forward, float3 up)
        {
            float3 f = math.normalize(forward);
            float3 r = math.cross(up, f);
            float rl = math.length(r);
            if (!(math.length(forward) > 0f) || !(rl > 1e-9f))
            {
                return identity;
            }
            r = r / rl;
            float3 u = math.cross(f, r);
            return UnityEngine.Quaternion.FromAxes(r, u, f);
        }

        public bool Equals(quaternion x) { return value.Equals(x.value); }
        public override bool Equals(object o) { return o is quaternion q && Equals(q); }
        public override int GetHashCode() { return value.GetHashCode(); }

        public override string ToString()
        {
            System.Globalization.CultureInfo c = System.Globalization.CultureInfo.InvariantCulture;
            return "quaternion(" + value.x.ToString(c) + "f, " + value.y.ToString(c) + "f, " + value.z.ToString(c) + "f, " + value.w.ToString(c) + "f)";
        }
    }
}
