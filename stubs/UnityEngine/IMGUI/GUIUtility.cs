// Stands in for the Unity engine (UnityEngine.GUIUtility): RotateAroundPivot turns GUI.matrix about a point, as
// Unity does (a rotation about z by the angle in degrees, applied before the matrix there was).
namespace UnityEngine
{
    public class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            float radians = angle * Mathf.Deg2Rad;
            float c = Mathf.Cos(radians);
            float s = Mathf.Sin(radians);
            Matrix4x4 turn = Matrix4x4.identity;
            turn.m00 = c;
            turn.m01 = -s;
            turn.m10 = s;
            turn.m11 = c;
            turn.m03 = pivotPoint.x - (c * pivotPoint.x - s * pivotPoint.y);
            turn.m13 = pivotPoint.y - (s * pivotPoint.x + c * pivotPoint.y);
            GUI.matrix = Multiply(turn, GUI.matrix);
        }

        private static Matrix4x4 Multiply(Matrix4x4 a, Matrix4x4 b)
        {
            float[] x = ToArray(a);
            float[] y = ToArray(b);
            float[] r = new float[16];
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    float sum = 0f;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += x[row * 4 + k] * y[k * 4 + col];
                    }
                    r[row * 4 + col] = sum;
                }
            }
            Matrix4x4 m = Matrix4x4.identity;
            m.m00 = r[0]; m.m01 = r[1]; m.m02 = r[2]; m.m03 = r[3];
            m.m10 = r[4]; m.m11 = r[5]; m.m12 = r[6]; m.m13 = r[7];
            m.m20 = r[8]; m.m21 = r[9]; m.m22 = r[10]; m.m23 = r[11];
            m.m30 = r[12]; m.m31 = r[13]; m.m32 = r[14]; m.m33 = r[15];
            return m;
        }

        private static float[] ToArray(Matrix4x4 m)
        {
            return new float[]
            {
                m.m00, m.m01, m.m02, m.m03,
                m.m10, m.m11, m.m12, m.m13,
                m.m20, m.m21, m.m22, m.m23,
                m.m30, m.m31, m.m32, m.m33
            };
        }
    }
}
