namespace brivatia
{
    /// <summary>
    /// Restrict this item to a rail or nearest rail
    /// </summary>
    [UnityEngine.ExecuteInEditMode]
    public class RestrictToPath : UnityEngine.MonoBehaviour
    {
        public enum eMode
        {
            RestrictToSpecificPath,
            RestrictToNearestPath
        }

        public eMode mode;  // restrict to a specific in scene path in auth or when a path is withing a certain range of the object to use in runtime

        [ConditionalHide( "mode", ConditionalHideAttribute.Comparer.Equals, 0 )]     // only hook in user path if mode requires it
        public PathBase path;       // the path instance to apply restriction to

        [ConditionalHide( "mode", ConditionalHideAttribute.Comparer.Equals, 1 )]     // only show if mode has a path in which case can just put range here
        public float joinPathRange = 0.5f;              // radius to join a path if runtime searching 
        [ConditionalHide("mode", ConditionalHideAttribute.Comparer.Equals, 1)]     // only show if mode has a path in which case can just put range here
        public float leavePathRange = 0.6f;             // radius to join a path if runtime searching (higher than join so anything on us doesn't hop path)

        [UnityEngine.Header("Ignore the height of the path")]
        public bool doNotSetYAxis = false;      // when on a track - set to false, on a rail or a plane this should be on 

        [UnityEngine.Header("Set rotation too?")]
        public bool setYawFromDirection = true;        // should the transform be aligned with the path while restricted to it?

        [UnityEngine.Header("Set how far from the path we are allowed to deviate")]
        [UnityEngine.Range(0,10)]
        public float allowedDistanceFromPathXZ = 0.00f;     // distance on XZ we want to keep from path spline

        public bool allowComeOffStart = false, allowComeOffEnd = false;
        [UnityEngine.Header("To only use a section of path set the path sub range here")]
        [MinMaxAttribute(0, 1)]
        public UnityEngine.Vector2 usePathSubRange = new UnityEngine.Vector2(0, 1);

        [UnityEngine.Header("Set a lerpRate if you want to smoothly lerp to new position rather than snap each frame")]
        [UnityEngine.Range(0, 10)]
        public float lerpPositionRate = 0.0f;   // set to something for smooth movement to new set point

        [UnityEngine.Header("Leave blank to control this gameObject or explicitly set object/spawner component/ref etc of object to control here")]
        public UnityEngine.Object optionalTarget = null;

        [UnityEngine.Header("If you need an offset from path at a local transform to use for offset here")]
        public UnityEngine.Transform optionalPathOffset = null; // if you wish to restrict to the path at a different location (i.e the wheel  child of a vehicle) do so with an offset transform

        [UnityEngine.Header("If the restricted item has a rigidbody set it here and we can kill it's motion when it gets restricted")]
        public UnityEngine.Rigidbody rigidbodyUnderControl = null;

        public enum eRigidbodyControlMode
        {
            KillVelocity,       // on a rigidbody item this kills off angular or linear motions explicitly - simple but won't maintain momentum as expected
            GenerateForces      // on a rigidbody this generates forces to control it so it works with momentum and may not be super accurate 
        }
        [UnityEngine.Tooltip("Mass-relative spring strength multiplier that makes the spring react faster")]
        [ConditionalHide("isUsingForcesToRestrictToPath", NonDataProperty = true)]
        public float rigidbodyControlSpringMultiplier = 20f;
        [UnityEngine.Tooltip("Critical damping coefficient  to ensure the position control spring does not overshoot (values lower than 1 will allow overshoot, equal to 1 will attempt minimal overshoot, above 1 will undershoot")]
        [ConditionalHide("isUsingForcesToRestrictToPath", NonDataProperty = true)]
        public float rigidbodyControlDampingCoefficient = 1f;

        [ConditionalHide("rigidbodyUnderControl", comparer = ConditionalHideAttribute.Comparer.IsNotNull)]     // only show when defined
        public eRigidbodyControlMode rigidbodyControlMode = eRigidbodyControlMode.KillVelocity;

        private UnityEngine.Transform runtimeTarget = null;


        /// <summary>
        /// Read by the ConditionalHide attributes by name to show the spring settings only while
        /// force mode is in use.
        /// </summary>
        public bool isUsingForcesToRestrictToPath { get { return rigidbodyUnderControl && (rigidbodyControlMode == eRigidbodyControlMode.GenerateForces); } }

        private void Update()
        {
            bool wasClipped = false;
            DoUpdate(UnityEngine.Time.deltaTime, out wasClipped);
        }

        /// <summary>
        /// A zero elapsed makes DoUpdate skip the force, so a manual update only snaps or rotates.
        /// The update flag compares this object's transform, which can differ from runtimeTarget.
        /// </summary>
        public void DoManualUpdate(out bool positionWasUpdated, out bool wasClippedToEnd)
        {
            if (!isActiveAndEnabled)
            {
                wasClippedToEnd = false;
                positionWasUpdated = false;
                return;
            }

            var prev = transform.position;

            DoUpdate(0.0f, out wasClippedToEnd);

            positionWasUpdated = prev != transform.position;
        }

