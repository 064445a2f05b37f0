// Helper of the rendering stand-ins (no Unity type): the projection matrix the Camera builds and the world box
// of a renderer, on top of the math part's Matrix4x4 and Bounds.
using System;

namespace UnityEngine
{
    internal static class RenderMath
    {
        /// <summary>OpenGL-style perspective projection (fov vertical, in degrees), as Unity's cameras use.</summary>
        public static Matrix4x4 Perspective(float fov, float aspect, float near, float far)
        {
            float f = 1f / (float)Math.Tan(fov * Math.PI / 360.0);
            Matrix4x4 m = new Matrix4x4();
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = -(far + near) / (far - near);
            m.m23 = -2f * far * near / (far - near);
            m.m32 = -1f;
            return m;
        }

        /// <summary>Axis-aligned box holding the eight corners of a local box put through a matrix.</summary>
        public static Bounds TransformBounds(Matrix4x4 m, Bounds b)
        {
            Vector3 c = b.center, e = b.extents;
            Bounds r = new Bounds(m.MultiplyPoint3x4(c - e), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 p = new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z));
                r.Encapsulate(m.MultiplyPoint3x4(p));
            }
            return r;
        }
    }
}
