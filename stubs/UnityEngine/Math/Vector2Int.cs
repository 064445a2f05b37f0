// Stands in for the Unity engine (UnityEngine.Vector2Int): a 2D integer vector.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        [SerializeField] private int m_X;
        [SerializeField] private int m_Y;

        public Vector2Int(int x, int y)
        {
            m_X = x;
            m_Y = y;
        }

        public int x { get { return m_X; } set { m_X = value; } }
        public int y { get { return m_Y; } set { m_Y = value; } }

        /// <summary>
        /// Unlike Unity's Vector2Int, this stub has no arithmetic operators or magnitude.
        /// </summary>
        public static implicit operator Vector2(Vector2Int v) { return new Vector2(v.m_X, v.m_Y); }

        public static bool operator ==(Vector2Int lhs, Vector2Int rhs) { return lhs.m_X == rhs.m_X && lhs.m_Y == rhs.m_Y; }
        public static bool operator !=(Vector2Int lhs, Vector2Int rhs) { return !(lhs == rhs); }

        public override bool Equals(object other)
        {
            return other is Vector2Int v && Equals(v);
        }

        public bool Equals(Vector2Int other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            return m_X.GetHashCode() ^ (m_Y.GetHashCode() << 2);
        }

        public override string ToString()
        {
            return "(" + m_X + ", " + m_Y + ")";
        }
    }
}
