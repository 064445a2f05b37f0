using System.Collections.Generic;

namespace brivatia
{
    /// <summary>
    /// Every fixed step it finds rails near the body, averages their closest points and directions,
    /// clamps the body inside a local box around that point, aligns its yaw, and applies a damped
    /// spring across the rail direction.
    /// </summary>
    public class RailFollower : UnityEngine.MonoBehaviour
    {
        [UnityEngine.Header("Physics")]
        public UnityEngine.Rigidbody dynamicBody;                   // the rigidbody that the motion is applied to

        // there is way too much implicit logic in this object - we should move to explicit transforms to move - not infer them somehow from position/rotation in worldspace as that doesn't really
        // support all use cases. Here transformToMove should be something we explicitly set for the thing to control and we should have a way to draw points from thre instead

        public UnityEngine.Transform transformToMove = null;        // the item in the scene being moved. If not set we use THIS gameObject which is mostly set for when rigidbodies are used

        public enum eTravelAxis
        {
            X,
            Y,
            Z
        }

        [UnityEngine.Header("Movement")]
        public eTravelAxis travelAxis = eTravelAxis.Z;
        [UnityEngine.Tooltip("Mass-relative spring strength multiplier that makes the spring react faster")]
        public float rigidbodySpringMultiplier = 20f;
        [UnityEngine.Tooltip("Critical damping coefficient  to ensure the position control spring does not overshoot (values lower than 1 will allow overshoot, equal to 1 will attempt minimal overshoot, above 1 will undershoot")]
        public float rigidbodyDampingCoefficient = 1f;

        public bool onlyRotateAroundY = false;
        [UnityEngine.Header("Restrictions")]
        [UnityEngine.Tooltip("How far is the rail follower allowed to get from the rail on each axis, in local space?")]
        public UnityEngine.Vector3 maxDistanceFromRail = new UnityEngine.Vector3(0.5f, 0.5f, 1.0f);
        [UnityEngine.Tooltip("If the follower goes past the end of the rail, can it continue or is it restricted to the end of the rail?")]
        public bool restrictToEndOfRail = true;

        private List<PathBase> pathsWithinBounds; // local rail info
        private UnityEngine.Quaternion travelAxisOffsetRotation;

        private UnityEngine.Vector3 closestPositionOnRail = new UnityEngine.Vector3();
        private UnityEngine.Vector3 closestDirectionOnRail = new UnityEngine.Vector3();

        private float singleRailSplineTime = 0.0f;

        public bool hasAnyRailPaths { get { return pathsWithinBounds.Count > 0; } }
        public bool hasSingleRailPath { get { return pathsWithinBounds.Count == 1; } }

        public UnityEngine.Transform referenceTransform { get { return (transformToMove == null) ? transform : transformToMove; } }

        /// <summary>
        /// The reference transform's forward, turned onto the chosen travel axis. It is used to
        /// flip rail directions so they all agree before averaging.
        /// </summary>
        public UnityEngine.Vector3 travelAxisForward { get { return referenceTransform.rotation * (travelAxisOffsetRotation * UnityEngine.Vector3.forward); } }

        private void OnValidate()
        {
            CalculateTravelAxisOffsetRotation();
            // A floor of 0.001 per axis keeps the search bounds and the clamp box from collapsing
            // to zero.
            maxDistanceFromRail = UnityEngine.Vector3.Max(maxDistanceFromRail, new UnityEngine.Vector3(0.001f, 0.001f, 0.001f));
        }

        private void CalculateTravelAxisOffsetRotation()
        {
            switch (travelAxis)
            {
                default:
                case eTravelAxis.Z:
                    travelAxisOffsetRotation = UnityEngine.Quaternion.identity;
                    break;

                case eTravelAxis.X:
                    // LookRotation(right) turns local forward onto +X, so the rest of the code can
                    // treat the travel axis as forward.
                    travelAxisOffsetRotation = UnityEngine.Quaternion.LookRotation(UnityEngine.Vector3.right);
                    break;

                case eTravelAxis.Y:
                    travelAxisOffsetRotation = UnityEngine.Quaternion.LookRotation(UnityEngine.Vector3.up, -UnityEngine.Vector3.forward);
                    break;
            }
        }

        private void Start()
        {
            CalculateTravelAxisOffsetRotation();
            // Created in Start, so the hasAnyRailPaths properties would throw on a null list
            // before Start runs.
            pathsWithinBounds = new List<PathBase>(4);
        }

