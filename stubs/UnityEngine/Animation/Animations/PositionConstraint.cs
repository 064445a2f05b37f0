// Stands in for the Unity engine (UnityEngine.Animations.PositionConstraint, ConstraintSource): a constraint's
// sources and settings are kept; the constraint is not solved, so the transform is not moved.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        Transform m_SourceTransform;
        float m_Weight;

        public Transform sourceTransform
        {
            get { return m_SourceTransform; }
            set { m_SourceTransform = value; }
        }

        public float weight
        {
            get { return m_Weight; }
            set { m_Weight = value; }
        }
    }

    public sealed class PositionConstraint : Behaviour
    {
        readonly List<ConstraintSource> m_Sources = new List<ConstraintSource>();

        public Vector3 translationOffset { get; set; }
        public bool locked { get; set; }
        public bool constraintActive { get; set; }

        public int AddSource(ConstraintSource source)
        {
            m_Sources.Add(source);
            return m_Sources.Count - 1;
        }
    }
}
