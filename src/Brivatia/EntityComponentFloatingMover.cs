/*
 * Moves an entity through world space in straight lines, with no floor detection or gravity. Each
 * OnUpdate with a target and no brakes does three things: it picks a speed from the flat distance
 * to the target, gated by how far the heading points away, damps the heading yaw toward the
 * target, and builds a wanted velocity along the flattened heading. The stored velocity then moves
 * toward that wanted velocity at the acceleration rate, which is multiplied while braking. The
 * entity is shifted by velocity times elapsed. The heading lives either on the position tracker,
 * when faceDirectionOfTravel is set, or only in _headingRotation, so steering can differ from the
 * entity's visible rotation. OnReset copies the tracker rotation into the heading.
 */
using UnityEngine;
using Brivatia;
using Brivatia.SortUtils;
#pragma warning disable 1591

namespace brivatia
{
    /// <summary>
    ///     Basic mover that is very simple to move objects around in worldspace 
    /// </summary>
    [AddComponentMenu("brivatia/Entity/EntityComponentFloatingMover")]
    public class EntityComponentFloatingMover : EntityComponentSimpleMover
    {
        /// <summary>
        /// The largest change in velocity per second that Vector3.MoveTowards may apply to
        /// currentVelocity.
        /// </summary>
        [Header("How quicly we acclerate in m/s")]
        public float acceleration = 1;

        /// <summary>
        /// While ExternalBrakesApplied is set, acceleration is multiplied by this: 1 times 8 by
        /// default gives 8 per second.
        /// </summary>
        [Header("Want this to stop sharply when told to brake?")]
        public float brakingAccelerationMultiplier = 8;

        [Header("Max speed in m/s")]
        public float maxSpeed = 1;

        [Header("Do we rotate to face the way we are going?")]
        public bool faceDirectionOfTravel;

        /// <summary>
        /// Speed ramps between zero distance and slowSpeedAtDistance. Inside stopWhenInRange the
        /// target counts as reached and speed is zeroed.
        /// </summary>
        [Header("These values cap the speed as we get near to target")]
        public float slowSpeedAtDistance = 2.0f;
        public float stopWhenInRange = 1.0f;

        [Header("Turn speed and when to move")]
        public float turnSpeed = 360;

        /// <summary>
        /// If the heading is this many degrees or more from the target direction, speed stays zero,
        /// but the heading still turns toward the target.
        /// </summary>
        public float dontMoveWhenFacingAwayAngle = 30.0f;

        /// <summary>
        /// Velocity state that Mathf.SmoothDampAngle keeps across frames for the heading yaw.
        /// </summary>
        protected float _yawSpeedVelocity;

        /// <summary>
        /// Persists between frames and changes only through MoveTowards, so starts and stops ease
        /// instead of jumping.
        /// </summary>
        protected Vector3 currentVelocity;

        /// <summary>
        /// Smoothing time for the heading yaw.
        /// </summary>
        protected float yawSpeedDampPeriod = 0.25f;

        /// <summary>
        /// Multiplies maxSpeed. A value of zero or less also blocks forward speed entirely.
        /// </summary>
        protected float movementGlobalScale = 1.0f;

        /// <summary>
        /// While true, steering toward the target is skipped and the wanted velocity is zero, so
        /// the entity decelerates at the braking rate.
        /// </summary>
        public bool ExternalBrakesApplied { get; set; }

        private float forwardSpeed;
        private bool angleAwayNegative;
        private int angleAwayCounter;
        private float lastAngleAwayTarget;
        private const int angleAwayThreshold = 4;

        private Quaternion _headingRotation = Quaternion.identity;

        private bool VisualYawHoldDirectionOfTravel => (faceDirectionOfTravel);

        /// <summary>
        /// With faceDirectionOfTravel set, the heading is read from the position tracker; otherwise
        /// it comes from the private _headingRotation.
        /// </summary>
        private Quaternion OurHeadingRotation => (VisualYawHoldDirectionOfTravel) ? owner.PositionTracker.rotation : _headingRotation;
        private Vector3 CurrentForward => (VisualYawHoldDirectionOfTravel) ? owner.PositionTracker.forward : OurHeadingRotation * Vector3.forward;
        private float CurrentYaw => OurHeadingRotation.eulerAngles.y;

        /// <summary>
        /// In face-direction mode the owner is rotated and the value is also stored in
        /// _headingRotation. Turning the flag off then continues from the same heading. Otherwise
        /// only the private heading changes and the entity's visible rotation is untouched.
        /// </summary>
        private void SetHeadingRotation(Quaternion rotation)
        {
            if (VisualYawHoldDirectionOfTravel)
            {
                owner.MoveToNewRotation(rotation);
                _headingRotation = rotation;
            }
            else
            {
                _headingRotation = rotation;
            }
        }

        public virtual float MaxSpeed
        {
            get { return movementGlobalScale * maxSpeed; }
        }

        public override void OnReset()
        {
            base.OnReset();

            // Seeds the heading from the tracker, so the first damped turn starts from the
            // entity's real yaw rather than from identity.
            _headingRotation = OwnerPositionTracker.rotation;
        }


        /// <summary>
        /// Compares the sign of angleAway against the stored angleAwayNegative flag. An angle of
        /// exactly zero never counts as a change.
        /// </summary>
        private bool HasAngleAwaySignChanged(float angleAway)
        {
            if (angleAwayNegative && angleAway > 0)
            {
                return true;
            }
            else if (!angleAwayNegative && angleAway < 0)
            {
                return true;
            }

            return false;
        }


        public override void OnUpdate(float elapsed)

