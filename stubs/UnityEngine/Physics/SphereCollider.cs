// Stands in for the Unity engine (UnityEngine.SphereCollider): centre and radius kept; bounds, closest point
// and ray test computed for the sphere (radius scaled by the largest axis of the object's scale, as in Unity).
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        private Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        private float WorldRadius { get { return radius * ShapeMath.MaxAbs(transform.lossyScale); } }

        internal override Bounds ComputeBounds()
        {
            float r = WorldRadius;
            return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f);
        }

        internal override Vector3 ClosestPointOnShape(Vector3 position)
        {
            return ShapeMath.ClosestOnBall(WorldCenter, WorldRadius, position);
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter;
            if (!ShapeMath.RayBall(origin, direction, c, WorldRadius, out distance))
            {
                normal = Vector3.zero;
                return false;
            }
            normal = (origin + direction * distance - c).normalized;
            return true;
        }
    }
}
