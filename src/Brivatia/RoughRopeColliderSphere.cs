/*
 * Pushes rope nodes out of a sphere of the given radius centred on this object and draws that
 * sphere as a debug mesh. A node overlaps when its centre is closer than radius + nodeRadius.
 */
using UnityEngine;

namespace brivatia
{
    public class RoughRopeColliderSphere : RoughRopeColliderBase
    {
        public float radius = 1f;

        void OnDrawGizmos()
        {
            Gizmos.DrawSphere(transform.position, radius);
        }

        public override bool IsNodeColliding(Vector3 nodeCentre, float nodeRadius,
            out Vector3 nonCollidingCentre)
        {
            var sphereCentre = transform.position;
            var delta = nodeCentre - sphereCentre;
            if (delta.magnitude < radius + nodeRadius)
            {
                // Moves the node outward along the line from the centre. For example, radius 1,
                // node radius 0.1 and distance 0.5 put it at 1.1. A node exactly at the centre has
                // no direction and stays there.
                var center = delta.normalized;
                nonCollidingCentre = center * (radius + nodeRadius) + sphereCentre;
                return true;
            }

            nonCollidingCentre = sphereCentre;
            return false;
        }

        /// <summary>
        /// The scale is the diameter, assuming the mesh is a unit-diameter sphere.
        /// </summary>
        public override void OnDrawDebug(Material debugMaterial, Mesh sphereMesh)
        {
            var matrix = Matrix4x4.TRS(transform.position, Quaternion.identity,
                (radius * 2) * Vector3.one);
            Graphics.DrawMesh(sphereMesh, matrix, debugMaterial, 0, Camera.main);
        }
    }
}
