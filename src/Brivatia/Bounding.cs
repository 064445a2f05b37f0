using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Bounding volume helpers.
    /// </summary>
    public static class Bounding
    {
        /// <summary>
        /// The world axis-aligned box that holds a local box once transformed by localToWorld.
        /// </summary>
        public static Bounds LocalToWorldBounds(Matrix4x4 localToWorld, Bounds localBounds)
        {
            Vector3 centre = localToWorld.MultiplyPoint(localBounds.center);
            Vector3 e = localBounds.extents;
            Vector3 extents = new Vector3(
                Mathf.Abs(localToWorld.m00) * e.x + Mathf.Abs(localToWorld.m01) * e.y + Mathf.Abs(localToWorld.m02) * e.z,
                Mathf.Abs(localToWorld.m10) * e.x + Mathf.Abs(localToWorld.m11) * e.y + Mathf.Abs(localToWorld.m12) * e.z,
                Mathf.Abs(localToWorld.m20) * e.x + Mathf.Abs(localToWorld.m21) * e.y + Mathf.Abs(localToWorld.m22) * e.z);
            return new Bounds(centre, extents * 2f);
        }
    }
}
