// Stands in for the Unity engine (UnityEngine.BoxCollider): centre and size kept; bounds, closest point and
// ray test computed for the box.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override Bounds ComputeBounds()
        {
            return ShapeMath.BoxBounds(transform, center, size);
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            Vector3 half = size * 0.5f;
            Vector3 local = transform.InverseTransformPoint(position) - center;
            return transform.TransformPoint(center + ShapeMath.Clamp(local, -half, half));
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            // In the box's space a unit step along the world ray keeps its parameter, so distances stay in world units.
            Vector3 localOrigin = transform.InverseTransformPoint(origin) - center;
            Vector3 localDirection = transform.InverseTransformPoint(origin + direction) - transform.InverseTransformPoint(origin);
            if (!ShapeMath.RayBox(localOrigin, localDirection, size * 0.5f, out distance, out Vector3 localNormal))
            {
                normal = Vector3.zero;
                return false;
            }
            normal = (transform.rotation * localNormal).normalized;
            return true;
        }
    }
}
