using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace brivatia
{
    public class SpotLightAverageDirectionTest : MonoBehaviour
    {
        [System.Flags]
        enum DebugDraw
        {
            Nothing = 0,
            Rays_PotentialTargets = 1 << 0,
            Cones_IndividualTargets = 1 << 1,
            Cone_CombinedBounds = 1 << 2,
            Everything = int.MaxValue,
        }

        [SerializeField] Light myLight;
        [SerializeField] DebugDraw draw;
        [SerializeField] Collider[] targets;
        const float TAU = 2 * Mathf.PI;

        void OnDrawGizmos()
        {
            Vector3 origin = this.transform.position, Forward = this.transform.forward; //use world space forward
            // Cone axis and apex come from this transform, while range and half angle come from the light, so
            // the light is assumed to sit on this object and face its forward.
            float range = myLight.range,
                rangeTheta = myLight.spotAngle * .5f; //this is the same in either space as long as we only use rotations and not scaling
            // Half the spot angle in degrees; for a 60 degree spot this is 30, so circumTan is tan(30) ≈
            // 0.577.
            float circumTan = Mathf.Tan(Mathf.Deg2Rad * rangeTheta), //halve the width close to origin
                circumRadius = range * circumTan, //radius at the end of the light range
                circumH = Mathf.Sqrt(circumRadius * circumRadius + range * range), //distance between origin and far corner of the cone
                circumv = circumRadius / Mathf.Sin(Mathf.Deg2Rad * rangeTheta * 2); //radius of the circumscribing sphere
            // The sphere center lies on the cone axis at distance circumv; with range 10 and a 60 degree spot,
            // circumRadius ≈ 5.77, circumH ≈ 11.55 and circumv ≈ 6.67.
            Vector3 circumCenter = origin + Forward * circumv; //center of circumScribed sphere
            Calculate(origin, range, circumCenter, circumv);
        }

        Collider[] GetTargets(Vector3 origin, float lightRange, Vector3 circumCenter, float circumv, Vector3 lightDir, float lightTheta)
        {
            var retval = new List<Collider>();
            foreach (var target in targets)
            {
                Vector3 targetClosestPoint = ClosestPointOnCollider(target, origin); //closest edge is a better REPRESENTATIVE point than center, but still won't cover corners - we overestimate from all exposed faces
                // Anything whose nearest point lies beyond the light range cannot be lit, so it is dropped before
                // the costlier checks.
                Vector3 originToTargetClosestPoint = targetClosestPoint - origin;
                float distance = originToTargetClosestPoint.magnitude;
                if (distance > lightRange) //early dropout is definitely too far away to see even the closest point
                    continue;
                Vector3 closestToCircumCenter = ClosestPointOnCollider(target, circumCenter);
                Vector3 fromCirumCenterToEdge = closestToCircumCenter - circumCenter;
                // Squared lengths are compared so no square root is needed; a target must reach into the sphere
                // around the cone to stay.
                if (fromCirumCenterToEdge.sqrMagnitude > circumv * circumv) //early dropout if not within circumsphere
                    continue;
                float angle = Vector3.Angle(originToTargetClosestPoint, lightDir) - lightTheta; //angle ranges from (-lightTheta,180-lightTheta)
                //if outside of cone, take into account how big the target bounds are
                if (angle > 0) //test 2: corners or something that is close but outside of light.
                {
                    if (angle >= 90)
                        continue; //actually fully outside of cone, skip it
                    //if we took the distance to the closest point, we have the short side of the target bounds triangle: closestPointDistance
                    float rangeAtTargetBounds = distance * Mathf.Tan(Mathf.Deg2Rad * angle); //so we can calculate the other leg of that triangle
                    // From here on rangeAtTargetBounds holds a squared length, so every comparison it takes part in
                    // must use squared values too.
                    rangeAtTargetBounds *= rangeAtTargetBounds; //we will just use the squared values here for simplicity
                    // By Pythagoras distance² + leg² is the squared hypotenuse; if that goes past the squared range,
                    // the nearest cone edge is out of reach.
                    if (lightRange * lightRange < distance * distance + rangeAtTargetBounds)
                        continue; //now what we have is the hypotenuse of our triangle. This should be less than total range the the light can reach the target
                    // The squared bounds diagonal must cover the squared sideways gap, or the target cannot stretch
                    // back into the cone.
                    if (target.bounds.size.sqrMagnitude < rangeAtTargetBounds)
                        continue; //target too small to reach back into the cone
                }
                // Targets inside the cone angle (angle <= 0) skip the block above and are always kept here.
                if ((draw & DebugDraw.Rays_PotentialTargets) != 0)
                {
                    Gizmos.color = Color.red;
                    Gizmos.DrawLine(origin, targetClosestPoint);
                }
                retval.Add(target);
            }
            return retval.ToArray();
        }

        void Calculate(Vector3 center, float range, Vector3 circumCenter, float circumRadius)
        {
            var targets = GetTargets(center, range, circumCenter, circumRadius, this.transform.forward, myLight.spotAngle * .5f);
            GetAverageTargetDir(center, range, targets, out float3 boundDir, out float boundAngle, out float boundSize);
            if ((draw & DebugDraw.Cone_CombinedBounds) != 0)
                DrawSphereCone(center, boundDir, boundSize, circumRadius, boundAngle, Color.blue);
        }

        void DrawCone(Vector3 origin, Vector3 dir, float range, float angle, Color color)
        {
            //angle is HALF ANGLE of cone, in radians
            Gizmos.color = color; //calculated geometry from gnomon length and angle of cone, that describe a right angle triangle
            //base vector to create rotation of triangle base to correspond with target radial direction
            Vector3 cu = Vector3.Cross(Vector3.up, dir).normalized; //cross up with dir
            // cu and cv are both perpendicular to dir, so the four lines below reach the rim at right angles;
            // if dir is parallel to up, the cross is zero and the lines collapse.
            Vector3 cv = Vector3.Cross(cu, dir).normalized; //cross result of above with dir
            float s = Mathf.Tan(angle),
                d = range * s; //distance to plane rim, radius on plane that is flat to the cone axis
            Vector3 widthCenter = origin + dir * range; //center of flat cone base disk
            // With range 10 and a half angle of 0.5 rad, d = 10 * tan(0.5) ≈ 5.46.
            DebugManager.DrawCircle(dir, widthCenter, d, 16, color); //the base disk, all the same distance away from the top dot, and facing it
            Gizmos.DrawLine(origin, widthCenter + cu * d);
            Gizmos.DrawLine(origin, widthCenter - cu * d);
            Gizmos.DrawLine(origin, widthCenter + cv * d);
            Gizmos.DrawLine(origin, widthCenter - cv * d);
        }

        void DrawSphereCone(Vector3 origin, Vector3 dir, float range, float circumRadius, float angle, Color color)
        {
            Gizmos.color = color;
            dir = dir.normalized; //angle (theta) is HALF the cone's aperture angle i.e. the angle, positive or negative, from the cone centerline
            // This uses the object's own up, unlike DrawCone, which uses world up, so the two gizmos can
            // disagree in roll.
            Vector3 cu = Vector3.Cross(this.transform.up, dir).normalized; //cross up with dir - cu is x-axis DIRECTION
            Vector3 cv = Vector3.Cross(cu, dir).normalized; //cross result of above with dir - cv is y-axis DIRECTION
            float deg = angle * Mathf.Rad2Deg; //to degrees
            Vector3 mistersouthCone = Quaternion.AngleAxis(-deg, cu) * dir, //rotated by -angle from cone axis
                mistereastCone = Quaternion.AngleAxis(deg, cv) * dir; //+y
            // The sweep is twice the half angle, starting from the edge turned by -deg, so each arc spans the
            // whole aperture.
            DebugManager.DrawArc(cu, origin, range, mistersouthCone, deg * 2, 16, color, 0, true, false); //this draws from one edge, across the centre and down the other side
            // TerrainCollider and non-convex MeshCollider are routed to bounds here, so the point may sit on
            // the bounding box, not the surface.
            DebugManager.DrawArc(-cv, origin, range, mistereastCone, deg * 2, 16, color, 0, true, false);
        }

        Vector3 ClosestPointOnCollider(Collider collider, Vector3 position)
        {
            if (collider is TerrainCollider || (collider is MeshCollider mesh && !mesh.convex))
            {
                //ClosestPoint is not supported here, so fall back to the bounds
                // With no targets the loop never runs, boundSize stays 0, and the blue cone is drawn with zero
                // radius.
                return collider.ClosestPointOnBounds(position);
            }
            return collider.ClosestPoint(position);
        }

        void GetAverageTargetDir(float3 center, float lightRange, Collider[] targets, out float3 boundDir, out float boundAngle, out float boundSize)
        {
            int targetCount = targets.Length;
            var directions = new float3[targetCount];
            float lightRangeSq = lightRange * lightRange;
            boundDir = new(); //just initializing to something, as its not clear what it should be doing if the boundsize is zero (no targets, or inside them), so lets suppress drawing of that
            boundAngle = 0;
            boundSize = 0; //this will contain the max extent between target bounds and light bounds
            for (int i = 0; i < targetCount; i++)
            {
                float3 targetClosestPoint = ClosestPointOnCollider(targets[i], center); //closest edge is a better REPRESENTATIVE point than center, but still won't cover corners - we overestimate from all exposed faces
                directions[i] = targetClosestPoint - center; //from light to point
                // A light inside or touching a target sees it from every side, so the result is a full sphere and
                // the remaining targets are skipped.
                float distanceSquared = math.lengthsq(directions[i]);
                if (distanceSquared < .001f)
                {
                    boundAngle = math.PI; //180 degrees - full sphere
                    boundSize = lightRange;
                    return;
                }
                float distance = math.sqrt(distanceSquared);
                directions[i] /= distance; //normalize
                // The opposite side is limited to what is left of the range: with range 10 and distance 6, the cap
                // is sqrt(100 - 36) = 8.
                float targetTheta = math.atan2(math.min(targets[i].bounds.size.magnitude, math.sqrt(lightRangeSq - distanceSquared)), distance); //angle that the cone covers the target
                float targetMaxExtendFromOrigin = math.min(distance + targets[i].bounds.size.magnitude, lightRange);
                boundSize = math.max(boundSize, targetMaxExtendFromOrigin); //keep track of the greatest
                if ((draw & DebugDraw.Cones_IndividualTargets) != 0)
                    DrawCone(center, directions[i], targetMaxExtendFromOrigin, targetTheta, Color.cyan);
                if (i == 0)
                {
                    boundDir = directions[i];
                    boundAngle = targetTheta;
                    continue;
                }
                GetEncapsulatingCone(directions[i], targetTheta, ref boundDir, ref boundAngle);
                if (boundAngle >= math.PI)
                {
                    boundAngle = math.PI; //hard cap!
                    //no point carrying on, we know we are full angle at this stage
                    return;
                }
            }
        }

        void GetEncapsulatingCone(float3 from, float fromTheta, ref float3 to, ref float toTheta)
        {
            static float CosAngleBetween(float3 a, float3 b) => math.dot(a, b);
            var axis = math.normalize(new float3(from.y * to.z - from.z * to.y, from.z * to.x - from.x * to.z, from.x * to.y - from.y * to.x)); //cross
            // begin and end are the outer edges of the two cones in the plane they share, which is why both
            // rotate about the same axis.
            float3 begin = math.mul(quaternion.AxisAngle(axis, -fromTheta), from); //rotate from in by negative theta about axis
            float3 end = math.mul(quaternion.AxisAngle(axis, toTheta), to); //rotate to out by positive theta about axis
            // Unity.Mathematics returns NaN from acos outside -1..1, so begin and end are taken as unit length
            // here.
            float angleBetween = math.acos(CosAngleBetween(begin, end)); //first step is to find the angle between the encapsulated directions
            float fromTo_x = begin.y * end.z - begin.z * end.y;
            float fromTo_y = begin.z * end.x - begin.x * end.z;
            float fromTo_z = begin.x * end.y - begin.y * end.x; //cross again
            // A negative sign means the edge-to-edge span goes the long way round, so the 2π complement is
            // used.
            float determinant = axis.x * fromTo_x + axis.y * fromTo_y + axis.z * fromTo_z; //sign tells which way round the angle goes
            if (determinant < 0)
            {
                // If parallel inputs give a zero cross product, axis becomes NaN after normalizing, and every
                // later value follows.
                angleBetween = TAU - angleBetween;
            }
            if (angleBetween < math.acos(math.dot(from, to)))
            {
                toTheta = math.PI;
                return;
            } //the combined span wraps past the full angle
            // Half the full edge-to-edge span is the half angle of the smallest cone holding both.
            angleBetween *= .5f;
            if (angleBetween <= toTheta)
                return; //already encapsulated
            if (angleBetween <= fromTheta)
            {
                to = from;
                toTheta = fromTheta;
            } //there is a 'to' encapsulated 'from' wholly;
            else
            {
                to = math.mul(quaternion.AxisAngle(axis, angleBetween), begin); //rotate begin ray out by new angle away from 'from', around the rotation axis
                toTheta = angleBetween;
            }
        }

        void Reset()
        {
            myLight = GetComponent<Light>();
        }
    }
}
