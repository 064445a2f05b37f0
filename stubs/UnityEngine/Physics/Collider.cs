// Stands in for the Unity engine (UnityEngine.Collider): shape and settings kept; bounds and closest points
// computed from the transform and the shape; nothing is simulated.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // Unity's bounds are empty while the collider is disabled.
        public Bounds bounds
        {
            get { return enabled ? ComputeBounds() : new Bounds(Vector3.zero, Vector3.zero); }
        }

        // The Rigidbody on this object or the nearest parent that has one.
        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        // The closest point on the collider to position (the point itself when it is inside). Shapes other
        // than box, sphere and capsule answer with their bounds.
        public Vector3 ClosestPoint(Vector3 position)
        {
            return ClosestPointOnShape(position);
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return ShapeMath.ClosestOnBounds(bounds, position);
        }

        // Casts a ray against this collider alone; box and sphere are tested, other shapes report no hit.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Vector3 direction = ray.direction.normalized;
            if (!enabled || direction == Vector3.zero)
            {
                return false;
            }
            if (!RaycastShape(ray.origin, direction, out float distance, out Vector3 normal) || distance > maxDistance)
            {
                return false;
            }
            hitInfo = new RaycastHit(ray.origin + direction * distance, normal, distance, this);
            return true;
        }

        internal virtual Bounds ComputeBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        internal virtual Vector3 ClosestPointOnShape(Vector3 position)
        {
            return ClosestPointOnBounds(position);
        }

        internal virtual bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }
    }
}