        private void SetPosition(UnityEngine.Vector3 position)
        {
            if (dynamicBody)
            {
                // With a rigidbody, moves go through MovePosition/MoveRotation so the physics step
                // interpolates them rather than teleporting the transform.
                dynamicBody.MovePosition(position);
            }
            else
            {
                referenceTransform.position = position;
            }
        }

        private void SetRotation(UnityEngine.Quaternion rotation)
        {
            if (onlyRotateAroundY)
            {
                rotation = UnityEngine.Quaternion.Euler(0.0f, rotation.eulerAngles.y, 0.0f);
            }

            if (dynamicBody)
            {
                dynamicBody.MoveRotation(rotation);
            }
            else
            {
                referenceTransform.rotation = rotation;
            }
        }

        private void UpdateRailPaths()
        {
            pathsWithinBounds.Clear();

            // The size is the world-space axis-aligned extent of the local box, so it stays
            // positive and covers the box whatever the rotation.
            Unity.Mathematics.float3 worldSize = Unity.Mathematics.math.abs((Unity.Mathematics.float3)(referenceTransform.right * maxDistanceFromRail.x))
                + Unity.Mathematics.math.abs((Unity.Mathematics.float3)(referenceTransform.up * maxDistanceFromRail.y))
                + Unity.Mathematics.math.abs((Unity.Mathematics.float3)(referenceTransform.forward * maxDistanceFromRail.z));
            UnityEngine.Bounds bounds = new UnityEngine.Bounds(referenceTransform.position, (UnityEngine.Vector3)worldSize);
            PathManager.RailPathsWithinBounds(pathsWithinBounds, bounds);
        }

        private void  UpdateCurrentRailInfo()
        {
            if (hasAnyRailPaths)
            {
                UnityEngine.Vector3 combinedClosestPosition = UnityEngine.Vector3.zero;
                UnityEngine.Vector3 combinedClosestDirection = UnityEngine.Vector3.zero;
                int numContributors = 0;

                foreach (PathBase path in pathsWithinBounds)
                {
                    float currentOnRailSplineTime; // currently used by the single rail code
                    UnityEngine.Vector3 currentClosestPosition; UnityEngine.Vector3 currentClosestDirection; int prevNodeIndex;

                    // Only the last path's time is kept in singleRailSplineTime, which matters
                    // only when there is a single path.
                    path.FindClosestPositionAndDirectionOnPath(referenceTransform.position, 0, out currentOnRailSplineTime, out currentClosestPosition, out currentClosestDirection, out prevNodeIndex);

                    // Paths where the body is at or past either end contribute nothing, so
                    // position and direction keep their previous values if no path is strictly
                    // inside.
                    if ((currentOnRailSplineTime > 0.0f) && (currentOnRailSplineTime < 1.0f)) 
                    {
                        combinedClosestPosition += currentClosestPosition;
                        ++numContributors;

                        // make sure all the directions are aligned before contributing them
                        if (UnityEngine.Vector3.Dot(travelAxisForward, currentClosestDirection) < 0.0f)
                        {
                            currentClosestDirection = -currentClosestDirection;
                        }

                        combinedClosestDirection += currentClosestDirection;
                    }
                    singleRailSplineTime = currentOnRailSplineTime;
                }

                if (numContributors > 0)
                {
                    // Averages the points, e.g. two rails at x = 0 and x = 2 give a target at x =
                    // 1.
                    closestPositionOnRail = combinedClosestPosition / numContributors;
                }

                if (combinedClosestDirection.sqrMagnitude > 0.0f)
                {
                    combinedClosestDirection.Normalize();
                    closestDirectionOnRail = combinedClosestDirection;
                }

                // if we're attached to one rail and allowed to go off the end of it, then set it to no rail once past either end
                if (hasSingleRailPath && (!restrictToEndOfRail))
                {
                    // The list is rebuilt every fixed step, so clearing it here only drops the
                    // rail for the rest of this step.
                    if ((singleRailSplineTime >= 1.0f) || (singleRailSplineTime <= 0.0f ))
                    {
                        pathsWithinBounds.Clear();
                    }
                }
            }
        }

