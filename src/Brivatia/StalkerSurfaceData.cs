/*
 * Surface providers that answer "where is the floor below this point and which way is up" for a
 * world position. Registration runs the one-time setup first, caching the inverse floor rotation,
 * and then adds the provider to the shared registry. Each derived provider first checks that the
 * point is inside its active zone. It then either casts toward the floor, projects onto the floor
 * plane, lifts the result onto a sphere, or maps it onto a cylindrical wall. Each miss returns
 * false with the point unchanged and world up, which callers can treat as no answer.
 */
using UnityEngine;

namespace brivatia
{
    // Our object for detecting absolute test surfaces
    public class StalkerSurfaceData : RegisteredObject
    {
        /// <summary>
        /// Setup runs on every register call, including unregistering; the derived providers guard
        /// against running it twice with their own flags.
        /// </summary>
        public override bool DoRegister(bool register)
        {
            // Always initialise once we get regeistration!
            DoInitialiseOnRegister();

            return RegisteredObjectManagerSingleton<StalkerSurfaceData>.Register(this, register);
        }

        virtual public void DoInitialiseOnRegister()
        {

        }

        /// <summary>
        /// The base provider never claims a surface, echoing the point and world up.
        /// </summary>
        virtual public bool DoSurfaceTest(Vector3 testCentre, out Vector3 bestFloor, out Vector3 bestNormal)
        {
            bestFloor = testCentre;
            bestNormal = Vector3.up;
            return false;
        }

        // Make sure we always map up with the floor
        public void ProjectOnFloor(Transform floorTransform, Quaternion inverseRotation, Vector3 testCentre, out Vector3 bestFloor, out Vector3 bestNormal)
        {
            // The point is moved into the floor's rotated frame, its height is dropped and it is
            // moved back, which projects it straight onto the floor plane. For example, an
            // unrotated floor at (0,1,0) and the point (3,5,2) give (3,1,2) with normal up. The
            // inverse rotation is cached by the caller, so it only matches floorTransform.rotation
            // while the floor keeps the rotation it had at registration.
            Vector3 relativePosition = testCentre - floorTransform.position;
            relativePosition = inverseRotation * relativePosition;
            relativePosition.y = 0;
            bestFloor = floorTransform.rotation * relativePosition;
            bestFloor = bestFloor + floorTransform.position;
            bestNormal = floorTransform.up;
        }

    }

    // Detects the surface by casting downwards while inside the active zone
    public class StalkerSurfaceDataDetectSurface : StalkerSurfaceData
    {
        /// <summary>
        /// When set, floorTransform must also be set, since setup and the cast direction both read
        /// it.
        /// </summary>
        public ZoneBase activeZone;
        public Transform floorTransform;

        [Header("What colliders we want to detect")]
        public LayerMask colliderMask;

        public float searchMaxDistance = 4f;
        /// <summary>
        /// A positive value selects a sphere cast of this radius; zero or less falls back to a
        /// plain ray.
        /// </summary>
        public float _sphereCastRadius = 0.3f;

        private bool initialised = false;

        Quaternion inverseRotation;
        override public void DoInitialiseOnRegister()
        {
            // The inverse rotation is cached once, and only when a zone exists, matching the zone
            // check in DoSurfaceTest.
            if (initialised == false)
            {
                initialised = true;
                if (activeZone)
                {
                    inverseRotation = Quaternion.Inverse(floorTransform.rotation);
                }
            }
        }

        override public bool DoSurfaceTest(Vector3 testCentre, out Vector3 bestFloor, out Vector3 bestNormal)
        {
            if (activeZone)
            {
                if (activeZone.IsInside(testCentre))
                {
                    // Is we are in it we create a cast downwards!
                    Vector3 castPos = testCentre;
                    if (_sphereCastRadius > 0.0f)
                    {
                        RaycastHit foundHit;
                        // The cast runs along the floor's down direction for up to
                        // searchMaxDistance, so walls outside that reach or behind the point are
                        // not found.
                        if (Physics.SphereCast(castPos, _sphereCastRadius, -floorTransform.up, out foundHit, searchMaxDistance, colliderMask.value))
                        {
                            bestFloor = foundHit.point;
                            bestNormal = foundHit.normal;
                            return true;
                        }

                    }
                    else
                    {
                        RaycastHit foundHit;
                        if (Physics.Raycast(castPos, -floorTransform.up, out foundHit, searchMaxDistance, colliderMask.value))
                        {
                            bestFloor = foundHit.point;
                            bestNormal = foundHit.normal;
                            return true;
                        }
                    }

                    // Reached only for a point inside the zone whose cast hit nothing; it then
                    // falls through to the default miss values.
                    Debug.Log("Failed to hit");
                }
            }

            bestFloor = testCentre;
            bestNormal = Vector3.up;
            return false;
        }



    }

    // Handles the idea of a flat plane and the test ball radius on roughly flat ground
    public class StalkerSurfaceDataPlane : StalkerSurfaceData
    {
        public ZoneBase activeZone;
        public ZoneBase optionalExclusionZone;
        public Transform floorTransform;

        private bool initialised = false;

        Quaternion inverseRotation;
        override public void DoInitialiseOnRegister()
        {
            if (initialised == false)
            {
                initialised = true;
                if ( activeZone )
                {
                    inverseRotation = Quaternion.Inverse(floorTransform.rotation);
                }
            }
        }

