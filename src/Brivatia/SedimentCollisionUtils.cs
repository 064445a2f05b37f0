using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Collision helpers for sediment: which colliders belong to puddles, and the triangle tests the
    /// puddle surface casts are made of.
    /// </summary>
    public static class SedimentCollisionUtils
    {
        /// <summary>
        /// True for the frozen-sediment collider of a puddle (the one a puddle names as its own).
        /// </summary>
        public static bool IsSedimentPuddleCollider(Collider collider)
        {
            if (!collider)
            {
                return false;
            }
            var puddle = collider.GetComponentInParent<SedimentPuddle>();
            return puddle && puddle.collider == collider;
        }

        /// <summary>
        /// Ray against a triangle (both faces): the distance along the normalised direction and the
        /// triangle's unit normal.
        /// </summary>
        internal static bool RayTriangle(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, Vector3 c, out float distance, out Vector3 normal)
        {
            distance = 0f;
            var edge1 = b - a;
            var edge2 = c - a;
            normal = Vector3.Cross(edge1, edge2).normalized;
            var p = Vector3.Cross(direction, edge2);
            var determinant = Vector3.Dot(edge1, p);
            if (Mathf.Abs(determinant) < 1e-8f)
            {
                return false;
            }
            var inverse = 1f / determinant;
            var toOrigin = origin - a;
            var u = Vector3.Dot(toOrigin, p) * inverse;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            var q = Vector3.Cross(toOrigin, edge1);
            var v = Vector3.Dot(direction, q) * inverse;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            distance = Vector3.Dot(edge2, q) * inverse;
            return distance >= 0f;
        }

        /// <summary>
        /// Squared distance between a segment and a triangle: zero when the segment passes through
        /// it, else the least of the end points' distances to the triangle and the segment's
        /// distances to the three edges.
        /// </summary>
        internal static float SegmentTriangleDistanceSq(Vector3 start, Vector3 end, Vector3 a, Vector3 b, Vector3 c)
        {
            var segment = end - start;
            var length = segment.magnitude;
            if (length > 0f && RayTriangle(start, segment / length, a, b, c, out var distance, out _) && distance <= length)
            {
                return 0f;
            }
            var best = (ClosestPointOnTriangle(start, a, b, c) - start).sqrMagnitude;
            best = Mathf.Min(best, (ClosestPointOnTriangle(end, a, b, c) - end).sqrMagnitude);
            best = Mathf.Min(best, SegmentSegmentDistanceSq(start, end, a, b));
            best = Mathf.Min(best, SegmentSegmentDistanceSq(start, end, b, c));
            best = Mathf.Min(best, SegmentSegmentDistanceSq(start, end, c, a));
            return best;
        }

        /// <summary>
        /// The point of triangle abc nearest to p, found from the region of the triangle p projects
        /// into (a vertex, an edge or the face).
        /// </summary>
        internal static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            var ab = b - a;
            var ac = c - a;
            var ap = p - a;
            var d1 = Vector3.Dot(ab, ap);
            var d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;

            var bp = p - b;
            var d3 = Vector3.Dot(ab, bp);
            var d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;

            var vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                return a + ab * (d1 / (d1 - d3));
            }

            var cp = p - c;
            var d5 = Vector3.Dot(ab, cp);
            var d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;

            var vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                return a + ac * (d2 / (d2 - d6));
            }

            var va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
            {
                return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }

            var denominator = 1f / (va + vb + vc);
            return a + ab * (vb * denominator) + ac * (vc * denominator);
        }

        /// <summary>
        /// Squared distance between segments p1-q1 and p2-q2.
        /// </summary>
        internal static float SegmentSegmentDistanceSq(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            var d1 = q1 - p1;
            var d2 = q2 - p2;
            var r = p1 - p2;
            var a = d1.sqrMagnitude;
            var e = d2.sqrMagnitude;
            var f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f)
            {
                return r.sqrMagnitude;
            }
            if (a <= 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                var c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    var b = Vector3.Dot(d1, d2);
                    var denominator = a * e - b * b;
                    s = denominator != 0f ? Mathf.Clamp01((b * f - c * e) / denominator) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            var closest1 = p1 + d1 * s;
            var closest2 = p2 + d2 * t;
            return (closest1 - closest2).sqrMagnitude;
        }
    }
}
