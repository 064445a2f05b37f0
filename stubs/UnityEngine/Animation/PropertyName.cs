// Stands in for the Unity engine (UnityEngine.PropertyName): a name kept as its hash, so two names made from the same
// string are equal.
using System;

namespace UnityEngine
{
    public struct PropertyName : IEquatable<PropertyName>
    {
        readonly int m_Id;

        public PropertyName(string name)
        {
            m_Id = AnimatorHash.Crc32(name);
        }

        public bool Equals(PropertyName other)
        {
            return m_Id == other.m_Id;
        }

        public override bool Equals(object other)
        {
            return other is PropertyName && Equals((PropertyName)other);
        }

        public override int GetHashCode()
        {
            return m_Id;
        }

        public static implicit operator PropertyName(string name)
        {
            return new PropertyName(name);
        }
    }
}
