// Stands in for the Unity engine (UnityEngine.MeshCollider): mesh and convex flag kept; bounds from the
// mesh's bounds placed by the transform; closest point from those bounds.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public bool convex { get; set; }

        internal override Bounds ComputeBounds()
        {
            if (sharedMesh == null)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            Bounds local = sharedMesh.bounds;
            return ShapeMath.BoxBounds(transform, local.center, local.size);
        }
    }
}
