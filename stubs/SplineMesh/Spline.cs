// Stands in for the SplineMesh package (SplineMesh.Spline, SplineNode): a small working replacement. The spline is a
// chain of cubic Bezier curves through its nodes, in the spline's local space; each node holds its position and the
// position of its outgoing handle (direction), the incoming handle being the mirror of it, and an up vector.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SplineMesh
{
    [Serializable]
    public class SplineNode
    {
        public Vector3 position;
        public Vector3 direction;
        public Vector3 up = Vector3.up;
    }

    public class Spline : MonoBehaviour
    {
        /// <summary>Samples per curve used to measure lengths and to map a distance to a curve time.</summary>
        private const int k_SamplesPerCurve = 32;

        public List<SplineNode> nodes = new List<SplineNode>();

        /// <summary>The length of the whole spline (the sum of its curves' lengths).</summary>
        public float Length
        {
            get
            {
                float length = 0f;
                for (int i = 0; i + 1 < nodes.Count; ++i)
                {
                    length += CurveLength(nodes[i], nodes[i + 1]);
                }
                return length;
            }
        }

        /// <summary>The sample at a distance along the spline, from its first node (clamped to the spline).</summary>
        public CurveSample GetSampleAtDistance(float d)
        {
            if (nodes.Count == 0)
            {
                return new CurveSample(Vector3.zero, Vector3.forward, Vector3.up);
            }
            if (nodes.Count == 1)
            {
                return new CurveSample(nodes[0].position, nodes[0].direction - nodes[0].position, nodes[0].up);
            }
            if (d < 0f)
            {
                d = 0f;
            }
            for (int i = 0; i + 1 < nodes.Count; ++i)
            {
                SplineNode n1 = nodes[i];
                SplineNode n2 = nodes[i + 1];
                float curveLength = CurveLength(n1, n2);
                bool last = i + 2 == nodes.Count;
                if (d <= curveLength || last)
                {
                    return SampleCurve(n1, n2, TimeAtDistance(n1, n2, Mathf.Min(d, curveLength)));
                }
                d -= curveLength;
            }
            return SampleCurve(nodes[nodes.Count - 2], nodes[nodes.Count - 1], 1f);
        }

        private static CurveSample SampleCurve(SplineNode n1, SplineNode n2, float t)
        {
            Vector3 p0 = n1.position;
            Vector3 p1 = n1.direction;
            Vector3 p2 = 2f * n2.position - n2.direction;
            Vector3 p3 = n2.position;
            float u = 1f - t;
            Vector3 location = u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
            Vector3 tangent = 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
            if (tangent.sqrMagnitude < 1e-12f)
            {
                tangent = p3 - p0;
            }
            Vector3 up = Vector3.Lerp(n1.up, n2.up, t);
            return new CurveSample(location, tangent.normalized, up);
        }

        private static float CurveLength(SplineNode n1, SplineNode n2)
        {
            float length = 0f;
            Vector3 previous = n1.position;
            for (int s = 1; s <= k_SamplesPerCurve; ++s)
            {
                Vector3 point = SampleCurve(n1, n2, (float)s / k_SamplesPerCurve).location;
                length += (point - previous).magnitude;
                previous = point;
            }
            return length;
        }

        private static float TimeAtDistance(SplineNode n1, SplineNode n2, float d)
        {
            float travelled = 0f;
            Vector3 previous = n1.position;
            for (int s = 1; s <= k_SamplesPerCurve; ++s)
            {
                float t = (float)s / k_SamplesPerCurve;
                Vector3 point = SampleCurve(n1, n2, t).location;
                float step = (point - previous).magnitude;
                if (travelled + step >= d && step > 0f)
                {
                    return t - (1f - (d - travelled) / step) / k_SamplesPerCurve;
                }
                travelled += step;
                previous = point;
            }
            return 1f;
        }
    }
}
