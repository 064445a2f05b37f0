// Stands in for the Unity engine (UnityEngine.CapsuleCollider): centre, radius, height and direction kept;
// bounds and closest point computed for the capsule.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        // The capsule's axis in the object's space: 0 = X, 1 = Y, 2 = Z.
        public int direction { get; set; } = 1;

        internal override Bounds ComputeBounds()
        {
            Capsule.World(transform, center, radius, height, direction, out Vector3 a, out Vector3 b, out float r);
            Vector3 extent = new Vector3(r, r, r);
            return ShapeMath.FromMinMax(ShapeMath.Min(a, b) - extent, ShapeMath.Max(a, b) + extent);
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            Capsule.World(transform, center, radius, height, direction, out Vector3 a, out Vector3 b, out float r);
            return ShapeMath.ClosestOnBall(ShapeMath.ClosestOnSegment(a, b, position), r, position);
        }
    }

    // Stands in for the Unity engine: internal capsule placement shared by CapsuleCollider and CharacterController.
    internal static class Capsule
    {
        // The world ends of the capsule's inner segment and its world radius. As in Unity the radius scales
        // with the larger of the two cross axes and the height with the axis.
        public static void World(Transform t, Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float worldRadius)
        {
            Vector3 scale = t.lossyScale;
            Vector3 axis;
            float axisScale;
            if (direction == 0)
            {
                axis = Vector3.right;
                axisScale = System.Math.Abs(scale.x);
                worldRadius = radius * ShapeMath.MaxAbs(scale.y, scale.z);
            }
            else if (direction == 2)
            {
                axis = Vector3.forward;
                axisScale = System.Math.Abs(scale.z);
                worldRadius = radius * ShapeMath.MaxAbs(scale.x, scale.y);
            }
            else
            {
                axis = Vector3.up;
                axisScale = System.Math.Abs(scale.y);
                worldRadius = radius * ShapeMath.MaxAbs(scale.x, scale.z);
            }
            float halfSegment = System.Math.Max(0f, height * axisScale * 0.5f - worldRadius);
            Vector3 c = t.TransformPoint(center);
            Vector3 worldAxis = (t.rotation * axis).normalized;
            a = c - worldAxis * halfSegment;
            b = c + worldAxis * halfSegment;
        }
    }
}
