// Stands in for the Unity engine (UnityEngine.GeometryUtility): frustum planes from a camera's matrices and the
// plane/box overlap test.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// Six inward-facing planes in Unity's order: left, right, bottom, top, near, far.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        private static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Matrix4x4 m = worldToProjectionMatrix;
            Vector4 r0 = m.GetRow(0);
            Vector4 r1 = m.GetRow(1);
            Vector4 r2 = m.GetRow(2);
            Vector4 r3 = m.GetRow(3);
            Plane[] planes = new Plane[6];
            planes[0] = PlaneFrom(r3 + r0);
            planes[1] = PlaneFrom(r3 - r0);
            planes[2] = PlaneFrom(r3 + r1);
            planes[3] = PlaneFrom(r3 - r1);
            planes[4] = PlaneFrom(r3 + r2);
            planes[5] = PlaneFrom(r3 - r2);
            return planes;
        }

        private static Plane PlaneFrom(Vector4 v)
        {
            Vector3 n = new Vector3(v.x, v.y, v.z);
            float len = n.magnitude;
            if (len <= 0f)
            {
                return new Plane();
            }
            Plane p = new Plane();
            p.normal = n / len;
            p.distance = v.w / len;
            return p;
        }

        /// True when the box is inside or crosses every plane's positive side.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float r = e.x * System.Math.Abs(n.x) + e.y * System.Math.Abs(n.y) + e.z * System.Math.Abs(n.z);
                if (Vector3.Dot(n, c) + planes[i].distance + r < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
