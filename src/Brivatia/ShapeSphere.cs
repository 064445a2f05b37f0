/*
 * Sphere shape centred on the transform position, with a radius taken from the x component of its
 * scale (local or world, depending on space). IsInside is the core test. GetClosestPoint reuses it
 * and otherwise projects the point onto the surface, while bounds and ray tests use the same
 * radius.
 */
using System;
using UnityEngine;

namespace brivatia {
    [AddComponentMenu("brivatia/Shapes/ShapeSphere")]
    public class ShapeSphere : ShapePrimitive
    {
        public Space space = Space.Self;

        /// <summary>
        /// Only the x axis is read, so a scale of (2,1,1) still gives radius 2.
        /// </summary>
        private float radius
        {
            get { return (space != Space.World) ? this.transform.localScale.x : this.transform.lossyScale.x; }
        }

        public override void DoDebugDrawShape(Color colour)
        {
            base.DoDebugDrawShape(colour);
            Gizmos.color = new Color(colour.r, colour.g, colour.b, colour.a * 0.2f);
            Gizmos.DrawSphere(this.transform.position, radius);
            Gizmos.DrawSphere(this.transform.position, -radius);
        }

        public override bool IsInside(Vector3 position, bool isDebug = false)
        {
            base.IsInside(position, isDebug);
            // Comparing squared distances avoids a square root, and a point exactly on the surface
            // counts as inside.
            if ((position - this.transform.position).sqrMagnitude > radius * radius) return false;
            debugShowWasInside = true;
            return true;
        }

        public override Vector3 GetClosestPoint(Vector3 position)
        {
            if (IsInside(position, false))
            {
                return position; //closest point is self
            }
            else
            {
                Vector3 direction = position - this.transform.position;
                direction = direction.normalized;
                // An outside point is moved along the centre-to-point direction to distance
                // radius. For example, centre at the origin, radius 1 and point (3,0,0) give
                // (1,0,0).
                return this.transform.position + (direction * radius);
            }
        }

        public override bool Overlaps(ShapePrimitive shape)
        {
            if (shape is ShapeSphere)
            {
                return (this.transform.position - shape.transform.position).magnitude < radius + shape.transform.localScale.x;
            }
            else
            {
                return base.Overlaps(shape);
            }
        }

        public override Bounds GetWorldSpaceBounds()
        {
            return new Bounds(this.Center(), Vector3.one * radius * 2f);
        }

        public override bool IntersectRay(Ray ray, out float distance)
        {
            return MathUtils.RayIntersectsSphere(ray, this.transform.position, radius, out distance) > 0;
        }
    }
}
