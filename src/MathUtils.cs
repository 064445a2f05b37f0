using UnityEngine;

/// <summary>
/// Maths helpers: ground-plane vector tests, angle and range mapping, 2D polygon tests, closest
/// points on primitives and ray tests against them.
/// </summary>
public static class MathUtils
{
    #region Scalars

    /// <summary>
    /// A fast approximation of Mathf.Sin (within about 0.001), for wobbles and pulses.
    /// </summary>
    public static float CheapSin(float x)
    {
        x = Mathf.Repeat(x + Mathf.PI, Mathf.PI * 2f) - Mathf.PI;
        const float b = 4f / Mathf.PI;
        const float c = -4f / (Mathf.PI * Mathf.PI);
        float y = b * x + c * x * Mathf.Abs(x);
        return 0.225f * (y * Mathf.Abs(y) - y) + y;
    }

    /// <summary>
    /// index wrapped into 0..length-1, also for negative indices.
    /// </summary>
    public static int Repeat(int index, int length)
    {
        if (length <= 0)
        {
            return 0;
        }
        int result = index % length;
        return result < 0 ? result + length : result;
    }

    /// <summary>
    /// -1, 0 or 1 by the sign of value (0 for exactly 0).
    /// </summary>
    public static float SignOrZero(float value)
    {
        return value > 0f ? 1f : (value < 0f ? -1f : 0f);
    }

    /// <summary>
    /// Maps value from fromMin..fromMax onto toMin..toMax without clamping.
    /// </summary>
    public static float Remap(this float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        if (fromMin == fromMax)
        {
            return toMin;
        }
        return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
    }

    /// <summary>
    /// Remap, with the result kept within toMin..toMax.
    /// </summary>
    public static float RemapClamped(float value, float fromMin, float fromMax, float toMin, float toMax)
    {
        if (fromMin == fromMax)
        {
            return toMin;
        }
        float t = Mathf.Clamp01((value - fromMin) / (fromMax - fromMin));
        return toMin + t * (toMax - toMin);
    }

