// Stands in for the Unity engine (UnityEngine.GUIUtility): RotateAroundPivot turns GUI.matrix about a point, as
// Unity does (a rotation about z by the angle in degrees, applied before the matrix there was).
namespace UnityEngine
{
    public class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            Matrix4x4 turn = Matrix4x4.Translate(pivot) * Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, angle)) * Matrix4x4.Translate(-pivot);
            GUI.matrix = turn * GUI.matrix;
        }
    }
}
