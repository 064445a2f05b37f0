/*
 * Treats a capped cylinder as a rope obstacle. The cylinder is centred on this object, runs along
 * its up axis, and has the given height and radius. IsNodeColliding checks whether a node centre
 * lies inside the cylinder. If it does, GetClosestPointOnSurfaceCylinder pushes the node sideways
 * to the node radius beyond the surface. Gizmos and the optional test object draw the shape and
 * the test result.
 */
using UnityEngine;

namespace brivatia
{
    public class RoughRopeColliderCylinder : RoughRopeColliderBase
    {
        public float radius = 1;
        public float height = 1;

        public GameObject testCollision;

        void Update()
        {
            if (testCollision)
            {
                // The test marker turns red when a 0.1-radius node at its position collides.
                var c = IsNodeColliding(testCollision.transform.position, 0.1f, out _);
                DebugManager.DrawStar(Vector3.up, testCollision.transform.position, 0.1f, 0.05f,
                    10, c ? Color.red : Color.green, 0);
            }
        }

        void OnDrawGizmos()
        {
            DrawCylinder(Color.red);
        }

        public override bool IsNodeColliding(Vector3 nodeCentre, float nodeRadius, out Vector3 nonCollidingCentre)
        {
            // input = 3 context
            // cylinder position/rotation 
            // node position/radius 

            Vector3 bottomMiddle = transform.position - transform.up * height / 2f;
            Vector3 topMiddle = transform.position + transform.up * height / 2f;

            // dir runs top to bottom with length height, so t is the axial projection scaled by
            // height. It is 0 at the bottom and height squared at the top.
            Vector3 dir = bottomMiddle - topMiddle;
            Vector3 diff = bottomMiddle - nodeCentre;
            float t = Vector3.Dot(diff, dir);
            float dSqrd = height * height;

            // Nodes beyond either cap, along the axis, never collide.
            if (t < 0 || t > dSqrd)
            {
                nonCollidingCentre = nodeCentre;
                return false;
            }

            // Squared distance from the node to the axis. For example, with height 2, a node 0.5
            // from the axis at mid-height gives t = 2 and dist2 = 0.25.
            float dist2 = diff.sqrMagnitude - (t * t) / dSqrd;

            // The test uses only the cylinder radius; the node radius is added only when pushing
            // out.
            if (dist2 > radius * radius)
            {
                nonCollidingCentre = nodeCentre;
                return false;
            }

            nonCollidingCentre = GetClosestPointOnSurfaceCylinder(nodeCentre, transform.position, transform.up,
                nodeRadius);

            return true;
        }

        /// <summary>
        /// Projects the point onto the axis segment, clamps it to the ends, then offsets radially
        /// to radius + nodeRadius. For example, radius 1 and node radius 0.1 place the point 1.1
        /// from the axis at the same height.
        /// </summary>
        public Vector3 GetClosestPointOnSurfaceCylinder(Vector3 position, Vector3 cylinderPosition,
            Vector3 cylinderUp, float nodeRadius)
        {
            Vector3 p1 = cylinderPosition - cylinderUp * height / 2f;
            Vector3 p2 = cylinderPosition + cylinderUp * height / 2f;
            Vector3 p3 = p2 - p1;
            float dot = Vector3.Dot(position - p1, p3);
            float len = p3.sqrMagnitude;
            float t = dot / len;
            Vector3 p4 = p1 + p3 * t;

            if (dot < 0)
            {
                p4 = p1;
            }

            if (dot > len)
            {
                p4 = p2;
            }

            var cylToCentre = position - p4;
            // Removing the axial part keeps the push sideways, even when the projection was
            // clamped to a cap.
            cylToCentre = Vector3.ProjectOnPlane(cylToCentre, p3);
            // A point exactly on the axis normalizes to zero, so the result is the axis point
            // itself.
            cylToCentre = cylToCentre.normalized * (radius + nodeRadius);
            DebugManager.DrawArrow(p4, p4 + cylToCentre, Color.cyan);
            return p4 + cylToCentre;
        }

        public void DrawCylinder(Color colour)
        {
            Vector3 extents = height / 2f * transform.up;
            DebugManager.DrawCircle(transform.up, transform.position + extents, radius, 12,
                colour);
            DebugManager.DrawCircle(transform.up, transform.position - extents, radius, 12,
                colour);
            // Camera.current is used, which is set while gizmos draw. The silhouette lines are
            // offset perpendicular to the view direction.
            Vector3 heading = transform.position - Camera.current.transform.position;
            Vector3 offset = (Vector3.Cross(heading, transform.up)).normalized * radius;
            DebugManager.DrawLine(transform.position + extents + offset, transform.position - extents + offset,
                colour, false);
            DebugManager.DrawLine(transform.position + extents - offset, transform.position - extents - offset,
                colour, false);
        }

        public override void OnDrawDebug(Material debugMaterial, Mesh sphereMesh)
        {
        }
    }
}