        /// <summary>
        /// Measures straight-line distance from the target to the closest point on the path,
        /// compared in squared form against the range.
        /// </summary>
        private bool WithinRangeOfPath(PathBase path, float range)
        {
            var closest = path.FindClosestPosition(runtimeTarget.position, 1);
            return (runtimeTarget.position - closest).sqrMagnitude <= range * range;
        }

        protected void DoUpdate(float elapsed, out bool wasClippedToEnd )
        {
            wasClippedToEnd = false;    // proprety defined this way so that other code can ask parent if this component reached end of track = parent is expecting this variable to be set by thsi component

            // Resolved once and then cached; if resolution fails it is retried on every update.
            if (runtimeTarget == null)
            {
                if (optionalTarget)
                {
                    runtimeTarget = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLink<UnityEngine.Transform>(optionalTarget);
                }
                else if (runtimeTarget == null)
                {
                    runtimeTarget = this.transform;
                }

                if (!runtimeTarget)
                {
                    return;
                }
            }

            // Join and leave use different ranges (0.5 against 0.6 by default), so a target near
            // the boundary does not keep joining and dropping the same path.
            if (mode == eMode.RestrictToNearestPath)
            {
                if (path)
                {
                    if (!path.isActiveAndEnabled)
                    {
                        path = null;
                    }
                    else if (!WithinRangeOfPath(path, leavePathRange))
                    {
                        path = null;
                    }
                }

                PathBase closestPath;
                // Only searches when no path is held, so an attached path keeps priority over one
                // that has come closer.
                if (!path && PathManager.IsInsidePathBounds(runtimeTarget.position, true, out closestPath))
                {
                    if (WithinRangeOfPath(closestPath, joinPathRange))
                    {
                        path = closestPath;
                    }
                }
            }

            if (path)
            {
                if (rigidbodyUnderControl && (rigidbodyControlMode == eRigidbodyControlMode.GenerateForces))
                {
                    // The sub range is used only for a specific path; a path found by the nearest
                    // search is always treated as a whole.
                    UnityEngine.Vector2 subrange = (mode == eMode.RestrictToSpecificPath) ? usePathSubRange : new UnityEngine.Vector2(0, 1);

                    float currentOnRailSplineTime; UnityEngine.Vector3 currentClosestPosition; UnityEngine.Vector3 currentClosestDirection; int prevNodeIndex;
                    if (path.FindClosestPositionAndDirectionOnPath(runtimeTarget.position, 0, subrange.x, subrange.y, out currentOnRailSplineTime, out currentClosestPosition, out currentClosestDirection, out prevNodeIndex))
                    {
                        UnityEngine.Vector3 springDelta = currentClosestPosition - runtimeTarget.position;
                        UnityEngine.Vector3 springDeltaProjected = UnityEngine.Vector3.Project(springDelta, currentClosestDirection);
                        UnityEngine.Vector3 correctiveSpringDelta = springDelta - springDeltaProjected;

                        // perform first part of 'critically damped spring' equation to get velocity that would exactly reach the correct position over time
                        float effectiveSpringConstant = rigidbodyUnderControl.mass * rigidbodyControlSpringMultiplier;
                        UnityEngine.Vector3 unifiedSpringForce = correctiveSpringDelta * effectiveSpringConstant;

                        UnityEngine.Vector3 pointVelocity = rigidbodyUnderControl.GetPointVelocity(runtimeTarget.position);
                        UnityEngine.Vector3 pointVelocityProjected = UnityEngine.Vector3.Project(pointVelocity, currentClosestDirection);
                        UnityEngine.Vector3 correctivePointVelocity = pointVelocity - pointVelocityProjected;
                        // critical damping factor is 2 * sqrt ( mass * effectiveSpringConstant )
                        float criticalDampingFactor = UnityEngine.Mathf.Sqrt(rigidbodyUnderControl.mass*effectiveSpringConstant)*2.0f*rigidbodyControlDampingCoefficient;

                        UnityEngine.Vector3 unifiedDampingForce = -correctivePointVelocity * criticalDampingFactor;

                        // Forces are applied only when time has passed, but the yaw correction
                        // below still runs at zero elapsed.
                        if (elapsed > 0)
                        {
                            rigidbodyUnderControl.AddForceAtPosition(unifiedSpringForce + unifiedDampingForce, runtimeTarget.position);
                        }

                        // could set rotational velocity on Y axis to set the rotation to a pure spinning motion to get it up to the same height as the movement and rotation it is on - which with a force based controller is still
                        // technically the correct thing to do but fiddly without hacking rotational velocity in.
                        if (setYawFromDirection)        // note: this is useful for vehicles as it tweaks them to turn side to side with
                        {
                            UnityEngine.Vector3 localRailDirection = runtimeTarget.InverseTransformDirection(currentClosestDirection);
                            localRailDirection.y = 0.0f; // only account for horiztonal rotation, do not restrict pitch.
                            if (localRailDirection.sqrMagnitude > 0.0f)
                            {
                                localRailDirection.Normalize();

                                // With an offset transform, that offset's local forward is lined
                                // up with the rail instead of the body's forward.
                                UnityEngine.Vector3 restrictedForwardDirection = (optionalPathOffset) ? (optionalPathOffset.localRotation * UnityEngine.Vector3.forward) : UnityEngine.Vector3.forward;

                                float angleFromRailToFacing = UnityEngine.Vector3.SignedAngle(localRailDirection, restrictedForwardDirection, UnityEngine.Vector3.up);
                                if (UnityEngine.Mathf.Abs(angleFromRailToFacing) > UnityEngine.Mathf.Epsilon)
                                {
                                    UnityEngine.Quaternion offsetRotation = UnityEngine.Quaternion.AngleAxis(-angleFromRailToFacing, UnityEngine.Vector3.up);
                                    rigidbodyUnderControl.MoveRotation(runtimeTarget.rotation * offsetRotation);
                                }
                            }
                        }
                    }
                }
                else
                {
                    bool _doNotSetYAxis = doNotSetYAxis;
                    // When the body has vertical speed it keeps control of its height, so being
                    // pinned to the path does not cancel a fall or a jump.
                    if (rigidbodyUnderControl && (rigidbodyUnderControl.velocity.y != 0))       // ignore doNotSetYAxis if falling or jumping so they stay on and fall properly etc
                    {
                        _doNotSetYAxis = true;
                    }

                    // if you are restricted to the path this will find the closest part and limit you to that
                    // the oly params really there are - position - you may offset it optically with the options offset  - you HAVE to set this to the object you want to manipulate
                    // allowed distance is how far away from path you can be in XZ direction - Y direction is always setable so Y = height=
                    // subrange is the range on the track you want to restict to - often 0-1 but can be restricted down to contain only a small band of the track which does produce odd results with plane variables in the path param
                    UnityEngine.Vector3 oldPos = runtimeTarget.position;
                    // Passing -1 tells DoRestrictToPath that this end is open; otherwise the sub
                    // range limit applies. The sub range is used here in both modes.
                    float remappedToAllowedStart = allowComeOffStart ? -1 : usePathSubRange.x;
                    float remappedToAllowedEnd = allowComeOffEnd ? -1 : usePathSubRange.y;
                    bool didClip = path.DoRestrictToPath( runtimeTarget, setYawFromDirection, _doNotSetYAxis, allowedDistanceFromPathXZ, optionalPathOffset, out UnityEngine.Vector3 restrictionDirectionVector, out wasClippedToEnd, remappedToAllowedStart, remappedToAllowedEnd, elapsed, lerpPositionRate);
                    // Uses a non-short-circuit &, so didClip is read even with no rigidbody; the
                    // result is the same.
                    if ((oldPos != runtimeTarget.position) && rigidbodyUnderControl & didClip)
                    {
                        UnityEngine.Vector3 velocity = rigidbodyUnderControl.velocity;
                        velocity.y = 0;
                        restrictionDirectionVector.y = 0;
                        if ((velocity != UnityEngine.Vector3.zero) && (restrictionDirectionVector != UnityEngine.Vector3.zero))
                        {
                            restrictionDirectionVector = restrictionDirectionVector.normalized;

                            // ad hoc logic for lateral slipping on platforms
                            // 90 degreee lateral slip on path should now be full removed velocity in that direction - like you would expect in the game space
                            float len = velocity.magnitude;
                            velocity = velocity.normalized;

                            // The restriction direction is flipped to the same side as the
                            // velocity, so the angle used below is at most 90 degrees.
                            if (UnityEngine.Vector3.Angle(velocity, restrictionDirectionVector) > 90.0f)
                            {
                                restrictionDirectionVector = -restrictionDirectionVector;
                            }
                            float magt = 0.0f;
                            float t = UnityEngine.Mathf.Abs(UnityEngine.Vector3.Angle(velocity, restrictionDirectionVector));
                            if (t < 90.0f)
                            {
                                // Keeps a share of 1 - sin(angle) of the speed, so moving straight
                                // along the restriction keeps all of it, 30 degrees keeps half,
                                // and moving square to it keeps none.
                                magt = 1.0f - UnityEngine.Mathf.Sin(UnityEngine.Mathf.Deg2Rad * t);
                            }
                            float prevVel = rigidbodyUnderControl.velocity.y;
                            var twx = restrictionDirectionVector * len * magt;
                            // Only the horizontal velocity is redirected; the previous vertical
                            // velocity is put back unchanged.
                            twx.y = prevVel;
                            rigidbodyUnderControl.velocity = twx;
                        }
                    }
                }
            }
        }
    }
}
