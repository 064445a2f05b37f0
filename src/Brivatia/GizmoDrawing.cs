using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// A gizmo shape asset used by the debug drawing: a mesh drawn in a colour, at a size.
    /// </summary>
    public class GizmoDrawing : ScriptableObject
    {
        public Mesh mesh;
        public Color colour = Color.white;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Draws the gizmo at a position and rotation, scaled by scale, its alpha multiplied by
        /// alpha.
        /// </summary>
        public void OnDraw(Vector3 position, Quaternion rotation, float scale = 1f, float alpha = 1f)
        {
            if (mesh == null)
            {
                return;
            }
            Color oldColour = Gizmos.color;
            Gizmos.color = new Color(colour.r, colour.g, colour.b, colour.a * alpha);
            Gizmos.DrawMesh(mesh, position, rotation, size * scale);
            Gizmos.color = oldColour;
        }

        /// <summary>
        /// Draws the gizmo at a transform's position and rotation.
        /// </summary>
        public void OnDraw(Transform target, float scale = 1f, float alpha = 1f)
        {
            if (target == null)
            {
                return;
            }
            OnDraw(target.position, target.rotation, scale, alpha);
        }
    }
}
