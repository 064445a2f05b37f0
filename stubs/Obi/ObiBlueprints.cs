// Stands in for Obi 6's blueprints (Obi.ObiActorBlueprint, ObiRopeBlueprintBase, ObiRopeBlueprint, ObiPath,
// ObiParticleGroup): a rope blueprint is generated from its path, a chain of cubic Bezier segments through control
// points (each with in and out tangent vectors); particles are spaced along it by the thickness and resolution (about
// resolution / (2 thickness) per unit of length), and each control point gets a particle group named after it.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
    public class ObiParticleGroup : ScriptableObject
    {
        public List<int> particleIndices = new List<int>();
    }

    public abstract class ObiActorBlueprint : ScriptableObject
    {
        /// <summary>Particle positions, in the actor's space.</summary>
        public Vector3[] positions = new Vector3[0];
        public float[] invMasses = new float[0];
        public List<ObiParticleGroup> groups = new List<ObiParticleGroup>();

        [SerializeField]
        protected int m_ActiveParticleCount;

        internal int particleCount
        {
            get { return positions != null ? positions.Length : 0; }
        }

        public int activeParticleCount
        {
            get { return m_ActiveParticleCount; }
        }

        /// <summary>Generates the particles (a coroutine: yield it, or run GenerateImmediate).</summary>
        public IEnumerator Generate()
        {
            return Initialize();
        }

        public void GenerateImmediate()
        {
            IEnumerator generation = Generate();
            while (generation.MoveNext())
            {
            }
        }

        protected abstract IEnumerator Initialize();
    }

    public abstract class ObiRopeBlueprintBase : ObiActorBlueprint
    {
        public ObiPath path = new ObiPath();
        public float thickness = 0.1f;
        public float resolution = 1f;
    }

    public class ObiRopeBlueprint : ObiRopeBlueprintBase
    {
        /// <summary>Samples per path segment used to measure it.</summary>
        private const int k_SamplesPerSegment = 32;

        protected override IEnumerator Initialize()
        {
            int points = path.ControlPointCount;
            groups.Clear();
            List<Vector3> particles = new List<Vector3>();
            List<float> masses = new List<float>();
            float spacing = Mathf.Max(1e-4f, 2f * thickness / Mathf.Max(1e-4f, resolution));
            for (int segment = 0; segment + 1 < points || (segment == 0 && points == 1); ++segment)
            {
                AddGroup(segment, particles.Count);
                particles.Add(path.Position(segment));
                masses.Add(path.InvMass(segment));
                if (points == 1)
                {
                    break;
                }
                float length = 0f;
                Vector3 previous = path.Evaluate(segment, 0f);
                for (int s = 1; s <= k_SamplesPerSegment; ++s)
                {
                    Vector3 point = path.Evaluate(segment, (float)s / k_SamplesPerSegment);
                    length += (point - previous).magnitude;
                    previous = point;
                }
                int between = Mathf.Max(0, (int)System.Math.Ceiling(length / spacing) - 1);
                for (int i = 1; i <= between; ++i)
                {
                    float t = (float)i / (between + 1);
                    particles.Add(path.Evaluate(segment, t));
                    masses.Add(Mathf.Lerp(path.InvMass(segment), path.InvMass(segment + 1), t));
                }
                yield return null;
            }
            if (points > 1)
            {
                AddGroup(points - 1, particles.Count);
                particles.Add(path.Position(points - 1));
                masses.Add(path.InvMass(points - 1));
            }
            positions = particles.ToArray();
            invMasses = masses.ToArray();
            m_ActiveParticleCount = positions.Length;
        }

        private void AddGroup(int controlPoint, int particleIndex)
        {
            ObiParticleGroup group = CreateInstance<ObiParticleGroup>();
            group.name = path.Name(controlPoint);
            group.particleIndices.Add(particleIndex);
            groups.Add(group);
        }
    }

    /// <summary>The control points a rope blueprint is generated from.</summary>
    [System.Serializable]
    public class ObiPath
    {
        [System.Serializable]
        private struct ControlPoint
        {
            public Vector3 position;
            public Vector3 inTangent;
            public Vector3 outTangent;
            public float mass;
            public string name;
        }

        [SerializeField]
        private List<ControlPoint> m_Points = new List<ControlPoint>();

        internal int ControlPointCount
        {
            get { return m_Points.Count; }
        }

        public void Clear()
        {
            m_Points.Clear();
        }

        /// <summary>
        /// Normal, rotational mass, thickness, phase and color are dropped here, while Obi's path
        /// keeps each of them per control point and the blueprint passes them to its particles.
        /// </summary>
        public void AddControlPoint(Vector3 position, Vector3 inTangentVector, Vector3 outTangentVector, Vector3 normal, float mass, float rotationalMass, float thickness, int phase, Color color, string name)
        {
            InsertControlPoint(m_Points.Count, position, inTangentVector, outTangentVector, normal, mass, rotationalMass, thickness, phase, color, name);
        }

        public void InsertControlPoint(int index, Vector3 position, Vector3 inTangentVector, Vector3 outTangentVector, Vector3 normal, float mass, float rotationalMass, float thickness, int phase, Color color, string name)
        {
            ControlPoint point = new ControlPoint();
            point.position = position;
            point.inTangent = inTangentVector;
            point.outTangent = outTangentVector;
            point.mass = mass;
            point.name = name;
            m_Points.Insert(Mathf.Clamp(index, 0, m_Points.Count), point);
        }

        /// <summary>Sends the pending change notifications (the stand-in has no listeners).</summary>
        public void FlushEvents()
        {
        }

        internal Vector3 Position(int index)
        {
            return m_Points[index].position;
        }

        internal string Name(int index)
        {
            return m_Points[index].name;
        }

        internal float InvMass(int index)
        {
            float mass = m_Points[index].mass;
            return mass > 0f ? 1f / mass : 0f;
        }

        /// <summary>A point on the segment from control point i to i + 1, at t (0..1).</summary>
        internal Vector3 Evaluate(int i, float t)
        {
            Vector3 p0 = m_Points[i].position;
            Vector3 p3 = m_Points[i + 1].position;
            Vector3 p1 = p0 + m_Points[i].outTangent;
            Vector3 p2 = p3 + m_Points[i + 1].inTangent;
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }
    }
}
