/*
 * Treats the infinite plane through this object's position, with its up axis as the normal, as a
 * rope floor. A node closer than its radius to the front side, or behind the plane, is moved along
 * the normal until its centre is exactly one radius above it. The plane is rebuilt on every
 * collision query. Update's test arrow uses the most recently built plane.
 */
using UnityEngine;

namespace brivatia
{
    public class RoughRopeColliderPlane : RoughRopeColliderBase
    {
        private bool dataReady;
        private Plane plane;
        public Transform test;

        void OnDrawGizmos()
        {
        }

        void Update()
        {
            if (test)
            {
                var distance = plane.GetDistanceToPoint(test.position);
                var point = plane.normal * -distance + test.position;
                DebugManager.DrawArrow(test.position, point, Color.yellow);
            }
        }

        public override bool IsNodeColliding(Vector3 nodeCentre, float nodeRadius,
            out Vector3 nonCollidingCentre)
        {
            dataReady = true;
            // Rebuilt per query so the plane follows this object's current transform.
            plane = new Plane(transform.up, transform.position);

            if (plane.GetDistanceToPoint(nodeCentre) < nodeRadius)
            {
                var distToPlane = plane.GetDistanceToPoint(nodeCentre);
                // For example, radius 0.1 at distance 0.04 gives 0.06; a node at -0.5 is moved 0.6
                // along the normal.
                distToPlane = nodeRadius - distToPlane;
                nonCollidingCentre = plane.normal * distToPlane + nodeCentre;
                return true;
            }
            else
            {
                // When there is no collision the out value is this object's position. RoughRope
                // ignores it because it reads the value only on true.
                var default0 = transform.position;
                nonCollidingCentre = default0;
                return false;
            }
        }

        public override void OnDrawDebug(Material debugMaterial, Mesh sphereMesh)
        {
        }
    }
}
