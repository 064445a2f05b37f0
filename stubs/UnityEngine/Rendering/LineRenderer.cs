// Stands in for the Unity engine (UnityEngine.LineRenderer, TrailRenderer): nothing is drawn; the line's positions,
// widths and colours are kept and read back.
using System;

namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2] { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f) };

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);

        /// <summary>Growing keeps the existing positions and adds zero ones.</summary>
        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero;
        }

        /// <summary>Sets as many positions as fit in positionCount, as Unity does.</summary>
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        /// <summary>How long, in seconds, the tail of the trail lasts.</summary>
        public float time { get; set; } = 5f;
    }
}
