/*
 * Makes a character slide down steep slippery slopes. Ready waits out a cooldown, then starts a
 * slide once the floor is steep enough on slippery ground for a short delay. Active moves the
 * owner down the slope at a speed that rises to a cap, and casts a ray ahead to catch a flattening
 * floor or a drop. A flat floor or a drop switches to an exit mode that slows down or carries
 * momentum until the animator is back on loco or idle. Finish then resets the triggers and returns
 * to Ready. CheckFallenOntoSlope lets a landing start a slide directly, and all modes share the
 * signed slope value, slide speed, 180-turn request and mode timer.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using brivatia;
using Brivatia;

namespace brivatia
{
    public class EntityComponentSlipSlide : EntityComponent
    {
        [Header("EntityComponentSlipSlide")]
        public Rigidbody owningRigidBody;
        [NonSerialized]
        public StateDrivenCharacterBase stateDrivenCharacterBase;

        [Header("How we trigger (and stop) a slide")]
        public float floorPitchTriggeringSlide = 30.0f;
        public float floorPitchStoppingSlide = 24.0f;
        /// <summary>
        /// Used only by CheckFallenOntoSlope, together with minFallHeightOntoSlopeCausingSlide, so
        /// landings trigger slides on gentler slopes than walking does.
        /// </summary>
        public float floorPitchTriggerSlideFromFall = 10.0f;
        public float minFallHeightOntoSlopeCausingSlide = 1.0f;

        [Header("Give a little grace period before slipping")]
        public float delayBeforeSlipWhenRunningDownSlope = 0.2f;
        public float delayBeforeSlipWhenRunningUpSlope = 0.2f;

        [Header("How player slides down slope")]
        public float maxSlipVelocity = 6.0f;
        public float slipAcceleration = 2.0f;
        /// <summary>
        /// Used only while exiting on a flat floor. With the defaults, 6 drops to 0 in 0.75 s.
        /// </summary>
        private float _postSlipDeceleration = 8.0f;

        /// <summary>
        /// Mirrors modeTimer while Active. It is set before the timer advances, so it reads 0 on
        /// the first Active frame. It returns to 0 when an exit completes or on OnReset.
        /// </summary>
        public float activeSlideTime{ get; protected set; }

        [Header("Prevent continually triggering slide by waiting for this long after previous slide ends")]
        public float preventRepeatSlidingPeriod = 0.5f;

        /// <summary>
        /// A new 180 request needs modeTimer strictly greater than this while Active; exiting on a
        /// flat floor allows requests at once.
        /// </summary>
        public float cant180BeforeThisTime = 0.5f;

        [Header("Animation Data")]
        public string animTriggerActionStart = "trigger_start_sliding_action";
        public string animTriggerActionEnd = "trigger_end_sliding_action";
        public string animTriggerActionEndsWithFall = "trigger_end_sliding_action";
        public string animTriggerActionSlide180 = "intend_slide_180";
        public string animContextInt = "slide_context_int";
        [Header("Context values to indicate on bum or tum sliding")]
        public int animContextFacingDownhillFaceUp;
        public int animContextfacingUpHillFaceDown = 1;

        [Header("Ensure the animator gets enough time to start before the player is allowed to exit sidling")]
        public float minimumTimeBeforeExit = 0.5f;

        /// <summary>
        /// Layers for the look-ahead floor ray. If no layer can be hit, every ray misses and Active
        /// treats each frame as a fall.
        /// </summary>
        public LayerMask detectFloorMask;

        private bool ShowDebug
        {
            get { return HelperEditorSettings.DebugShowSlipSlideDetection; }
        }

        /// <summary>
        /// None is the "no transition this frame" result; UpdateAction never stores it.
        /// </summary>
        public enum eMode
        {
            None = 0,
            Ready = 1,
            Active = 2,
            Exiting = 3,
            ExitingBecauseOfFall = 4,
            Finish = 5
        }


        /// <summary>
        /// Records the camera-relative side of the last 180 request so the same side is not
        /// requested twice in a row.
        /// </summary>
        private enum eDirection
        {
            None = 0,
            Left = 1,
            Right = 2,
        }

        public enum eStyle
        {
            None = 0,
            FaceUp = 1,
            FaceDown = 2,
        }


        private eMode mode = eMode.Ready;
        private float modeTimer = 0f;
        /// <summary>
        /// Signed pitch from the last GetFloorPitchAbs call. Its sign chooses the delay, the style
        /// and the animator context; zero leaves style and context unchanged.
        /// </summary>
        private float lastSlopeValueNonAbs = 0f;
        private eStyle style = eStyle.None;
        private bool hasRequested180 = false;
        private eDirection lastRequest = eDirection.None;
        /// <summary>
        /// Consecutive eligible time in Ready. Any eligible check that fails resets it to 0, and
        /// Finish zeroes it.
        /// </summary>
        private float timeOnSlope = 0.0f;
        private float timeSinceFinishedSliding = 0.0f;

        /// <summary>
        /// Floor yaw captured at slide start. The slope direction and the look-ahead ray both use
        /// it, so the heading stays fixed for the whole slide.
        /// </summary>
        private float originalSlideYaw = 0f;
        private float originalSlidePitch = 0f;

        /// <summary>
        /// Look-ahead start point, 0.5 units forward along the slide yaw, from which the floor ray
        /// is cast.
        /// </summary>
        private Vector3 stopSlidingFloorDetectorOffset = new Vector3(0, 0, 0.5f);

        private float currentSlipVelocity = 0.0f;

        /// <summary>
        /// Where the floor flattens below the look-ahead point. Its valid flag is cleared every
        /// Active frame and set only on a flat hit, and exiting then pulls the owner down to it.
        /// </summary>
        private Vector3 endPointOfSlope = Vector3.zero;
        private bool endPointOfSlopeValid = false;

        /// <summary>
        /// Last Active slope direction, reused to carry momentum during a fall exit when there is
        /// no rigidbody.
        /// </summary>
        private Vector3 lastTravelDirection = Vector3.zero;

        private void DoReset()
        {
        }

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);
            stateDrivenCharacterBase = owner.GetComponentInChildren<StateDrivenCharacterBase>();

            DoReset();
        }

        public override void OnReset()
        {
            DoReset();

            // Only a full reset clears activeSlideTime; teleporting leaves it as it is.
            activeSlideTime = 0;
        }

        public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
        {
            DoReset();
        }

        public override void OnUpdate(float elapsed)
        {
            // Fetch Intent
            PlayerCharacterInputState input = stateDrivenCharacterBase.GetHistoricInput(0);
            UpdateAction(elapsed, input);
        }

        /// <summary>
        /// Fixed ±0.5 stick thresholds with strict comparisons, independent of any path.
        /// </summary>
        private bool InputIntendLeft(PlayerCharacterInputState input)
        {
            return input.primaryX < -0.5f;
        }

        private bool InputIntendRight(PlayerCharacterInputState input)
        {
            return input.primaryX > 0.5f;
        }

        private Quaternion CameraInverseRotation
        {
            get { return Quaternion.Inverse(AppManager.MainCamera.transform.rotation); }
        }

        /// <summary>
        /// Same camera-space test as in sidling: x = 0 counts as facing right.
        /// </summary>
        private bool IsFacingCameraRelativeLeft()
        {
            return (CameraInverseRotation * OwnerPositionTracker.forward).x < 0;
        }

        /// <summary>
        /// Idle is accepted too, so an exit can finish when the animator lands in an idle state
        /// rather than loco.
        /// </summary>
        private bool IsAnimatorIsBackOnMainLoco()
        {
            // NOTE: Special check for idle here, bleh.
            return Utils.CheckAnimatorTag(stateDrivenCharacterBase.ikManager.owningAnimator, 0, "loco") ||
                   Utils.CheckAnimatorTag(stateDrivenCharacterBase.ikManager.owningAnimator, 0, "idle");
        }

        /// <summary>
        /// Side effect: every call stores the signed pitch, so both UpdateAction and
        /// CheckFallenOntoSlope refresh the sign before they use it.
        /// </summary>
        private float GetFloorPitchAbs()
        {
            float val = stateDrivenCharacterBase.FloorPitchAngle;
            lastSlopeValueNonAbs = val;
            return Mathf.Abs(lastSlopeValueNonAbs);
        }

        /// <summary>
        /// True inside a "slip_slide_zone" shape, or when a puddle ray hits a slippery, unfrozen
        /// puddle. The ray starts 0.1 units above the transform along its up axis and runs 0.5
        /// units down, so it reaches 0.4 units below the origin.
        /// </summary>
        private bool IsOnSlipperyGround()
        {
            // Check for Slippery Ice Areas and the Sediment System
            bool isInActiveSlipZone = ShapeManager.IsInside("slip_slide_zone", OwnerPositionTracker.position);
            bool isOnIcyPuddle = false;
            if (Brivatia.EnvironmentalSedimentSystem.RaycastPuddles(new Brivatia.SedimentPuddle.RaycastInput
                {
                    origin = (Unity.Mathematics.float3)(this.transform.position + this.transform.up * 0.1f),
                    direction = (Unity.Mathematics.float3)(-this.transform.up),
                    distance = 0.5f
                }, out var raycastResult))
            {
                isOnIcyPuddle = !raycastResult.isFrozen && raycastResult.isSlippery;
            }

            return isInActiveSlipZone || isOnIcyPuddle;
        }

        private void UpdateAction(float elapsed, PlayerCharacterInputState input)
        {
            bool animateContext = false;
            eMode newMode = eMode.None;
            // The pitch is read once per update, so every branch sees the same value and the same
            // stored sign.
            float floorPitch = GetFloorPitchAbs();

            switch (mode)
            {
                case eMode.Ready:
                    {
                        // Cleared each Ready frame; UpdateContextData sets it again when a slide
                        // starts.
                        style = eStyle.None;
                        // While the cooldown runs, the eligibility checks are skipped and
                        // timeOnSlope keeps whatever value it had.
                        if (preventRepeatSlidingPeriod > 0 && timeSinceFinishedSliding < preventRepeatSlidingPeriod)
                        {
                            timeSinceFinishedSliding += elapsed;
                        }
                        else if (stateDrivenCharacterBase.IsFalling || stateDrivenCharacterBase.IsPendingRootMotionYaw)
                        {
                            // We don't want to trigger sliding slopes if we are falling, this works nicely with slip late fall 
                            // but we also want to avoid triggering sliding when our yaw may be overridden (either via URP or turning so we don't lock in Yaw)
                        }
                        else
                        {
                            // Detect if the floor upon firing has a high enough pitch, or one that gets steeper, to trigger sliding
                            if (IsOnSlipperyGround() && floorPitch >= floorPitchTriggeringSlide)
                            {
                                // Used here as "eligible this frame": it needs slippery ground and
                                // an absolute pitch at or above the trigger angle.
                                animateContext = true;
                            }

                            // Update Time On Slope, we want a little delay
                            if (!animateContext)
                            {
                                timeOnSlope = 0.0f;
                            }
                            else
                            {
                                timeOnSlope += elapsed;
                            }

                            // Can we start a motion?
                            if (animateContext)
                            {
                                // A pitch of -35° counts as downwards: it waits for the downhill
                                // delay, then StartSlide(true) inherits half the rigidbody speed.
                                // Uphill starts begin from zero speed.
                                bool downwards = lastSlopeValueNonAbs < 0;
                                float delay = downwards ? delayBeforeSlipWhenRunningDownSlope : delayBeforeSlipWhenRunningUpSlope;
                                if (timeOnSlope >= delay)
                                {
                                    StartSlide(downwards);
                                    newMode = eMode.Active;
                                }
                            }
                        }
                    }
                    break;
                case eMode.Active:
                    // 1. Update data
                    UpdateContextData();
                    // Forward is pitched down by the absolute pitch about x, then yawed by the
                    // captured yaw. For a pitch of 30° and yaw 0 this gives (0, -0.5, 0.866), so
                    // the vector always points downhill.
                    Vector3 slopeDirection = Quaternion.AngleAxis(originalSlideYaw, Vector3.up) * Quaternion.AngleAxis(floorPitch, Vector3.right) * Vector3.forward;
                    if (ShowDebug)
                    {
                        DebugManager.DrawArrow(OwnerPositionTracker.position, slopeDirection * currentSlipVelocity * 0.25f + OwnerPositionTracker.position, Color.blue);
                    }

                    // A pitch at or below the stop angle skips movement this frame. Before the
                    // minimum time, the mode still stays Active.
                    bool shouldExit = floorPitch <= floorPitchStoppingSlide;
                    bool hasFallen = false;
                    // Cleared every Active frame so that only a flat hit from this frame marks an
                    // end point.
                    endPointOfSlopeValid = false;

                    if (!shouldExit)
                    {
                        // Fetch velocity
                        UpdateSlipVelocity(elapsed, true);
                        // Stored so that a later fall exit can keep moving the same way.
                        lastTravelDirection = slopeDirection;

                        // Move Player down slope
                        owner.MoveToNewPosition(OwnerPositionTracker.position + elapsed * currentSlipVelocity * slopeDirection, false);

                        // Find the emergent slope of the submerged predicted position - use that to determine if we should exit
                        Vector3 predictedFuturePoint = Quaternion.AngleAxis(originalSlideYaw, Vector3.up) * stopSlidingFloorDetectorOffset;
                        // The offset is rotated by the slide yaw and placed at the position after
                        // this frame's move, so the ray looks 0.5 units ahead.
                        predictedFuturePoint = (predictedFuturePoint + OwnerPositionTracker.position);

                        Ray ray = new Ray(predictedFuturePoint, Vector3.down);
                        // The ray is 2 units long; a miss within that range is treated as a drop.
                        if (Physics.Raycast(ray, out var hitInfo, 2.0f, detectFloorMask.value))
                        {
                            // Should we exit or update our destination position?
                            float localFloorPitch = -Utils.CalcLocalFloorPitch(originalSlideYaw, hitInfo.normal);
                            // The pitch is negated and measured against the slide yaw. Flat or
                            // rising floor ahead, at or below the stop angle, ends the slide and
                            // records the hit point.
                            if (localFloorPitch <= floorPitchStoppingSlide)
                            {
                                shouldExit = true;
                                endPointOfSlope = hitInfo.point;
                                endPointOfSlopeValid = true;
                            }
                            if (ShowDebug)
                            {
                                DebugManager.DrawArrow(hitInfo.point, hitInfo.normal + hitInfo.point, shouldExit ? Color.red : Color.cyan);
                            }
                        }
                        else
                        {
                            // No floor ahead of us, fall
                            hasFallen = true;
                            // Draws the missed ray in cyan when debug display is on.
                            if (ShowDebug)
                            {
                                DebugManager.DrawArrow(predictedFuturePoint, ray.direction * 2.0f + predictedFuturePoint, Color.cyan);
                            }
                        }
                    }

                    // Uses the pre-increment timer, as noted on activeSlideTime.
                    activeSlideTime = modeTimer;

                    // If we're falling, don't stop motion (set velocity on our rigidbody if we're using one)
                    // If we've hit the end, snap everything and stop
                    if (hasFallen)
                    {
                        // A fall exits at once. The rigidbody, if any, keeps the slide speed along
                        // the slope so momentum carries into the fall.
                        SomervilleUtils.AnimatorSetTrigger(stateDrivenCharacterBase.ikManager.owningAnimator, animTriggerActionEndsWithFall);
                        if (owningRigidBody)
                        {
                            owningRigidBody.velocity = currentSlipVelocity * slopeDirection;
                        }
                        newMode = eMode.ExitingBecauseOfFall;
                    }
                    else if (modeTimer >= minimumTimeBeforeExit && shouldExit)
                    {
                        // Stopping on a flat floor zeroes any rigidbody velocity. The owner then
                        // settles through the end-point pull and deceleration in Exiting.
                        SomervilleUtils.AnimatorSetTrigger(stateDrivenCharacterBase.ikManager.owningAnimator, animTriggerActionEnd);
                        if (owningRigidBody)
                        {
                            owningRigidBody.velocity = Vector3.zero;
                        }
                        newMode = eMode.Exiting;
                    }
                    else
                    {
                        // Reached while sliding on, including frames flagged to stop before the
                        // minimum time; 180 requests open once the timer passes
                        // cant180BeforeThisTime.
                        UpdateIntend180(input, ref hasRequested180, modeTimer > cant180BeforeThisTime);
                    }
                    break;
                case eMode.Exiting:
                    // Decelerates, pulls toward the recorded end point, keeps the animator context
                    // current and allows 180 requests, all while waiting for loco or idle.
                    AddOnEndingMomentum(elapsed, floorPitch, false);
                    UpdateContextData();
                    UpdateIntend180(input, ref hasRequested180, true);
                    if (IsAnimatorIsBackOnMainLoco())
                    {
                        // Restarts the cooldown so Ready waits preventRepeatSlidingPeriod before
                        // another slide.
                        timeSinceFinishedSliding = 0.0f;
                        activeSlideTime = 0;
                        newMode = eMode.Finish;
                    }
                    break;
                case eMode.ExitingBecauseOfFall:
                    // Speed is not reduced here; momentum is carried by the rigidbody or by
                    // position moves in AddOnEndingMomentum.
                    AddOnEndingMomentum(elapsed, floorPitch, true);
                    if (IsAnimatorIsBackOnMainLoco())
                    {
                        timeSinceFinishedSliding = 0.0f;
                        activeSlideTime = 0;
                        newMode = eMode.Finish;
                    }
                    break;
                case eMode.Finish:
                    // One-update cleanup of both triggers before Ready.
                    SomervilleUtils.AnimatorResetTrigger(stateDrivenCharacterBase.ikManager.owningAnimator, animTriggerActionStart);
                    SomervilleUtils.AnimatorResetTrigger(stateDrivenCharacterBase.ikManager.owningAnimator, animTriggerActionEnd);
                    timeOnSlope = 0.0f;
                    newMode = eMode.Ready;
                    break;
            }

            // Mode update
            if (newMode != eMode.None)
            {
                // A transition zeroes the timer and drops this frame's elapsed time; otherwise the
                // timer accumulates.
                mode = newMode;
                modeTimer = 0f;
            }
            else
            {
                modeTimer += elapsed;
            }

            // Written every frame in every mode. The request stays as last set until
            // UpdateIntend180 or StartSlide changes it.
            stateDrivenCharacterBase.SetBool(animTriggerActionSlide180, hasRequested180);
        }

        /// <summary>
        /// Moves the speed linearly toward the cap or toward 0 without overshooting. At 8 per
        /// second, 3 drops to 2.2 in a 0.1 s step.
        /// </summary>
        private void UpdateSlipVelocity(float elapsed, bool increase)
        {
            if (increase)
            {
                currentSlipVelocity = Mathf.MoveTowards(currentSlipVelocity, maxSlipVelocity, elapsed * slipAcceleration);
            }
            else
            {
                currentSlipVelocity = Mathf.MoveTowards(currentSlipVelocity, 0.0f, elapsed * _postSlipDeceleration);
            }
        }

        private void AddOnEndingMomentum(float elapsed, float pitch, bool isFalling)
        {
            // Only flat-floor exits decelerate, so a fall keeps its slide speed.
            if (!isFalling)
            {
                UpdateSlipVelocity(elapsed, false);
            }

            // Moves toward the end point at up to 4 units per second, only while the owner is
            // above it. Once level or below, the point is dropped, so the owner is never pulled
            // upward.
            if (endPointOfSlopeValid)
            {
                if (ShowDebug)
                {
                    DebugManager.DrawCross(endPointOfSlope, 0.25f, UnityEngine.Color.yellow);
                }

                // Move to avoid us going upwards it goes completely wrong
                if (OwnerPositionTracker.position.y > endPointOfSlope.y)
                {
                    Vector3 newPos = Vector3.MoveTowards(OwnerPositionTracker.position, endPointOfSlope, elapsed * 4f);
                    owner.MoveToNewPosition(newPos, false);
                    if (ShowDebug)
                    {
                        DebugManager.DrawArrow(OwnerPositionTracker.position, endPointOfSlope, UnityEngine.Color.green);
                    }
                }
                else
                {
                    endPointOfSlopeValid = false;
                }
            }

            // With no rigidbody to carry momentum, a fall keeps moving along the last slope
            // direction at the unreduced slide speed.
            if (isFalling && !owningRigidBody && currentSlipVelocity > 0)
            {
                Vector3 slopeDirection = lastTravelDirection;
                owner.MoveToNewPosition(OwnerPositionTracker.position + elapsed * currentSlipVelocity * slopeDirection, false);
                if (ShowDebug)
                {
                    DebugManager.DrawArrow(OwnerPositionTracker.position, slopeDirection * 1.0f + OwnerPositionTracker.position, UnityEngine.Color.red);
                }
            }
        }

        /// <summary>
        /// The flag is the field passed by reference. A request is made for the side opposite the
        /// current facing and clears once facing matches it. Facing right with left input requests
        /// Left, which clears when the character faces camera-left. lastRequest is only reset in
        /// StartSlide, so within one slide requests must alternate sides.
        /// </summary>
        private void UpdateIntend180(PlayerCharacterInputState input, ref bool hasRequested180, bool allowTrigger)
        {
            // Are we still intending to 180 yaw?
            if (hasRequested180)
            {
                // If our camera rotates back, we no longer want to intend the 180
                eDirection otherDirection = eDirection.Right;
                if (IsFacingCameraRelativeLeft())
                {
                    otherDirection = eDirection.Left;
                }
                if (lastRequest == otherDirection)
                {
                    // We stopped intending to 180 yaw
                    hasRequested180 = false;
                }
            }
            // Are we now intending a 180 yaw
            else if (allowTrigger && !hasRequested180)
            {
                if (IsIntending180(input))
                {
                    // Do not request the same way twice
                    eDirection newRequest = eDirection.Left;
                    if (IsFacingCameraRelativeLeft())
                    {
                        newRequest = eDirection.Right;
                    }
                    if (lastRequest != newRequest)
                    {
                        hasRequested180 = true;
                        // Asks the character for a 180° root-motion yaw. Ready also holds off
                        // starting a slide while that yaw is pending.
                        stateDrivenCharacterBase.SetPendingRootMotionYaw(180);
                        lastRequest = newRequest;
                    }
                }
            }
        }

        private bool IsIntending180(PlayerCharacterInputState input)
        {
            bool isFacingLeft = IsFacingCameraRelativeLeft();
            // Input pushing against the current camera-relative facing counts as a turn request:
            // facing left with right input, or facing right with left input.
            return isFacingLeft && InputIntendRight(input) || !isFacingLeft && InputIntendLeft(input);
        }

        /// <summary>
        /// Fires the start animation, sets the context, clears any 180 state and captures the slope
        /// pitch and yaw. Speed starts at 0, or at half the rigidbody speed when asked; a rigidbody
        /// moving at 4 gives 2.
        /// </summary>
        private void StartSlide(bool passOnInitialVelocity)
        {
            SomervilleUtils.AnimatorSetTrigger(stateDrivenCharacterBase.ikManager.owningAnimator, animTriggerActionStart);
            SomervilleUtils.AnimatorResetTrigger(stateDrivenCharacterBase.ikManager.owningAnimator, animTriggerActionEnd);
            UpdateContextData();
            hasRequested180 = false;
            lastRequest = eDirection.None;
            originalSlidePitch = lastSlopeValueNonAbs;
            originalSlideYaw = stateDrivenCharacterBase.FloorPitchYaw;
            currentSlipVelocity = 0.0f;

            if (passOnInitialVelocity && owningRigidBody)
            {
                Vector3 velocity = owningRigidBody.velocity;
                currentSlipVelocity = velocity.magnitude * 0.5f;
            }
        }

        /// <summary>
        /// A negative signed pitch selects face up and a positive one face down; exactly 0 leaves
        /// the last style and animator value in place.
        /// </summary>
        private void UpdateContextData()
        {
            if (lastSlopeValueNonAbs != 0)
            {
                style = lastSlopeValueNonAbs < 0 ? eStyle.FaceUp : eStyle.FaceDown;
                stateDrivenCharacterBase.ikManager.owningAnimator.SetInteger(animContextInt, style == eStyle.FaceUp ? animContextFacingDownhillFaceUp : animContextfacingUpHillFaceDown);
            }
        }

        /// <summary>
        /// Lets a landing start a slide from any mode, bypassing the cooldown and the slope delay.
        /// A fall of 1.5 onto a slippery 12° slope qualifies with the defaults. It always inherits
        /// half the rigidbody speed, and the timer restarts so the minimum exit time still applies.
        /// </summary>
        public bool CheckFallenOntoSlope(float heightFallen)
        {
            if (heightFallen >= minFallHeightOntoSlopeCausingSlide && GetFloorPitchAbs() >= floorPitchTriggerSlideFromFall &&
                IsOnSlipperyGround())
            {
                StartSlide(true);
                mode = eMode.Active;
                modeTimer = 0;
                return true;
            }

            return false;
        }

        public bool IsRotationRestricted()
        {
            // While sliding we may not rotate
            if (mode == eMode.Active)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports whenever the last signed pitch is nonzero, in any mode. The cast truncates
        /// toward zero, so -35.7 shows as -35, as in "Slide[Active:-35 FaceUp]".
        /// </summary>
        public override bool GetDebug(out string text)
        {
            if (lastSlopeValueNonAbs != 0)
            {
                text = string.Format("Slide[{0}:{1} {2}]", mode.ToString(), (int)lastSlopeValueNonAbs, style.ToString());
                return true;
            }
            text = "";
            return false;
        }

        public bool IsActive
        {
            // True while Active or in either exit mode.
            get { return mode != eMode.Ready && mode != eMode.Finish; }
        }
    }
}