    /// <summary>
    /// Wraps angle into min..min+360, then keeps it within min..max, going to whichever limit is
    /// nearer around the circle when it falls outside.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        float wrapped = min + Mathf.Repeat(angle - min, 360f);
        if (wrapped <= max)
        {
            return wrapped;
        }
        float pastMax = wrapped - max;
        float beforeMin = min + 360f - wrapped;
        return beforeMin < pastMax ? min : max;
    }

    #endregion

    #region Ground plane

    /// <summary>
    /// The dot product of the X and Z parts (the vectors are not renormalised).
    /// </summary>
    public static float Vec3DotIgnoreY(Vector3 a, Vector3 b)
    {
        return a.x * b.x + a.z * b.z;
    }

    /// <summary>
    /// The distance between a and b on the ground plane.
    /// </summary>
    public static float Vec3DistanceIgnoreY(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }

    /// <summary>
    /// The unsigned angle in degrees between the two vectors flattened onto the ground plane.
    /// </summary>
    public static float AngleIgnoreY(Vector3 a, Vector3 b)
    {
        a.y = 0f;
        b.y = 0f;
        return Vector3.Angle(a, b);
    }

    /// <summary>
    /// True when vector, on the ground plane, lies within the arc from minDirection to
    /// maxDirection (the arc under 180 degrees).
    /// </summary>
    public static bool VectorInsideDirectionVectorsIgnoreY(Vector3 minDirection, Vector3 maxDirection, Vector3 vector)
    {
        minDirection.y = 0f;
        maxDirection.y = 0f;
        vector.y = 0f;
        if (vector.sqrMagnitude == 0f)
        {
            return false;
        }
        float arc = Vector3.Angle(minDirection, maxDirection);
        return Vector3.Angle(minDirection, vector) + Vector3.Angle(vector, maxDirection) <= arc + 0.01f;
    }

    /// <summary>
    /// True when a and b are no further apart than tolerance.
    /// </summary>
    public static bool VectorDifferenceCompare(Vector3 a, Vector3 b, float tolerance)
    {
        return (a - b).sqrMagnitude <= tolerance * tolerance;
    }

    /// <summary>
    /// Keeps target within a yaw arc around origin: limits.x degrees to the left and limits.y to
    /// the right of the rotation's forward, turning it about the rotation's up when outside.
    /// allowedTarget gets the result.
    /// </summary>
    public static void LimitToArc(Vector3 origin, Quaternion rotation, Vector2 limits, Vector3 target, ref Vector3 allowedTarget)
    {
        Vector3 local = Quaternion.Inverse(rotation) * (target - origin);
        float yaw = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
        float clampedYaw = Mathf.Clamp(yaw, -limits.x, limits.y);
        if (clampedYaw != yaw)
        {
            local = Quaternion.AngleAxis(clampedYaw - yaw, Vector3.up) * local;
        }
        allowedTarget = origin + rotation * local;
    }

    /// <summary>
    /// A rotation facing the direction, with world up; identity for a zero direction.
    /// </summary>
    public static Quaternion CalcFacingRotation(Vector3 direction)
    {
        if (direction.sqrMagnitude == 0f)
        {
            return Quaternion.identity;
        }
        return Quaternion.LookRotation(direction);
    }

    /// <summary>
    /// The rotation scaled by power: the same axis, the angle (taken the short way) times power.
    /// </summary>
    public static Quaternion Pow(Quaternion rotation, float power)
    {
        rotation.ToAngleAxis(out float angle, out Vector3 axis);
        if (angle > 180f)
        {
            angle -= 360f;
        }
        if (float.IsNaN(axis.x) || axis.sqrMagnitude == 0f)
        {
            return Quaternion.identity;
        }
        return Quaternion.AngleAxis(angle * power, axis);
    }

    #endregion

    #region Lines and 2D polygons

    /// <summary>
    /// The point of the segment a-b nearest to point.
    /// </summary>
    public static Vector3 ClosestPointOnLine(Vector3 a, Vector3 b, Vector3 point)
    {
        Vector3 ab = b - a;
        float lengthSqr = ab.sqrMagnitude;
        if (lengthSqr == 0f)
        {
            return a;
        }
        return a + ab * Mathf.Clamp01(Vector3.Dot(point - a, ab) / lengthSqr);
    }

    /// <summary>
    /// How far along the segment a-b the point nearest to point lies, 0 at a to 1 at b.
    /// </summary>
    public static float PositionOnLine(this Vector3 a, Vector3 b, Vector3 point)
    {
        Vector3 ab = b - a;
        float lengthSqr = ab.sqrMagnitude;
        if (lengthSqr == 0f)
        {
            return 0f;
        }
        return Mathf.Clamp01(Vector3.Dot(point - a, ab) / lengthSqr);
    }

    /// <summary>
    /// True when the corner at current, of a polygon wound counter-clockwise (X right, Z up), has
    /// an interior angle over 180 degrees.
    /// </summary>
    public static bool IsAngleReflex(Vector2 previous, Vector2 current, Vector2 next)
    {
        return Cross(current - previous, next - current) < 0f;
    }

    /// <summary>
    /// True when point lies strictly inside the triangle a, b, c (either winding); points on its
    /// edges or corners are outside.
    /// </summary>
    public static bool IsPointInTriangle(Vector2 point, Vector2 a, Vector2 b, Vector2 c)
    {
        float d1 = Cross(b - a, point - a);
        float d2 = Cross(c - b, point - b);
        float d3 = Cross(a - c, point - c);
        return (d1 > 0f && d2 > 0f && d3 > 0f) || (d1 < 0f && d2 < 0f && d3 < 0f);
    }

    static float Cross(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    #endregion

    #region Primitives

    /// <summary>
    /// The point of a cylinder (centred on centre, axis up, full height and radius) nearest to
    /// position; a position inside is returned as is.
    /// </summary>
    public static Vector3 GetClosestPointOnSurfaceCylinder(Vector3 position, Vector3 centre, Vector3 up, float height, float radius)
    {
        Vector3 axis = up.sqrMagnitude > 0f ? up.normalized : Vector3.up;
        Vector3 offset = position - centre;
        float along = Mathf.Clamp(Vector3.Dot(offset, axis), -height * 0.5f, height * 0.5f);
        Vector3 radial = offset - axis * Vector3.Dot(offset, axis);
        if (radial.magnitude > radius)
        {
            radial = radial.normalized * radius;
        }
        return centre + axis * along + radial;
    }

    /// <summary>
    /// The point of a box (centre, full size, rotation) nearest to position; a position inside is
    /// returned as is.
    /// </summary>
    public static Vector3 GetClosestPointOnSurfaceCuboid(Vector3 position, Vector3 centre, Vector3 size, Quaternion rotation)
    {
        Vector3 local = Quaternion.Inverse(rotation) * (position - centre);
        Vector3 half = size * 0.5f;
        local.x = Mathf.Clamp(local.x, -Mathf.Abs(half.x), Mathf.Abs(half.x));
        local.y = Mathf.Clamp(local.y, -Mathf.Abs(half.y), Mathf.Abs(half.y));
        local.z = Mathf.Clamp(local.z, -Mathf.Abs(half.z), Mathf.Abs(half.z));
        return centre + rotation * local;
    }

    /// <summary>
    /// Like GetClosestPointOnSurfaceCuboid but only the box's horizontal (local X and Z) extent
    /// limits the position; its height along the box's up is kept, so the box acts as a wall.
    /// </summary>
    public static Vector3 GetClosestPointClampedToSurfaceCuboid(Vector3 position, Vector3 centre, Vector3 size, Quaternion rotation)
    {
        Vector3 local = Quaternion.Inverse(rotation) * (position - centre);
        Vector3 half = size * 0.5f;
        local.x = Mathf.Clamp(local.x, -Mathf.Abs(half.x), Mathf.Abs(half.x));
        local.z = Mathf.Clamp(local.z, -Mathf.Abs(half.z), Mathf.Abs(half.z));
        return centre + rotation * local;
    }

    /// <summary>
    /// Number of times the ray (forward of its origin) meets the sphere's surface: 0, 1 (origin
    /// inside) or 2. distance gets the first such hit.
    /// </summary>
    public static int RayIntersectsSphere(Ray ray, Vector3 centre, float radius, out float distance)
    {
        distance = 0f;
        Vector3 direction = ray.direction;
        Vector3 toOrigin = ray.origin - centre;
        float b = Vector3.Dot(toOrigin, direction);
        float c = toOrigin.sqrMagnitude - radius * radius;
        float discriminant = b * b - c;
        if (discriminant < 0f)
        {
            return 0;
        }
        float root = Mathf.Sqrt(discriminant);
        float near = -b - root;
        float far = -b + root;
        if (far < 0f)
        {
            return 0;
        }
        if (near < 0f)
        {
            distance = far;
            return 1;
        }
        distance = near;
        return near == far ? 1 : 2;
    }

    /// <summary>
    /// True when the ray meets the box (centre, full size, rotation) ahead of its origin; distance
    /// gets the entry hit, or the exit hit from inside.
    /// </summary>
    public static bool RayIntersectsCuboid(Ray ray, Vector3 centre, Vector3 size, Quaternion rotation, out float distance)
    {
        distance = 0f;
        Quaternion inverse = Quaternion.Inverse(rotation);
        Vector3 origin = inverse * (ray.origin - centre);
        Vector3 direction = inverse * ray.direction;
        Vector3 half = size * 0.5f;
        float tMin = float.NegativeInfinity;
        float tMax = float.PositiveInfinity;
        for (int axis = 0; axis < 3; ++axis)
        {
            float o = axis == 0 ? origin.x : (axis == 1 ? origin.y : origin.z);
            float d = axis == 0 ? direction.x : (axis == 1 ? direction.y : direction.z);
            float h = Mathf.Abs(axis == 0 ? half.x : (axis == 1 ? half.y : half.z));
            if (d == 0f)
            {
                if (o < -h || o > h)
                {
                    return false;
                }
                continue;
            }
            float t1 = (-h - o) / d;
            float t2 = (h - o) / d;
            tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
            tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
        }
        if (tMax < tMin || tMax < 0f)
        {
            return false;
        }
        distance = tMin >= 0f ? tMin : tMax;
        return true;
    }

    #endregion
}
