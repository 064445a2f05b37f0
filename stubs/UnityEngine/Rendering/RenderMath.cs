// Helper of the rendering stand-ins (no Unity type): the matrix and vector arithmetic that Camera, Renderer and
// Mesh need, written on the public fields of Vector3/Vector4/Quaternion/Matrix4x4 only.
using System;

namespace UnityEngine
{
    internal static class RenderMath
    {
        public static Matrix4x4 Mul(Matrix4x4 a, Matrix4x4 b)
        {
            float[] x = ToArray(a), y = ToArray(b), r = new float[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    float s = 0f;
                    for (int k = 0; k < 4; k++)
                    {
                        s += x[i * 4 + k] * y[k * 4 + j];
                    }
                    r[i * 4 + j] = s;
                }
            }
            return FromArray(r);
        }

        public static Vector4 Mul(Matrix4x4 m, Vector4 v)
        {
            return new Vector4(
                m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
                m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
        }

        /// <summary>Point through the full matrix, divided by w.</summary>
        public static Vector3 MulPoint(Matrix4x4 m, Vector3 p)
        {
            Vector4 r = Mul(m, new Vector4(p.x, p.y, p.z, 1f));
            float w = Math.Abs(r.w) < 1e-20f ? 1f : r.w;
            return new Vector3(r.x / w, r.y / w, r.z / w);
        }

        public static Vector3 MulPoint3x4(Matrix4x4 m, Vector3 p)
        {
            return new Vector3(
                m.m00 * p.x + m.m01 * p.y + m.m02 * p.z + m.m03,
                m.m10 * p.x + m.m11 * p.y + m.m12 * p.z + m.m13,
                m.m20 * p.x + m.m21 * p.y + m.m22 * p.z + m.m23);
        }

        public static Vector3 MulVector(Matrix4x4 m, Vector3 v)
        {
            return new Vector3(
                m.m00 * v.x + m.m01 * v.y + m.m02 * v.z,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z);
        }

        /// <summary>General inverse (Gauss-Jordan); a singular matrix gives the zero matrix.</summary>
        public static Matrix4x4 Inverse(Matrix4x4 m)
        {
            double[,] a = new double[4, 8];
            float[] s = ToArray(m);
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    a[i, j] = s[i * 4 + j];
                }
                a[i, 4 + i] = 1.0;
            }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                }
                if (Math.Abs(a[p, c]) < 1e-12) return new Matrix4x4();
                if (p != c)
                {
                    for (int k = 0; k < 8; k++) { double t = a[c, k]; a[c, k] = a[p, k]; a[p, k] = t; }
                }
                double d = a[c, c];
                for (int k = 0; k < 8; k++) a[c, k] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double f = a[r, c];
                    if (f == 0.0) continue;
                    for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k];
                }
            }
            float[] o = new float[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    o[i * 4 + j] = (float)a[i, 4 + j];
                }
            }
            return FromArray(o);
        }

        public static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            return new Vector3(
                (1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
        }

        /// <summary>Translation, rotation and scale, as Matrix4x4.TRS.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n < 1e-12f) q = new Quaternion(0f, 0f, 0f, 1f);
            Vector3 ax = Rotate(q, new Vector3(1f, 0f, 0f)) * s.x;
            Vector3 ay = Rotate(q, new Vector3(0f, 1f, 0f)) * s.y;
            Vector3 az = Rotate(q, new Vector3(0f, 0f, 1f)) * s.z;
            Matrix4x4 m = new Matrix4x4();
            m.m00 = ax.x; m.m10 = ax.y; m.m20 = ax.z;
            m.m01 = ay.x; m.m11 = ay.y; m.m21 = ay.z;
            m.m02 = az.x; m.m12 = az.y; m.m22 = az.z;
            m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
            m.m33 = 1f;
            return m;
        }

        /// <summary>OpenGL-style perspective projection, as Matrix4x4.Perspective (fov vertical, in degrees).</summary>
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

        /// <summary>OpenGL-style orthographic projection, as Matrix4x4.Ortho.</summary>
        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float near, float far)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = 2f / (right - left);
            m.m11 = 2f / (top - bottom);
            m.m22 = -2f / (far - near);
            m.m03 = -(right + left) / (right - left);
            m.m13 = -(top + bottom) / (top - bottom);
            m.m23 = -(far + near) / (far - near);
            m.m33 = 1f;
            return m;
        }

        /// <summary>Axis-aligned box holding the eight corners of a local box put through a matrix.</summary>
        public static Bounds TransformBounds(Matrix4x4 m, Bounds b)
        {
            Vector3 c = b.center, e = b.extents;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z));
                p = MulPoint3x4(m, p);
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        private static float[] ToArray(Matrix4x4 m)
        {
            return new float[] { m.m00, m.m01, m.m02, m.m03, m.m10, m.m11, m.m12, m.m13, m.m20, m.m21, m.m22, m.m23, m.m30, m.m31, m.m32, m.m33 };
        }

        private static Matrix4x4 FromArray(float[] a)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = a[0]; m.m01 = a[1]; m.m02 = a[2]; m.m03 = a[3];
            m.m10 = a[4]; m.m11 = a[5]; m.m12 = a[6]; m.m13 = a[7];
            m.m20 = a[8]; m.m21 = a[9]; m.m22 = a[10]; m.m23 = a[11];
            m.m30 = a[12]; m.m31 = a[13]; m.m32 = a[14]; m.m33 = a[15];
            return m;
        }
    }
}
