// Stands in for the Unity.Mathematics package (bool3): three booleans, the result of component-wise comparisons.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct bool3 : IEquatable<bool3>
    {
        public bool x;
        public bool y;
        public bool z;

        public bool3(bool x, bool y, bool z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool Equals(bool3 rhs) { return x == rhs.x && y == rhs.y && z == rhs.z; }
        public override bool Equals(object o) { return o is bool3 v && Equals(v); }
        public override int GetHashCode() { return (x ? 1 : 0) | (y ? 2 : 0) | (z ? 4 : 0); }
        public override string ToString() { return "bool3(" + x + ", " + y + ", " + z + ")"; }
    }
}
