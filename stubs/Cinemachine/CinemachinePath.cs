// Stands in for Cinemachine 2's paths (Cinemachine.CinemachinePathBase, CinemachineSmoothPath): a path through
// waypoints in the path's transform space. Positions along it are given in path units (waypoint index plus the
// fraction to the next waypoint), in distance, or normalized (0..1 by distance). The smooth path is a chain of cubic
// Bezier segments, one per pair of waypoints, with Catmull-Rom tangents, so it passes through every waypoint.
using System;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits
        {
            PathUnits,
            Distance,
            Normalized,
        }

        /// <summary>Samples per segment of the distance table.</summary>
        private const int k_Resolution = 20;

        private float[] m_DistanceTable;

        private const float MinPos = 0f;

        public abstract float MaxPos { get; }

        protected abstract bool Looped { get; }

        /// <summary>The length of the path (as measured on the distance table).</summary>
        public float PathLength
        {
            get
            {
                float[] table = DistanceTable();
                return table[table.Length - 1];
            }
        }

        public Vector3 EvaluatePositionAtUnit(float pos, PositionUnits units)
        {
            return transform.TransformPoint(EvaluateLocalPosition(ToNativePathUnits(pos, units)));
        }

        public Vector3 EvaluateTangentAtUnit(float pos, PositionUnits units)
        {
            return transform.TransformDirection(EvaluateLocalTangent(ToNativePathUnits(pos, units)));
        }

        public Quaternion EvaluateOrientationAtUnit(float pos, PositionUnits units)
        {
            float native = ToNativePathUnits(pos, units);
            Vector3 tangent = EvaluateLocalTangent(native);
            Quaternion local = tangent.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(tangent, Vector3.up) : Quaternion.identity;
            local = local * Quaternion.AngleAxis(EvaluateLocalRoll(native), Vector3.forward);
            return transform.rotation * local;
        }

        /// <summary>
        /// The path position (in path units) closest to a world point, searching searchRadius segments either side
        /// of startSegment (all segments if searchRadius is negative), stepsPerSegment samples per segment.
        /// </summary>
        public float FindClosestPoint(Vector3 p, int startSegment, int searchRadius, int stepsPerSegment)
        {
            float start = MinPos;
            float end = MaxPos;
            if (searchRadius >= 0)
            {
                start = Mathf.Max(MinPos, startSegment - searchRadius);
                end = Mathf.Min(MaxPos, startSegment + searchRadius + 1);
            }
            int steps = Mathf.Max(1, (int)((end - start) * Mathf.Max(1, stepsPerSegment)));
            float best = start;
            float bestDistance = float.MaxValue;
            for (int i = 0; i <= steps; ++i)
            {
                float pos = start + (end - start) * i / steps;
                float distance = (EvaluatePositionAtUnit(pos, PositionUnits.PathUnits) - p).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = pos;
                }
            }
            float step = (end - start) / steps;
            for (int refine = 0; refine < 8; ++refine)
            {
                step *= 0.5f;
                foreach (float candidate in new float[] { best - step, best + step })
                {
                    float pos = Mathf.Clamp(candidate, start, end);
                    float distance = (EvaluatePositionAtUnit(pos, PositionUnits.PathUnits) - p).sqrMagnitude;
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        best = pos;
                    }
                }
            }
            return best;
        }

        /// <summary>Clamps a path-unit position to the path, or wraps it when the path is looped.</summary>
        protected float StandardizePos(float pos)
        {
            if (Looped && MaxPos > 0f)
            {
                pos %= MaxPos;
                return pos < 0f ? pos + MaxPos : pos;
            }
            return Mathf.Clamp(pos, MinPos, MaxPos);
        }

        private float ToNativePathUnits(float pos, PositionUnits units)
        {
            switch (units)
            {
                case PositionUnits.Distance:
                    return PathUnitsAtDistance(pos);
                case PositionUnits.Normalized:
                    return PathUnitsAtDistance(pos * PathLength);
                default:
                    return StandardizePos(pos);
            }
        }

        protected abstract Vector3 EvaluateLocalPosition(float pos);

        protected abstract Vector3 EvaluateLocalTangent(float pos);

        protected abstract float EvaluateLocalRoll(float pos);

        /// <summary>Call when the waypoints change, so that distances are measured again.</summary>
        protected void InvalidateDistanceCache()
        {
            m_DistanceTable = null;
        }

        private float PathUnitsAtDistance(float distance)
        {
            float[] table = DistanceTable();
            float length = table[table.Length - 1];
            if (length <= 0f)
            {
                return MinPos;
            }
            if (Looped)
            {
                distance %= length;
                if (distance < 0f)
                {
                    distance += length;
                }
            }
            distance = Mathf.Clamp(distance, 0f, length);
            int index = Array.BinarySearch(table, distance);
            if (index >= 0)
            {
                return (float)index / k_Resolution;
            }
            index = ~index;
            float d0 = table[index - 1];
            float d1 = table[index];
            float fraction = d1 > d0 ? (distance - d0) / (d1 - d0) : 0f;
            return (index - 1 + fraction) / k_Resolution;
        }

        private float[] DistanceTable()
        {
            if (m_DistanceTable == null)
            {
                int samples = Mathf.Max(1, (int)(MaxPos * k_Resolution));
                float[] table = new float[samples + 1];
                Vector3 previous = EvaluateLocalPosition(0f);
                for (int i = 1; i <= samples; ++i)
                {
                    Vector3 point = EvaluateLocalPosition((float)i / k_Resolution);
                    table[i] = table[i - 1] + Vector3.Scale(point - previous, transform.lossyScale).magnitude;
                    previous = point;
                }
                m_DistanceTable = table;
            }
            return m_DistanceTable;
        }
    }

    public class CinemachineSmoothPath : CinemachinePathBase
    {
        [Serializable]
        public struct Waypoint
        {
            public Vector3 position;
            public float roll;
        }

        public bool m_Looped;
        public Waypoint[] m_Waypoints = new Waypoint[0];

        public override float MaxPos
        {
            get
            {
                int count = m_Waypoints.Length;
                return count < 2 ? 0f : (m_Looped ? count : count - 1);
            }
        }

        protected override bool Looped
        {
            get { return m_Looped; }
        }

        protected override Vector3 EvaluateLocalPosition(float pos)
        {
            if (m_Waypoints.Length == 0)
            {
                return Vector3.zero;
            }
            int segment;
            float t;
            Vector3 p0, p1, p2, p3;
            if (!Segment(pos, out segment, out t, out p0, out p1, out p2, out p3))
            {
                return m_Waypoints[0].position;
            }
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        protected override Vector3 EvaluateLocalTangent(float pos)
        {
            int segment;
            float t;
            Vector3 p0, p1, p2, p3;
            if (!Segment(pos, out segment, out t, out p0, out p1, out p2, out p3))
            {
                return Vector3.forward;
            }
            float u = 1f - t;
            return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }

        protected override float EvaluateLocalRoll(float pos)
        {
            int segment;
            float t;
            Vector3 p0, p1, p2, p3;
            if (!Segment(pos, out segment, out t, out p0, out p1, out p2, out p3))
            {
                return m_Waypoints.Length > 0 ? m_Waypoints[0].roll : 0f;
            }
            return Mathf.Lerp(m_Waypoints[segment].roll, m_Waypoints[Index(segment + 1)].roll, t);
        }

        private void OnValidate()
        {
            InvalidateDistanceCache();
        }

        private int Index(int i)
        {
            int count = m_Waypoints.Length;
            if (m_Looped)
            {
                return ((i % count) + count) % count;
            }
            return Mathf.Clamp(i, 0, count - 1);
        }

        /// <summary>The Bezier segment holding a path position: its index, the fraction along it and its four control points.</summary>
        private bool Segment(float pos, out int segment, out float t, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            segment = 0;
            t = 0f;
            p0 = p1 = p2 = p3 = Vector3.zero;
            if (m_Waypoints.Length < 2)
            {
                return false;
            }
            pos = StandardizePos(pos);
            segment = Mathf.Min((int)pos, (int)MaxPos - 1);
            t = pos - segment;
            Vector3 before = m_Waypoints[Index(segment - 1)].position;
            p0 = m_Waypoints[Index(segment)].position;
            p3 = m_Waypoints[Index(segment + 1)].position;
            Vector3 after = m_Waypoints[Index(segment + 2)].position;
            // Cinemachine's smooth path solves for control points that keep curvature continuous
            // across waypoints; these neighbour-difference points do not, so positions between
            // waypoints differ from it.
            p1 = p0 + (p3 - before) / 6f;
            p2 = p3 - (after - p0) / 6f;
            return true;
        }
    }
}