        private void RestrictToRail ()
        {
            if (hasAnyRailPaths) 
            {
                UnityEngine.Vector3 delta = referenceTransform.position - closestPositionOnRail;
                UnityEngine.Vector3 localDelta = referenceTransform.InverseTransformDirection(delta);
                // Clamps only when some local axis goes beyond its limit, so inside the box the
                // body is left to the spring forces.
                if (Unity.Mathematics.math.any(Unity.Mathematics.math.abs((Unity.Mathematics.float3)localDelta) > (Unity.Mathematics.float3)maxDistanceFromRail))
                {
                    localDelta = Unity.Mathematics.math.clamp(localDelta, -maxDistanceFromRail, maxDistanceFromRail);

                    UnityEngine.Vector3 worldLimitedDelta = referenceTransform.TransformDirection(localDelta);

                    SetPosition(closestPositionOnRail + worldLimitedDelta);
                }

                // restrict rotation - X is always going to be wrong because we are restricted to a rail not to a tunnel, Y is the relevant one, Z is partially relevant in some elaborate cases but for now normal dumb
                // logic is in effect here on that axis until we need something elaborate later

                UnityEngine.Vector3 localRailDirection = referenceTransform.InverseTransformDirection(closestDirectionOnRail);
                // Flattening the rail direction in local space restricts yaw only, leaving pitch
                // and roll free.
                localRailDirection.y = 0.0f; // only account for horiztonal rotation, do not restrict pitch.
                if (localRailDirection.sqrMagnitude > UnityEngine.Mathf.Epsilon)
                {
                    localRailDirection.Normalize();

                    UnityEngine.Vector3 restrictedForwardDirection = travelAxisOffsetRotation * UnityEngine.Vector3.forward;

                    // The signed yaw from the rail to the configured travel axis is undone about
                    // the local up axis, so the travel axis ends up lying along the rail.
                    float angleFromRailToFacing = UnityEngine.Vector3.SignedAngle(localRailDirection, restrictedForwardDirection, UnityEngine.Vector3.up);
                    if (UnityEngine.Mathf.Abs(angleFromRailToFacing) > UnityEngine.Mathf.Epsilon)
                    {
                        UnityEngine.Quaternion offsetRotation = UnityEngine.Quaternion.AngleAxis(-angleFromRailToFacing, UnityEngine.Vector3.up);
                        SetRotation(referenceTransform.rotation * offsetRotation);
                    }
                }
            }
        }

        /// <summary>
        /// Only motion across the rail is corrected; the part of the offset and velocity along the
        /// rail is projected out, so the body can move freely along it.
        /// </summary>
        private void ApplyPathFollowForces()
        {
            if (hasAnyRailPaths && dynamicBody)
            {
                // split into projected forward motion attempt on spring and damper
                UnityEngine.Vector3 springDelta = closestPositionOnRail - referenceTransform.position;
                UnityEngine.Vector3 springDeltaProjected = UnityEngine.Vector3.Project(springDelta, closestDirectionOnRail);
                UnityEngine.Vector3 correctiveSpringDelta = springDelta - springDeltaProjected;

                // perform first part of 'critically damped spring' equation to get velocity that would exactly reach the correct position over time
                float effectiveSpringConstant = dynamicBody.mass * rigidbodySpringMultiplier;
                UnityEngine.Vector3 unifiedSpringForce = correctiveSpringDelta * effectiveSpringConstant;

                UnityEngine.Vector3 pointVelocity = dynamicBody.GetPointVelocity(referenceTransform.position);
                UnityEngine.Vector3 pointVelocityProjected = UnityEngine.Vector3.Project(pointVelocity, closestDirectionOnRail);
                UnityEngine.Vector3 correctivePointVelocity = pointVelocity - pointVelocityProjected;

                // critical damping factor is 2 * sqrt ( mass * effectiveSpringConstant )
                float criticalDampingFactor = UnityEngine.Mathf.Sqrt(dynamicBody.mass * effectiveSpringConstant)*2.0f*rigidbodyDampingCoefficient;

                UnityEngine.Vector3 unifiedDampingForce = -correctivePointVelocity * criticalDampingFactor;

                dynamicBody.AddForceAtPosition(unifiedSpringForce + unifiedDampingForce, referenceTransform.position);
            }
        }

        /// <summary>
        /// The order matters: rails are found, then averaged, and that rail info is then used by
        /// the clamp and the forces.
        /// </summary>
        private void FixedUpdate()
        {
            UpdateRailPaths();
            UpdateCurrentRailInfo();
            RestrictToRail();
            ApplyPathFollowForces();
        }
    }
}