        override public bool DoSurfaceTest(Vector3 testCentre, out Vector3 bestFloor, out Vector3 bestNormal)
        {
            if (activeZone)
            {
                if (activeZone.IsInside(testCentre))
                {
                    // The exclusion zone is optional: without one, every point in the active zone
                    // is projected.
                    if ( !optionalExclusionZone || !optionalExclusionZone.IsInside(testCentre))
                    {
                        ProjectOnFloor(floorTransform, inverseRotation, testCentre, out bestFloor, out bestNormal);
                        return true;
                    }
                }
            }

            bestFloor = testCentre;
            bestNormal = Vector3.up;
            return false;
        }
    }

    public class StalkerSurfaceDataPlaneAndSphere : StalkerSurfaceData
    {
        public ZoneBase activeZone;
        public ZoneBase optionalExclusionZone;
        public Transform floorTransform;
        public Transform sphereTransform;

        private bool initialised = false;

        Quaternion inverseRotation;
        override public void DoInitialiseOnRegister()
        {
            if (initialised == false)
            {
                initialised = true;
                if (activeZone)
                {
                    inverseRotation = Quaternion.Inverse(floorTransform.rotation);
                }
            }
        }

        Ray ray = new Ray(Vector3.zero, Vector3.zero);

        override public bool DoSurfaceTest(Vector3 testCentre, out Vector3 bestFloor, out Vector3 bestNormal)
        {
            if (activeZone)
            {
                if (activeZone.IsInside(testCentre))
                {
                    if (!optionalExclusionZone || !optionalExclusionZone.IsInside(testCentre))
                    {
                        ProjectOnFloor(floorTransform, inverseRotation, testCentre, out bestFloor, out bestNormal);

                        // If the projected point lies within the sphere, given a radius of half
                        // its x scale, a ray starts two radii below it along the floor's down
                        // direction and is aimed back up. The floor point then moves to the
                        // intersection, while the normal stays the floor's up.
                        if (sphereTransform)
                        {
                            float radius = sphereTransform.localScale.x * 0.5f;
                            float sqrLength = (bestFloor - sphereTransform.position).sqrMagnitude;
                            bool validBall = (sqrLength < radius * radius);

                            if (validBall)
                            {
                                ray.origin = -floorTransform.up * radius * 2f + bestFloor;
                                ray.direction = floorTransform.up;

                                float distance;
                                // The floor point only changes when the intersection helper
                                // reports a positive result; otherwise the flat projection is
                                // kept.
                                if (MathUtils.RayIntersectsSphere(ray, sphereTransform.position, radius, out distance) > 0)
                                {
                                    bestFloor = ray.direction * distance + ray.origin;
                                }
                            }
                        }

                        return true;
                    }
                }
            }

            bestFloor = testCentre;
            bestNormal = Vector3.up;
            return false;
        }

    }

    // Test code for doing surface detection on the round tower
    public class StalkerSurfaceDataRoundTower : StalkerSurfaceData
    {
        /// <summary>
        /// Selects a tower variant.
        /// </summary>
        public enum eStyle
        {
            InsideTower,
            OutsideTower
        }

        public eStyle style;
        public ZoneBase activeZone;
        public ZoneBase exclusionDoorWayZone;
        public Transform floorTransform;
        public float towerHeight = 40f;
        /// <summary>
        /// The radius of the cylinder that wall contacts are mapped onto, measured in the floor's
        /// frame around its origin.
        /// </summary>
        public float innerRadius = 11.0f;

        private bool initialised = false;

        Quaternion inverseRotation;
        override public void DoInitialiseOnRegister()
        {
            if (initialised == false)
            {
                initialised = true;
                if (activeZone)
                {
                    inverseRotation = Quaternion.Inverse(floorTransform.rotation);
                }
            }
        }



        override public bool DoSurfaceTest(Vector3 testCentre, out Vector3 bestFloor, out Vector3 bestNormal)
        {
            if (activeZone)
            {
                if (activeZone.IsInside(testCentre))
                {
                    // Check if we are too near the doorway
                    if (exclusionDoorWayZone && exclusionDoorWayZone.IsInside(testCentre))
                    {

                        ProjectOnFloor(floorTransform, inverseRotation, testCentre, out bestFloor, out bestNormal);

                        return true;
                    }
                    else
                    {
                        Vector3 relativePosition = testCentre - floorTransform.position;
                        relativePosition = inverseRotation * relativePosition;
                        // The horizontal part gives the direction from the tower axis, and the
                        // vertical part is kept as height, clamped to at least 0 below.
                        Vector3 overOnFloor = new Vector3(relativePosition.x, 0, relativePosition.z);
                        float distUpAboveFloor = relativePosition.y;

                        // The normal points from the point back toward the axis. For example, the
                        // local point (5,3,0) with innerRadius 11 gives normal (-1,0,0) and floor
                        // point (11,3,0) on the wall. On the axis itself the horizontal part is
                        // zero, so the normal is zero and the point lands on the axis.
                        Vector3 normal = - overOnFloor.normalized;
                        relativePosition = -normal * innerRadius;
                        relativePosition.y = Mathf.Max( distUpAboveFloor, 0);

                        // Find our arbitary best floor position
                        bestFloor = floorTransform.rotation*relativePosition;
                        bestFloor = bestFloor + floorTransform.position;

                        // Both the point and the normal are rotated back to world space, using the
                        // floor's current rotation.
                        bestNormal = floorTransform.rotation*normal;
                        return true;
                    }
                }
            }

            bestFloor = testCentre;
            bestNormal = Vector3.up;
            return false;
        }

    }
}
