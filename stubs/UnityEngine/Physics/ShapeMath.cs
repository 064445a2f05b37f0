// Stands in for the Unity engine: internal geometry shared by the collider stand-ins (bounds, closest points,
// ray tests of the simple shapes). Not part of Unity's API.
namespace UnityEngine
{
    internal static class ShapeMath
    {
        public static Vector3 Min(Vector3 a, Vector3 b)
        {
            return new Vector3(System.Math.Min(a.x, b.x), System.Math.Min(a.y, b.y), System.Math.Min(a.z, b.z));
        }

        public static Vector3 Max(Vector3 a, Vector3 b)
        {
            return new Vector3(System.Math.Max(a.x, b.x), System.Math.Max(a.y, b.y), System.Math.Max(a.z, b.z));
        }

        public static Vector3 Clamp(Vector3 p, Vector3 min, Vector3 max)
        {
            return new Vector3(Clamp(p.x, min.x, max.x), Clamp(p.y, min.y, max.y), Clamp(p.z, min.z, max.z));
        }

        public static float Clamp(float v, float min, float max)
        {
            return v < min ? min : v > max ? max : v;
        }

        public static Bounds FromMinMax(Vector3 min, Vector3 max)
        {
            return new Bounds((min + max) * 0.5f, max - min);
        }

        public static Vector3 ClosestOnBounds(Bounds b, Vector3 p)
        {
            return Clamp(p, b.center - b.extents, b.center + b.extents);
        }

        // World bounds of a local box (centre and size) placed by a transform: the box of its eight corners.
        public static Bounds BoxBounds(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 half = size * 0.5f;
            Vector3 min = Vector3.zero;
            Vector3 max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    (i & 1) == 0 ? -half.x : half.x,
                    (i & 2) == 0 ? -half.y : half.y,
                    (i & 4) == 0 ? -half.z : half.z);
                Vector3 world = t.TransformPoint(center + corner);
                min = i == 0 ? world : Min(min, world);
                max = i == 0 ? world : Max(max, world);
            }
            return FromMinMax(min, max);
        }

        public static float MaxAbs(float a, float b)
        {
            return System.Math.Max(System.Math.Abs(a), System.Math.Abs(b));
        }

        public static float MaxAbs(Vector3 v)
        {
            return System.Math.Max(System.Math.Abs(v.x), MaxAbs(v.y, v.z));
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSq = Vector3.Dot(ab, ab);
            if (lengthSq < 1e-12f)
            {
                return a;
            }
            float t = Clamp(Vector3.Dot(p - a, ab) / lengthSq, 0f, 1f);
            return a + ab * t;
        }

        // The closest point of a ball to p: p itself when inside.
        public static Vector3 ClosestOnBall(Vector3 center, float radius, Vector3 p)
        {
            Vector3 d = p - center;
            float distance = d.magnitude;
            if (distance <= radius || distance < 1e-7f)
            {
                return p;
            }
            return center + d * (radius / distance);
        }

        // First entry of a ray into a ball; a ray starting inside does not hit, as with Unity's ray casts.
        public static bool RayBall(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float distance)
        {
            distance = 0f;
            Vector3 m = origin - center;
            float c = Vector3.Dot(m, m) - radius * radius;
            if (c <= 0f)
            {
                return false;
            }
            float b = Vector3.Dot(m, direction);
            if (b > 0f)
            {
                return false;
            }
            float discriminant = b * b - c;
            if (discriminant < 0f)
            {
                return false;
            }
            distance = -b - (float)System.Math.Sqrt(discriminant);
            return distance >= 0f;
        }

        // Slab test of a ray against an axis-aligned box given by its half size; reports the entry face axis.
        public static bool RayBox(Vector3 origin, Vector3 direction, Vector3 half, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int entryAxis = -1;
            float entrySign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = direction[axis];
                float h = half[axis];
                if (System.Math.Abs(d) < 1e-9f)
                {
                    if (o < -h || o > h)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-h - o) / d;
                float t2 = (h - o) / d;
                float sign = -1f;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                    sign = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    entryAxis = axis;
                    entrySign = sign;
                }
                if (t2 < tMax)
                {
                    tMax = t2;
                }
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (entryAxis < 0 || tMin < 0f)
            {
                // Parallel to every axis, or starting inside the box.
                return false;
            }
            distance = tMin;
            Vector3 n = Vector3.zero;
            n[entryAxis] = entrySign;
            normal = n;
            return true;
        }
    }
}