        {
            // While inactive in the hierarchy nothing runs, and currentVelocity keeps its last
            // value.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // Stays zero when there is no target or brakes are on, so the MoveTowards step below
            // slows the entity down.
            Vector3 velocityToUse = Vector3.zero;

            if (hasTarget && !ExternalBrakesApplied)
            {
                bool hasReachedTarget = false;

                Vector3 potentialFinalTargetPoint = GetTargetPosition();

                float currentSpeed = 0.0f;

                Vector3 currentForward = CurrentForward;
                // The stop check measures to ReachableTargetPosition, while direction and the ramp
                // use GetTargetPosition.
                Vector3 wantedTargetPoint = ReachableTargetPosition - owner.PositionTracker.position;

                float distanceToTarget = wantedTargetPoint.magnitude;

                Vector3 toTarget = potentialFinalTargetPoint - owner.PositionTracker.position;
                Vector3 toTargetProjectedOnPitchlessPlaneBecauseThisCharacterOnlyHasAYawDimension = new Vector3(toTarget.x, 0, toTarget.z);
                // This is the target direction as a world yaw, measured from +Z about world up,
                // and it becomes the heading goal. angleAway below is relative to the current
                // heading and only gates movement.
                var angleAwayActualInTargetSpace = Vector3.SignedAngle(Vector3.forward, toTargetProjectedOnPitchlessPlaneBecauseThisCharacterOnlyHasAYawDimension, Vector3.up);

                var angleAway = Vector3.SignedAngle(currentForward, toTargetProjectedOnPitchlessPlaneBecauseThisCharacterOnlyHasAYawDimension, owner.PositionTracker.up);

                if ((movementGlobalScale > 0) && Mathf.Abs(angleAway) < dontMoveWhenFacingAwayAngle)
                {
                    {
                        var distanceToLocalTarget = toTargetProjectedOnPitchlessPlaneBecauseThisCharacterOnlyHasAYawDimension.magnitude;

                        if (stopWhenInRange <= slowSpeedAtDistance)
                        {
                            // Passes the flat distance through RangeToRange with ranges 0 to
                            // slowSpeedAtDistance and 0 to MaxSpeed. When the stop radius is
                            // larger than the slow distance, full MaxSpeed is used instead.
                            currentSpeed = distanceToLocalTarget.RangeToRange(0, slowSpeedAtDistance, 0, MaxSpeed);
                        }
                        else
                        {
                            currentSpeed = MaxSpeed;
                        }


                        // We don't consider it done till we are out of range completely and THEN stopped - othwerwise we pop over
                        if (distanceToTarget <= stopWhenInRange)
                        {
                            hasReachedTarget = true;
                            currentSpeed = 0.0f;
                        }
                    }
                }

                // This reach test uses the flat distance to the final target and does not depend
                // on facing, so it can succeed even when the gate above blocked movement.
                if (toTargetProjectedOnPitchlessPlaneBecauseThisCharacterOnlyHasAYawDimension.sqrMagnitude <= (stopWhenInRange * stopWhenInRange))
                {
                    hasReachedTarget = true;
                }

                // Compares the inherited currentSpeed member, not the local speed computed above,
                // before reporting arrival.
                if (hasReachedTarget && this.currentSpeed == 0)
                {
                    OnReachedTarget();
                }

                // Flattened so a tilted heading cannot add vertical movement. Velocity is always
                // horizontal along the heading.
                Vector3 horizontalForward = CurrentForward;

                horizontalForward.y = 0;
                horizontalForward.Normalize();

                velocityToUse = (horizontalForward) * currentSpeed;

                var wantedAngle = angleAwayActualInTargetSpace;

                // Maintain positive single direction yaw - so you never look at something by swapping to the negative and spinning through 360 degrees
                wantedAngle = Mathf.SmoothDampAngle(OurHeadingRotation.eulerAngles.y, angleAwayActualInTargetSpace, ref _yawSpeedVelocity, yawSpeedDampPeriod);
                SetHeadingRotation(Quaternion.AngleAxis(wantedAngle, Vector3.up));
            }

            //----------------


            if (hasTarget && HelperEditorSettings.ShowNavigationDebugInfo(owner))
            {
                var top = GetTargetPosition();

                DebugManager.DrawArrow(OwnerPositionTracker.position, top, ExternalBrakesApplied ? Color.red : Color.green);
            }

            // Apply acceleration adjustment
            {
                // Example: acceleration 1 and elapsed 0.02 change the velocity by at most 0.02 per
                // frame. With brakes and the default multiplier the change is 0.16.
                var localAcceleration = this.acceleration;

                if (ExternalBrakesApplied)
                {
                    localAcceleration = localAcceleration * brakingAccelerationMultiplier;
                }

                currentVelocity = Vector3.MoveTowards(currentVelocity, velocityToUse, elapsed * localAcceleration);
            }

            //----------------
            if (currentVelocity != Vector3.zero)
            {
                DoMovement(elapsed, elapsed * currentVelocity);
            }
        }

        /// <summary>
        /// Adds the offset straight to the world position. No floor, gravity or collision check is
        /// done here.
        /// </summary>
        private void DoMovement(float elapsed, Vector3 horizontalMovement)
        {
            // That's no way to move a ship
            var worldPosition = owner.WorldPosition + horizontalMovement;

            {
                owner.MoveToNewPosition(worldPosition);
            }
        }

        //----------------


        public override bool GetDebug(out string text)
        {
            // Always returns true. Without a target it reports only the idle label.
            if (!hasTarget)
            {
                text = "[Floating-Idle]";
                return true;
            }

            text = string.Format("Floater:[{0} {1:0.0}ms]", (hasTarget) ? "Moving" : "No Target", currentSpeed);
            return true;
        }
    }
}
