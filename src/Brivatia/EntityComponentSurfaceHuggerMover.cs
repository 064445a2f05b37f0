/*
 * Steers a SurfaceHugger toward the mover's target each frame by setting its forward speed and yaw
 * speed and then stepping it by hand. OnUpdate picks a desired speed from distance and facing, a
 * turn rate from the signed angle to the target, and, once in range, an optional turn toward
 * targetYaw. Speed eases toward the desired value at separate acceleration and deceleration rates.
 * OnReset must run before updates so that the hugger is stepped only from here. OnReachedTarget
 * fires once the entity has stopped in range, stopped asking to turn and, if a yaw goal is set,
 * faced it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/EntityComponentSurfaceHuggerMover")]
    public class EntityComponentSurfaceHuggerMover : EntityComponentSimpleMover
    {
        [Header("Surface Hugger we control")]
        public SurfaceHugger surfaceHugger;
        [Header("Simple Movement Controls")]
        public float		acceleration = 1.0f;
        public float		decceleration = 4.0f;
        public float		maxSpeed = 1.0f;
        float				minSpeed = -1.0f;
        
        [Header("Specify how we should slow down as we get near to target")]
        public float       slowSpeedAtDistance = 2.0f;
        public float stopWhenInRange = 1.0f;
        [Header("Turn speed and when to move")]
        public float	turnSpeed = 360.0f; 
        /// <summary>
        /// Forward motion is only requested while the absolute angle to the target is below this
        /// many degrees, so the entity turns in place first.
        /// </summary>
        public float    dontMoveWhenFacingAwayAngle = 30.0f;

        /// <summary>
        /// Smoothing time in seconds for easing yaw speed toward its desired value;
        /// _yawSpeedVelocity carries SmoothDamp's running state between frames.
        /// </summary>
        protected float     yawSpeedDampPeriod = 0.1f;
        /// <summary>
        /// Degrees of tolerance when checking the final facing against targetYaw.
        /// </summary>
        protected float     targetYawThreshold = 1.0f;
        protected float _yawSpeedVelocity;

        /// <summary>
        /// Scaled by the current movement scale; for example, maxSpeed 1 with a scale of 0.5 gives
        /// 0.5.
        /// </summary>
        public virtual float MaxSpeed => CurrentMovementScale * maxSpeed;
        /// <summary>
        /// After the base reset, the hugger's own update is disabled and it is restarted, which
        /// leaves OnUpdate's call to surfaceHugger.OnUpdate as its per-frame step.
        /// </summary>
        public override void OnReset()
        {
            base.OnReset();

            surfaceHugger.DisableUnityUpdate();
            surfaceHugger.OnStart();
        }

        bool angleAwayNegative = false;
        int angleAwayCounter = 0;
        float lastAngleAwayTarget = 0;

        const int angleAwayThreshold = 4;

        /// <summary>
        /// True when the sign of angleAway differs from the stored angleAwayNegative flag; an angle
        /// of exactly zero never counts as a change.
        /// </summary>
        bool HasAngleAwaySignChanged(float angleAway)
        {
            if (angleAwayNegative == true && angleAway > 0)
                return true;
            if (angleAwayNegative == false && angleAway < 0)
                return true;

            return false;
        }

        /// <summary>
        /// Snaps the owner straight to the target position when a target is set, with no speed or
        /// turn limits.
        /// </summary>
        void OnLockToTarget(float elapsed)
        {
            if (hasTarget)
            {
                Vector3 position = GetTargetPosition();
                owner.MoveToNewPosition(position);
            }
        }

        public override void OnUpdate(float elapsed)
        {
            if (gameObject.activeInHierarchy == false)
                return;

            if (elapsed <= 0)
                return;

            if (hasTarget)
            {
                bool		reachedTarget = false;
                Vector3		targetPosition = GetTargetPosition();

                float		desiredSpeed = 0;
                Vector3		forward = owner.PositionTracker.forward;
                Vector3		diff = targetPosition - owner.PositionTracker.position;
                // The angle is signed about the entity's up axis, so its sign says which way to
                // turn.
                float		angleToTarget = Vector3.SignedAngle(forward, diff, owner.PositionTracker.up);
                float		wantedTurnSpeed = 0;
                float		desiredTurnSpeed = 0;
                float       distanceSqr = diff.magnitude;

                if (CurrentMovementScale > 0f && Mathf.Abs(angleToTarget) < dontMoveWhenFacingAwayAngle)
                {
                    // When the stop radius lies inside the slow-down radius, speed comes from
                    // distance through Utils.RangeToRange over 0..slowSpeedAtDistance onto
                    // 0..MaxSpeed; otherwise it is full speed or nothing at the stop radius.
                    if (stopWhenInRange <= slowSpeedAtDistance)
                    {
                        desiredSpeed = Utils.RangeToRange(distanceSqr, 0, slowSpeedAtDistance, 0, MaxSpeed);
                    }
                    else
                    {
                        if (distanceSqr <= stopWhenInRange)
                        {
                            desiredSpeed = 0;
                        }
                        else
                        {
                            desiredSpeed = MaxSpeed;
                        }
                    }
                }

                // Within stopWhenInRange the target counts as reached, and forward speed is zeroed
                // whatever the facing branch chose.
                if (distanceSqr <= stopWhenInRange)
                {
                    reachedTarget = true;
                    desiredSpeed = 0f;
                }

                if (CurrentMovementScale > 0f && !reachedTarget)
                {
                    if (angleToTarget != 0)
                    {
                        // This is a 10 degree dead zone: only angles beyond ±10 ask for full
                        // turnSpeed in that direction. Inside it the desired turn is 0, and
                        // SmoothDamp eases the hugger's current yaw speed toward that.
                        if (angleToTarget > 10)
                        {
                            desiredTurnSpeed = turnSpeed;
                        }
                        else if (angleToTarget < -10)
                        {
                            desiredTurnSpeed = -turnSpeed;
                        }
                    }
                    wantedTurnSpeed = Mathf.SmoothDamp(surfaceHugger.yawSpeed, desiredTurnSpeed, ref _yawSpeedVelocity, yawSpeedDampPeriod);
                }

                // Once in range with a yaw goal, the entity turns to cover half the remaining
                // angle per frame, capped at turnSpeed. Example: 20 degrees left over a 0.02 s
                // frame gives 20 / 0.02 * 0.5 = 500, which is clamped to 360 with its sign kept.
                if (CurrentMovementScale > 0f & reachedTarget & yawActive)
                {
                    float yawDiff = Mathf.DeltaAngle(surfaceHugger.transform.eulerAngles.y, targetYaw);
                    if (Mathf.Abs(yawDiff) > targetYawThreshold)
                    {
                        wantedTurnSpeed = yawDiff / elapsed * 0.5f;
                        wantedTurnSpeed = Mathf.Min(Mathf.Abs(wantedTurnSpeed), turnSpeed) * Mathf.Sign(wantedTurnSpeed);
                    }
                }

                // Accelerating and braking use different rates; the step per frame is the chosen
                // rate times elapsed.
                float       accelToUse = currentSpeed < desiredSpeed ? acceleration : decceleration;
                currentSpeed = Utils.ApproachPerFrame(currentSpeed, desiredSpeed, accelToUse * elapsed);

                surfaceHugger.forwardSpeed = currentSpeed;
                surfaceHugger.yawSpeed = wantedTurnSpeed;

                surfaceHugger.OnUpdate(elapsed);

                if (diff.sqrMagnitude <= stopWhenInRange * stopWhenInRange)
                {
                    reachedTarget = true;
                }

                bool targetYawReached;
                if (yawActive == false)
                {
                    targetYawReached = true;
                }
                else
                {
                    targetYawReached = Mathf.Abs(Mathf.DeltaAngle(surfaceHugger.transform.eulerAngles.y, targetYaw)) <= targetYawThreshold;
                }

                // Arrival is reported only when speed has reached exactly 0, no turn is being
                // asked for, and the yaw goal, if any, is within targetYawThreshold.
                if ((reachedTarget && currentSpeed == 0 && desiredTurnSpeed == 0) && targetYawReached == true)
                {
                    OnReachedTarget();
                }

                if (HelperEditorSettings.ShowNavigationDebugInfo(owner))
                {
                    DebugManager.DrawArrow(OwnerPositionTracker.position, targetPosition, Color.red);
                }
            }
        }
        public override bool GetDebug(out string text)
        {
            text = string.Format("{0} {1} {2}ms\n", this.GetType().ToString(), hasTarget ? "Moving" : "No Target", currentSpeed);
            return true;
        }
    }
}
