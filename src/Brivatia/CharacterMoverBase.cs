/*
 * Drives one character's movement as a travel-mode state machine. Initialise must run first,
 * because it stores the settings, PositionTracker, OwningEntity and both histories that later
 * calls read. SetCurrentTarget feeds in target position, yaw and sub-target flags, and may move
 * the character out of an idle-like mode. Each frame, OnUpdate records history, applies gravity
 * and the top-speed scale, and calls OnUpdateMovement. That call runs the hand-holding lock, works
 * out the wanted speed and turn for the current mode, applies the slow and collision caps, and
 * smooths the speed; OnUpdate then picks the next mode from distances and the trip-completed flag.
 * SetNewMode is where modes change: it resets the mode timer and the closest-distance record, and
 * prepares stationary turns.
 */
using UnityEngine;

namespace brivatia
{
class CharacterMoverBase
{
    /// <summary>
    /// Travel modes held in currentTravelMode. In the shown code, only SetNewMode assigns that
    /// field, which also resets travelModeTimer, so every transition goes through it.
    /// </summary>
    public enum eTravelMode
    {
        None,
        Idle,
        StationaryTurnToFaceFinalYaw,
        ShortDistanceMove,
        MovingToTarget,
        ShortDistanceFromMovingTarget,
        CompletedMoveToTarget,
        CompletedTurnToFaceTarget,
        HHLockedToTarget,
        ComeToNaturalStop,
        StationaryTurnToFaceStartingYaw,
        AnimateToAStop,
    }

    public enum eHHState
    {
        None,
        PartnerApproachingToHoldHands,
        StationaryHoldingHands,
        MovingHoldingHands,
    }

    /// <summary>
    /// Hand-holding outcome for debug output; UpdateHandHoldingMode posts it only when it differs
    /// from the last posted value and DebugShowHandHolding is on.
    /// </summary>
    public enum eDebugHandHoldResult
    {
        None,
        HandHoldingNotWanted,
        NotCloseEnough,
        CloseEnoughToHandHoldButAngleWrong,
        StartedHoldingHands,
        HoldingHands,
    }

    /// <summary>
    /// Rewritten each OnUpdate: improvedTopSpeed when above 1, otherwise 1. RunSpeed multiplies by
    /// it or swaps in the faster run speed.
    /// </summary>
    private float topSpeedScale = 1f;

    /// <summary>
    /// Cleared at the start of every OnUpdateMovement; GetDebug appends it only when it is not
    /// empty.
    /// </summary>
    private string humanReadableDebugInfo = "";
    /// <summary>
    /// Stays -1 until a stationary turn bans look IK. OnUpdate then sets it to 0 on every banned
    /// frame and adds elapsed afterwards, so DisableHeadTurning stays true for 2 seconds after the
    /// last banned frame.
    /// </summary>
    protected float timeSinceLookingBanned = -1f;
    protected CharacterMoverSettings settings;

    /// <summary>
    /// Assigned at the top of every OnUpdate and null before the first one, which is why the
    /// properties below test it with Unity's object bool before use.
    /// </summary>
    EntityComponentSimpleMover SimpleMover { get; set; }

    private bool IsApproachingSharpCorner
    {
        get
        {
            if (!SimpleMover)
            {
                return false;
            }

            return SimpleMover.NavMeshUser.IsApproachingSharpCorner;
        }
    }

    /// <summary>
    /// Copied from the forceSlowMode argument each OnUpdate; caps the wanted speed at WalkSpeed
    /// after the per-mode speed is chosen.
    /// </summary>
    private bool forceSlowModeEnabled;
    protected eTravelMode currentTravelMode = eTravelMode.Idle;
    /// <summary>
    /// Seconds spent in the current mode. SetNewMode zeroes it, and OnUpdate advances it only on
    /// frames where no mode change happened.
    /// </summary>
    protected float travelModeTimer;

    /// <summary>
    /// When true, MovingToTarget skips its distance and boost rules and asks for RunSpeed whenever
    /// the character is facing the target closely enough.
    /// </summary>
    public bool TargetIsMidPath { get; set; }
    /// <summary>
    /// UpdateHandHoldingMode does nothing until the first SetCurrentTarget clears this flag.
    /// </summary>
    public bool SetCurrentTargetHasNotBeenCalled = true;
    /// <summary>
    /// Only read by GetDebug to show the speed multiplier.
    /// </summary>
    private bool topSpeedChanged;

    /// <summary>
    /// Heading used when turnToFaceDirectionOfTravel is off; when it is on, OurHeadingRotation
    /// reads the tracker rotation instead.
    /// </summary>
    private Quaternion _headingRotation = Quaternion.identity;

    /// <summary>
    /// Zeroed at the start of every OnUpdateMovement, then set by the current mode and capped by
    /// slow mode and the collision probes. Modes that set nothing leave it at 0.
    /// </summary>
    public float CurrentTargetSpeedWanted { get; set; }
    private float SmoothedCurrentTargetSpeedVelocity;

    /// <summary>
    /// SmoothDamp of the wanted speed. The animate-to-stop triggers compare against this smoothed
    /// value, not the raw wanted speed.
    /// </summary>
    public float SmoothedCurrentTargetSpeedMS { get; protected set; }

    public bool CurrentlyLockedToPartnerHandHold { get; set; }

    /// <summary>
    /// Set to 1 when the locked character's yaw is more than 8 degrees from the target yaw,
    /// otherwise 0. It is only rewritten while locked, so after unlocking it keeps its last value.
    /// </summary>
    public float HandHoldPartnerIsPullingAtTangent { get; set; }
    /// <summary>
    /// Smoothed step rate, in units per second, used to chase the hand-holding target;
    /// currentHHStepVelocity is its SmoothDamp state.
    /// </summary>
    private float currentHHStep;
    private float currentHHStepVelocity;
    /// <summary>
    /// Cleared every OnUpdate after movement runs, and set again only in MovingToTarget when no
    /// transition fired and slow mode is off.
    /// </summary>
    protected bool IntendRun { get; set; }

    /// <summary>
    /// When false, TurnCharacter reports no turn and leaves the heading alone, and SetCurrentTarget
    /// does not start a turn-on-spot.
    /// </summary>
    public bool RotationAllowed { get; set; } = true;

    /// <summary>
    /// Best flat distance to the target since the last reset; -1 means nothing has been recorded
    /// yet.
    /// </summary>
    private float closestDistanceRecorded = -1;
    /// <summary>
    /// The turnToFace fields are filled in by SetupTurnToFace whenever a stationary turn mode
    /// starts, and read while that turn runs.
    /// </summary>
    protected bool turnToFaceFirstFrame = false;
    private float turnToFaceStartingYaw = 0f;
    protected float turnToFaceFinalYaw = 0f;
    protected float turnToFaceTotalYaw = 0f;
    /// <summary>
    /// Captured from currentTargetYawValid when AnimateToAStop triggers; decides whether the stop
    /// ends in a final-yaw turn or in Idle.
    /// </summary>
    private bool TurnToFinalYawAfterAnimateToStop = false;
    private Vector3 turnToFaceStartingPosition;
    private Vector3 turnToFaceFinalPosition;
    private float turnToFacePeriod;
    private Vector3 turnToFaceLookPosition;
    /// <summary>
    /// Set by SetupTurnToFace; chooses UpdateTurnOnSpotAnimRotates (the virtual hook) over the
    /// code-driven turn.
    /// </summary>
    private bool usingAnimDrivenTurnOnSpot = false;

    /// <summary>
    /// Set once the code-driven turn's time has run out; the next turn update then returns the
    /// follow-on mode.
    /// </summary>
    protected bool turnToFaceComplete;
    protected const float preventLookingMinimumPeriod = 2f;
    /// <summary>
    /// Reset to 0 at the start of each movement update. MovingToTarget sets it to the turn still
    /// needed, and hand-holding sets it to the lean amount when the yaw gap crosses a lean
    /// threshold.
    /// </summary>
    protected float YawRemaining { get; set; }
    public bool TurnOnSpotWanted { get; protected set; }
    /// <summary>
    /// Portion of the total turn not yet covered by the eased curve, e.g. a 90 degree turn at ease
    /// value 0.25 leaves 67.5.
    /// </summary>
    protected float TurnOnSpotRemaining;
    /// <summary>
    /// Maximum-priority point of interest created in Initialise, moved to the look position by
    /// SetupTurnToFace, and enabled only on frames when a code-driven turn wants it.
    /// </summary>
    POIBase lookAtPOI;
    /// <summary>
    /// Cleared at the start of every OnUpdate and set by the code-driven turn each frame it is
    /// still rotating, so the POI switches off on the first frame nothing asks for it.
    /// </summary>
    bool POIWantedOn = false;

    /// <summary>
    /// Position where the animate-to-stop lerp begins. atsStartSet is cleared when the stop
    /// triggers, so the start is captured on the first lerp frame.
    /// </summary>
    Vector3 atsStartingPosition;
    bool atsStartSet = false;

    protected bool IsDoingStationaryTurnToFace()
    {
        return currentTravelMode == eTravelMode.StationaryTurnToFaceFinalYaw ||
               currentTravelMode == eTravelMode.StationaryTurnToFaceStartingYaw;
    }

    /// <summary>
    /// Example: banned frames end with the timer at 0. After 1.5 s more this is true, and from 2 s
    /// on it is false. It is also false while the value is still -1.
    /// </summary>
    public bool DisableHeadTurning()
    {
        return timeSinceLookingBanned != -1 && timeSinceLookingBanned < preventLookingMinimumPeriod;
    }

    /// <summary>
    /// SmoothDampAngle velocity state for the hand-holding yaw, smoothed over _HH_YawLerpPeriod.
    /// </summary>
    private float hhYawSpeed;

    private float hhYawPeriod
    {
        get
        {
            return settings._HH_YawLerpPeriod;
        }
    }

    /// <summary>
    /// if using hand holding this is the place the character body should try to be clamped to
    /// </summary>
    /// <returns></returns>
    public bool GetIdealHandHoldingPosition(out Vector3 target)
    {
        // The ideal spot is the player's position plus an offset rotated into the player's facing.
        // The tight-turn offset is used while tightTurnerTimer is still running. Returns false
        // with a zero vector when the game or main player is not ready.
        if (AppManagerSomerville.IsGameAndMainPlayerReady)
        {
            target = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;

            if (tightTurnerTimer <= 0f)
            {
                target += AppManagerSomerville.Helper_PlayerEntity.WorldRotation * settings.idealPositionOffset;
            }
            else
            {
                target += AppManagerSomerville.Helper_PlayerEntity.WorldRotation * settings.idealPositionOffsetTightTurn;
            }

            return true;
        }

        target = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Count of consecutive hand-holding updates in which the flat position moved no more than
    /// 0.001. Any larger move resets it to 0.
    /// </summary>
    protected int HandHoldingWeAreStationary { get; private set; }

    /// <summary>
    /// Smoothed follow target for the hand-holding move. It is reseeded to the current position
    /// when the lock starts, so smoothing does not begin from an old value.
    /// </summary>
    private Vector3 smoothedPosition;
    private Vector3 _smoothPositionVelocity;
    /// <summary>
    /// When true, the locked move chases smoothedPosition instead of the raw point near the target.
    /// </summary>
    private bool TestSmoothedPosition = true;

    private void UpdateSmoothedPosition(float elapsed, Vector3 target)
    {
        smoothedPosition = Vector3.SmoothDamp(smoothedPosition, target, ref _smoothPositionVelocity, settings._HH_PartnerLerpPositionPeriod);
    }

    /// <summary>
    /// The distance clamp in UpdateHandHoldingMode runs only while this is at or below zero; it
    /// counts down by elapsed each update.
    /// </summary>
    private float HandHoldClampReapplyTimer { get; set; }
    /// <summary>
    /// Time spent beyond the separation distance. While it is above zero, the nearer limit (x)
    /// applies instead of y, which gives hysteresis.
    /// </summary>
    private float TooFarApartTimer { get; set; }

    private Vector3 HHLastPosition;
    private bool HHLastPositionValid;
    protected float HHOurLiveSpeed;
    private eDebugHandHoldResult debugHandHoldResult;

    /// <summary>
    /// Runs once per movement update, before the mode logic. It locks or unlocks the hand hold,
    /// moves and turns the character toward the target while locked, pulls it back when it drifts
    /// too far, measures its live speed, and times how long the two characters stay separated.
    /// </summary>
    private void UpdateHandHoldingMode(float elapsed)
    {
        // Nothing happens on a zero-length frame, before the player exists, or before any target
        // has been set, so the speed measurement below never divides by zero.
        if (elapsed == 0f || !AppManagerSomerville.IsGameAndMainPlayerReady || SetCurrentTargetHasNotBeenCalled)
        {
            return;
        }

        if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase == null)
        {
            return;
        }

        if (!settings.lockToPartnerWhenHandHolding)
        {
            return;
        }

        // Local copy shadowing the field, so the debug message at the end posts only when this
        // frame's result differs from the last posted one.
        eDebugHandHoldResult debugHandHoldResult = eDebugHandHoldResult.HandHoldingNotWanted;
        if (CurrentlyLockedToPartnerHandHold)
        {
            debugHandHoldResult = eDebugHandHoldResult.HoldingHands;
        }

        // Runs first so that GetIdealHandHoldingPosition, used in the clamp below, sees this
        // frame's tight-turn state.
        UpdateTightTurnCheck(elapsed);

        bool partnerStationary = AppManagerSomerville.Helper_PlayerEntity.isStationary;
        bool handHoldingMode = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase &&
                               AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase
                                   .HasHandholdingPartner(OwningEntity);

        // The target is flattened to our own height so the distances and steps below are
        // horizontal.
        Vector3 currentTargetPositionNoY = currentTargetPosition;
        currentTargetPositionNoY.y = CurrentPosition.y;
        Vector3 playerOwnerPosition = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.OwnerPositionTracker.position;

        // Locking needs the partner's hand-holding flag plus a position check. We must be within 1
        // m flat of the partner and roughly 90 degrees from their forward, which is their right
        // side.
        if (handHoldingMode && !CurrentlyLockedToPartnerHandHold)
        {
            debugHandHoldResult = eDebugHandHoldResult.NotCloseEnough;
            // decide if we can be close enough to hand hold range
            Vector3 difference = OwningEntity.WorldPosition - playerOwnerPosition;
            difference.y = 0;

            if (difference.sqrMagnitude <= 1f)
            {
                const float _idealAngle = 90;
                // Example: if _HH_LockInWhenPartnerWithinSideMaxRange is 30, any signed angle from
                // 60 to 120 degrees locks in. An angle of 45 reports the angle-wrong result
                // instead.
                float currentAngle = Vector3.SignedAngle(AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.OwnerPositionTracker.forward, difference.normalized, Vector3.up);

                float _maxDifference = settings._HH_LockInWhenPartnerWithinSideMaxRange;

                if (currentAngle >= (_idealAngle - _maxDifference) && currentAngle <= (_idealAngle + _maxDifference))
                    {
                        OnLockHandHolding(true);
                        smoothedPosition = OwningEntity.WorldPosition;
                        debugHandHoldResult = eDebugHandHoldResult.StartedHoldingHands;
                    }
                    else
                    {
                        debugHandHoldResult = eDebugHandHoldResult.CloseEnoughToHandHoldButAngleWrong;
                    }
                }
            
        }
        else if (!handHoldingMode && CurrentlyLockedToPartnerHandHold)
        {
            // The partner stopped hand-holding while we were locked. Unlocking also cancels the
            // current target, which sends the mode to Idle.
            OnLockHandHolding(false);
        }

        if (HandHoldClampReapplyTimer > 0f)
        {
            HandHoldClampReapplyTimer -= elapsed;
        }

        if (CurrentlyLockedToPartnerHandHold)
        {
            const float _distanceThreshold = 0.1f;
            var _minFacingDifference = 0.01f;

            Vector3 target = Vector3.zero;
            bool move = false;
            bool turn = false;
            float yaw = 0f;

            Vector3 difference = currentTargetPositionNoY - CurrentPosition;
            // Aims 0.1 m short of the target on our side. Example: at the origin with the target
            // at (2,0,0), the point is (1.9,0,0). When already on the target, the normalized
            // difference is zero, so the target itself is used.
            target = (-difference.normalized * _distanceThreshold) + currentTargetPositionNoY;

            if (TestSmoothedPosition)
            {
                UpdateSmoothedPosition(elapsed, target);
                target = smoothedPosition;
            }

            // There is a deadband. Nothing moves within 0.1 m. If the partner is stationary, the
            // gap must also exceed 0.2 m, so small drift near a standing partner is ignored.
            if (difference.sqrMagnitude > _distanceThreshold * _distanceThreshold)
            {
                {
                    if (partnerStationary)
                    {
                        if (difference.sqrMagnitude > (0.2f * 0.2f))
                        {
                            move = true;
                        }
                    }
                    else
                    {
                        move = true;
                    }
                }
            }

            var tangentTesting = false;

            // Turns toward the target yaw whenever it differs by more than 0.01 degrees, and flags
            // tangent pulling above 8 degrees.
            if (currentTargetYawValid)
            {
                float yawDifference = Mathf.Abs(Mathf.DeltaAngle(PositionTracker.eulerAngles.y, currentTargetYaw));
                tangentTesting = yawDifference > 8f;

                if (yawDifference > _minFacingDifference)
                {
                    {
                        turn = true;
                        yaw = currentTargetYaw;
                    }
                }
            }

            if (move)
            {
                target.y = OwningEntity.WorldPosition.y;

                var offset = target - OwningEntity.WorldPosition;

                var distance = offset.magnitude;

                // The step rate grows with the gap, with 0 m mapping to 0 and 4 m to 32. It is
                // smoothed over 0.2 s, and MoveTowards then limits this frame's move to step times
                // elapsed, e.g. a step of 8 over 0.02 s gives at most 0.16 m.
                float targetStep = Utils.RangeToRange(distance, 0f, 4f, 0f, 32f);

                currentHHStep = Mathf.SmoothDamp(currentHHStep, targetStep, ref currentHHStepVelocity, 0.2f);
                
                {
                    target = Vector3.MoveTowards(OwningEntity.WorldPosition, target, currentHHStep * elapsed);
                }

                OwningEntity.MoveToNewPosition(target, false);
            }

            Vector3 idealPosition;
            // When separating is not allowed, a gap of 1.75 m or more from the ideal position is
            // closed in one teleport, since the whole offset is applied.
            if (!settings._HH_AllowToSeparate && HandHoldClampReapplyTimer <= 0)
            {
                if (GetIdealHandHoldingPosition(out idealPosition))
                {
                    Vector3 idealOffset = idealPosition - OwningEntity.WorldPosition;
                    
                    if (idealOffset.sqrMagnitude >= (1.75f * 1.75f))
                    {
                        var distanceFromPartner = difference.magnitude;
                        if (HelperEditorSettings.DebugShowHandHolding)
                        {
                            Debug.Log($"HandHolding CLAMP applied @{distanceFromPartner:0}m");    
                        }

                        Vector3 applyDistance = idealOffset * 1f;
                        
                        OwningEntity.OnTeleport(OwningEntity.WorldPosition + applyDistance, Quaternion.identity, false, false);
                    }
                }
            }

            if (turn)
            {
                // A signed yaw gap beyond the right or left lean threshold sets YawRemaining to
                // the matching lean amount. The actual turn is a SmoothDampAngle toward the target
                // yaw.
                float turnDifference = Mathf.DeltaAngle(PositionTracker.eulerAngles.y, yaw);

                if (turnDifference > settings._HH_LeanThresholdR)
                {
                    YawRemaining = settings._HH_LeanAmountR;
                }
                else if (turnDifference < settings._HH_LeanThresholdL)
                {
                    YawRemaining = settings._HH_LeanAmountL;
                }

                float useYaw = Mathf.SmoothDampAngle(PositionTracker.eulerAngles.y, yaw, ref hhYawSpeed, hhYawPeriod);

                OwningEntity.MoveToNewRotation(Quaternion.AngleAxis(useYaw, Vector3.up));
            }

            HandHoldPartnerIsPullingAtTangent = tangentTesting ? 1 : 0;
        }

        // Live flat speed from the move since last update. Example: 0.05 m over 0.02 s gives 2.5.
        // This runs whether or not we are locked, but only once the guards at the top have passed.
        if (HHLastPositionValid)
        {
            bool changeOfPosition = false;
            Vector3 diff = OwningEntity.WorldPosition - HHLastPosition;
            diff.y = 0;
            var difMag = diff.magnitude;
            if (elapsed > 0)
            {
                HHOurLiveSpeed = difMag / elapsed;
            }

            if (difMag > 0.001f)
            {
                changeOfPosition = true;
            }

            if (changeOfPosition)
            {
                if (HandHoldingWeAreStationary != 0)
                {
                    HandHoldingWeAreStationary = 0;
                }
            }
            else
            {
                HandHoldingWeAreStationary += 1;
            }
        }

        HHLastPosition = OwningEntity.WorldPosition;
        HHLastPositionValid = true;

        // Separation timing. Example: with a range of (1.5, 2.0) and a period of 0.5, the timer
        // starts once the gap passes 2.0 m. It keeps running while the gap stays above 1.5 m and
        // resets to 0 once the gap is back within 1.5 m; after 0.5 s in total the lock is dropped.
        if (settings._HH_AllowToSeparate && CurrentlyLockedToPartnerHandHold)
        {
            Vector3 dest = playerOwnerPosition;
            Vector3 current = OwningEntity.WorldPosition;
            Vector3 currentToDest = dest - current;

            float _distanceLimitCheck =
                TooFarApartTimer > 0f ? settings._HH_SeparationDistanceRange.x : settings._HH_SeparationDistanceRange.y;

            if (currentToDest.sqrMagnitude > (_distanceLimitCheck * _distanceLimitCheck))
            {
                TooFarApartTimer += elapsed;

                if (TooFarApartTimer >= settings._HH_SeparationPeriod)
                {
                    OnLockHandHolding(false);
                }
            }
            else
            {
                if (TooFarApartTimer > 0)
                {
                    TooFarApartTimer = 0;
                }
            }
        }

        if (HelperEditorSettings.DebugShowHandHolding)
        {
            if (debugHandHoldResult != this.debugHandHoldResult)
            {
                this.debugHandHoldResult = debugHandHoldResult;
                DebugManager.PostMessage($"{OwningEntity.name} : {debugHandHoldResult.ToString()}");
            }
        }
    }

    /// <summary>
    /// Locking clears the separation timer so the far limit applies again. Unlocking goes through
    /// CancelCurrentTarget, which puts the mover back in Idle.
    /// </summary>
    private void OnLockHandHolding(bool wantLocked)
    {
        if (wantLocked)
        {
            CurrentlyLockedToPartnerHandHold = true;
            TooFarApartTimer = 0f;
        }
        else
        {
            CurrentlyLockedToPartnerHandHold = false;
            CancelCurrentTarget();
        }
    }

    private float tightTurnerTimer = 0f;

    /// <summary>
    /// The timer moves toward zero by elapsed each frame and is refilled to tightTurnPeriod while
    /// the player's yaw speed is past the threshold. The threshold's sign picks the direction: e.g.
    /// -90 triggers on speeds below -90, and 90 on speeds above 90.
    /// </summary>
    void UpdateTightTurnCheck(float elapsed)
    {
        tightTurnerTimer = Utils.ApproachPerFrame(tightTurnerTimer, 0f, elapsed);

        if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
        {
            float currentYawSpeed = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.currentYawSpeed;
            if (settings.tightTurnThreshold < 0f ? currentYawSpeed < settings.tightTurnThreshold : currentYawSpeed > settings.tightTurnThreshold)
            {
                tightTurnerTimer = settings.tightTurnPeriod;
            }
        }
    }

    /// <summary>
    /// Hand-holding turns off the forward collision slowdown; otherwise the answer comes from the
    /// current SimpleMover.
    /// </summary>
    private bool AutoSlowOnCollisionAhead()
    {
        if (CurrentlyLockedToPartnerHandHold)
        {
            // partner may clunk into our forward area, we should not automatically slow down
            return false;
        }

        return SimpleMover.AutoSlowOnCollisionAhead;
    }

    float TurnOnSpotSpeed
    {
        get { return settings._turnOnSpotSpeed; }
    }

    float WalkSpeed
    {
        get { return settings._standardWalkSpeed; }
    }

    /// <summary>
    /// Example: with topSpeedScale 1.5 and useFasterRunSpeed set, the fixed faster run speed is
    /// returned. Without that flag it is 1.5 times the standard run speed. At scale 1 it is always
    /// the standard run speed.
    /// </summary>
    private float RunSpeed
    {
        get
        {
            if (topSpeedScale > 1f && settings.useFasterRunSpeed)
            {
                return settings._fasterRunSpeed;
            }

            return settings._standardRunSpeed * topSpeedScale;
        }
    }

    protected bool IsExternallyForcedSlowMovementMode
    {
        get { return forceSlowModeEnabled; }
    }

    /// <summary>
    /// Falls back to 45 degrees when no settings asset is assigned; the turn rate below falls back
    /// to 360 degrees per second.
    /// </summary>
    private float DontMoveWhenFacingAwayAngle
    {
        get
        {
            if (!settings)
            {
                return 45f;
            }

            return settings.dontMoveWhenFacingAwayAngle;
        }
    }

    private float TurnRate
    {
        get
        {
            if (!settings)
            {
                return 360f;
            }

            return settings.turnRate;
        }
    }

    /// <summary>
    /// Number of OnUpdate calls since SetCurrentTarget last ran. OnUpdate treats a sub-target as
    /// stale once it reaches 10.
    /// </summary>
    private float FramesSinceTargetSet { get; set; }
    /// <summary>
    /// Set when a mode finishes a move or starts a final-yaw turn. It stops SetCurrentTarget from
    /// restarting a move from idle unless an interaction nav is in progress. OnUpdate clears it on
    /// the first frame the target position stops changing.
    /// </summary>
    private bool WeHaveTravelledToCurrentTarget { get; set; }

    /// <summary>
    /// Without a SimpleMover the target is treated as stationary.
    /// </summary>
    protected EntityComponentSimpleMover.eTargetMode FinalTargetMode
    {
        get
        {
            if (!SimpleMover)
            {
                return EntityComponentSimpleMover.eTargetMode.TargetIsStationary;
            }

            return SimpleMover.FinalTargetMode;
        }
    }

    void SetCurrentAnimTurnSpeed(float newValue)
    {
        CurrentAnimTurnSpeed = newValue;
    }

    private float MinimumDistanceToLeaveIdle
    {
        get { return 0.2f; }
    }

    /// <summary>
    /// The near-target band depends on the target: 0.25 m for a moving target, 2 m otherwise. The
    /// release (+0.5) and exit (+0.25) thresholds below give hysteresis. For a stationary target,
    /// the short move starts under 2.25 m and falls back to MovingToTarget only beyond 2.5 m.
    /// </summary>
    private float ShortDistanceThreshold
    {
        get
        {
            if (FinalTargetMode == EntityComponentSimpleMover.eTargetMode.TargetIsMoving)
            {
                return 0.25f;
            }

            return 2f;
        }
    }

    private float ShortDistanceReleaseThreshold
    {
        get { return ShortDistanceThreshold + 0.5f; }
    }

    private float MovingToTargetShortDistanceExitThreshold
    {
        get { return ShortDistanceThreshold + 0.25f; }
    }

    protected Transform PositionTracker { get; set; }
    protected EntityBase OwningEntity { get; set; }

    #region Common File

    private Vector3 LastCompletedMoveTargetPosition { get; set; }

    /// <summary>
    /// True once the mover has sat in Idle for more than 4 seconds.
    /// </summary>
    public bool IsIdleWithNoPendingMovesLeft()
    {
        return currentTravelMode == eTravelMode.Idle && travelModeTimer > 4f;
    }


    public bool IsIdle
    {
        get { return currentTravelMode == eTravelMode.Idle; }
    }

    /// <summary>
    /// Also counts the two completed modes, which OnUpdateMovement turns into Idle within about a
    /// second.
    /// </summary>
    public bool IsIntendingIdle
    {
        get
        {
            return currentTravelMode == eTravelMode.Idle ||
                   currentTravelMode == eTravelMode.CompletedMoveToTarget ||
                   currentTravelMode == eTravelMode.CompletedTurnToFaceTarget;
        }
    }

    /// <summary>
    /// With no settings asset, the visible yaw follows the direction of travel.
    /// </summary>
    private bool VisualYawHoldDirectionOfTravel
    {
        get { return settings == null || settings.turnToFaceDirectionOfTravel; }
    }

    private Quaternion OurHeadingRotation
    {
        get
        {
            if (VisualYawHoldDirectionOfTravel)
            {
                return OwningEntity.PositionTracker.rotation;
            }

            return _headingRotation;
        }
    }

    private Vector3 CurrentPosition
    {
        get { return PositionTracker.position; }
    }

    private Vector3 CurrentForward
    {
        get
        {
            if (VisualYawHoldDirectionOfTravel)
            {
                return PositionTracker.forward;
            }

            return OurHeadingRotation * Vector3.forward;
        }
    }

    private float CurrentYaw
    {
        get
        {
            var eulers = OurHeadingRotation.eulerAngles;
            return eulers.y;
        }
    }

    /// <summary>
    /// When the visible yaw follows travel, the entity is rotated unless root motion controls
    /// turning. Either way the rotation is stored as the heading.
    /// </summary>
    protected void SetHeadingRotation(Quaternion rotation)
    {
        if (VisualYawHoldDirectionOfTravel)
        {
            if (settings == null || !settings.letRootMotionControlTurn)
            {
                OwningEntity.MoveToNewRotation(rotation);
            }

            _headingRotation = rotation;
        }
        else
        {
            _headingRotation = rotation;
        }
    }

    /// <summary>
    /// Must run before OnUpdate or SetCurrentTarget, since both dereference settings, OwningEntity
    /// and the history objects set here. OwningEntity comes from the tracker's GameObject.
    /// </summary>
    public virtual void Initialise(CharacterMoverSettings _settings, Transform positionTracker)
    {
        settings = _settings;
        PositionTracker = positionTracker;
        OwningEntity = positionTracker.gameObject.GetComponent<EntityBase>();

        SetHeadingRotation(PositionTracker.rotation);

        OwningEntity.characterControllerHelper.Initialise(PositionTracker, OwningEntity.unityCharacterController);

        targetHistory = new TargetHistory();
        ourHistory = new TargetHistory();

        // A look-at POI is created only once, and only when the option is on and the entity has a
        // POI manager. It starts disabled and is switched per frame in OnUpdate.
        if (settings && settings.usePOIDuringTurnOnSpot && !lookAtPOI)
        {
            var poiManager = OwningEntity.GetEntityComponent<EntityComponentPOIManager>();
            if (poiManager)
            {
                var go = new GameObject($"CharacterMover_POI_{OwningEntity.name}");
                lookAtPOI = go.AddComponent<POIBase>();
                lookAtPOI.priority = POIBase.ePriority.Maximum;
                lookAtPOI.character = poiManager.character;
                lookAtPOI.enabled = false;
            }
        }
    }

    protected void OnHorizontalNewPositionWanted(Vector3 newPosition)
    {
    }


    /// <summary>
    /// Without an owning entity, the tracker transform is moved directly.
    /// </summary>
    protected virtual void MoveToNewPosition(Vector3 newPosition)
    {
        if (OwningEntity)
        {
            OwningEntity.MoveToNewPosition(newPosition);
        }
        else
        {
            PositionTracker.position = newPosition;
        }
    }

    /// <summary>
    /// With finalYawWanted, returns the shortest signed delta to the target yaw, or 0 when there is
    /// none. Otherwise it returns the signed flat angle from our heading to the target. Example:
    /// facing +Z with the target on +X gives +90.
    /// </summary>
    private float CalcTurnRequired(bool finalYawWanted)
    {
        if (finalYawWanted)
        {
            if (currentTargetYawValid)
            {
                return Mathf.DeltaAngle(CurrentYaw, currentTargetYaw);
            }

            return 0f;
        }

        Vector3 useTarget = currentTargetPosition;
        // For a moving final target that is not a sub-target, the aim point is pushed 1 m ahead
        // along the lagged yaw once the lagging velocity exceeds 0.1, unless the entity has been
        // reparented.
        if (settings.enableAdditionalTargetOption && FinalTargetMode != EntityComponentSimpleMover.eTargetMode.TargetIsStationary)
        {
            Vector3 additionalOffset = Vector3.zero;

            if (!targetIsSubTarget)
            {
                if (LaggingSmoothedVelocity.magnitude > 0.1f && !OwningEntity.HasBeenReparented)
                {
                    additionalOffset = Quaternion.AngleAxis(LaggedYaw, Vector3.up) * Vector3.forward * 1f;
                }
            }

            if (additionalOffset != Vector3.zero)
            {
                useTarget += additionalOffset;
            }
        }

        Vector3 difference = useTarget - CurrentPosition;
        difference.y = 0f;

        Vector3 heading = CurrentForward;
        heading.y = 0f;

        float angleDifference = Vector3.SignedAngle(heading, difference, Vector3.up);

        return angleDifference;
    }


    /// <summary>
    /// Limits the turn to TurnRate times elapsed. Example: wanting 90 at 360 degrees/s over 0.1 s
    /// gives 36. Wanting 20 gives all 20. A zero turn gives a fraction of 1 and no division by
    /// zero.
    /// </summary>
    protected virtual void TurnCharacter(float elapsed, float fullTurnWanted, out float turnUsed)
    {
        if (!RotationAllowed)
        {
            turnUsed = 0f;
            return;
        }

        float magnitude = Mathf.Abs(fullTurnWanted);
        float amountThisFrame = elapsed * TurnRate;
        float requiredFraction = (amountThisFrame >= magnitude) ? 1f : amountThisFrame / magnitude;
        float amount = fullTurnWanted * requiredFraction;
        turnUsed = amount;

        SetHeadingRotation(Quaternion.AngleAxis(amount, Vector3.up) * OurHeadingRotation);
    }

    /// <summary>
    /// The offset to the target is rotated into our local space and its forward part negated, so
    /// the value is positive when the target is behind us. Example: a target 1.5 m straight behind
    /// gives +1.5.
    /// </summary>
    private float DistanceAheadOfTargetFlat()
    {
        Vector3 diff = currentTargetPosition - CurrentPosition;
        diff.y = 0f;
        diff = Quaternion.Inverse(OwningEntity.WorldRotation) * diff;
        return -diff.z;
    }

    private float DistanceFromTargetFlat()
    {
        Vector3 diff = currentTargetPosition - CurrentPosition;
        diff.y = 0f;

        return diff.magnitude;
    }

    public void ComeToNaturalStop()
    {
        SetNewMode(eTravelMode.ComeToNaturalStop);
    }

    public virtual void CancelCurrentTarget()
    {
        SetNewMode(eTravelMode.Idle);
    }

    /// <summary>
    /// Returns true when the flat distance has grown past the best distance recorded. When reset is
    /// true, or the target has moved since the record, the record is cleared first, so the call
    /// only seeds it and returns false.
    /// </summary>
    private bool UpdateClosestDistanceAchieved(bool reset = true)
    {
        if (reset || currentTargetPosition != targetUsedForRecordDistance)
        {
            closestDistanceRecorded = -1;
        }

        Vector3 toTarget = currentTargetPosition - OwningEntity.WorldPosition;
        toTarget.y = 0;
        float currentClosestYet = toTarget.magnitude;

        bool isIncreasing = closestDistanceRecorded != -1f && currentClosestYet > closestDistanceRecorded;

        if (closestDistanceRecorded == -1 || currentClosestYet < closestDistanceRecorded)
        {
            targetUsedForRecordDistance = currentTargetPosition;
            closestDistanceRecorded = currentClosestYet;
        }

        return isIncreasing;
    }

    /// <summary>
    /// Asking for the current mode is ignored, so its timer keeps running. The turn setup runs
    /// last, after the mode, timer and closest-distance record have been updated.
    /// </summary>
    private void SetNewMode(eTravelMode newMode)
    {
        if (newMode == currentTravelMode)
        {
            return;
        }

        if (newMode == eTravelMode.CompletedMoveToTarget || newMode == eTravelMode.StationaryTurnToFaceFinalYaw)
        {
            WeHaveTravelledToCurrentTarget = true;
        }

        currentTravelMode = newMode;
        travelModeTimer = 0f;

        UpdateClosestDistanceAchieved(true);

        if (newMode == eTravelMode.StationaryTurnToFaceFinalYaw || newMode == eTravelMode.StationaryTurnToFaceStartingYaw)
        {
            SetupTurnToFace(newMode);
        }
    }

    /// <summary>
    /// Final yaw is the start yaw plus the signed turn, not wrapped. Example: 350 plus 30 gives
    /// 380, which LerpAngle later handles. The period is the turn divided by the max yaw rate, e.g.
    /// 90 degrees at 180 per second takes 0.5 s, and a zero turn finishes at once.
    /// </summary>
    private void SetupTurnToFace(eTravelMode newMode)
    {
        var finalYaw = newMode == eTravelMode.StationaryTurnToFaceFinalYaw;
        float toTurn = CalcTurnRequired(finalYaw);

        turnToFaceFirstFrame = true;
        turnToFaceStartingYaw = OwningEntity.PositionTracker.eulerAngles.y;
        turnToFaceFinalYaw = turnToFaceStartingYaw + toTurn;
        turnToFaceTotalYaw = toTurn;

        turnToFaceStartingPosition = OwningEntity.PositionTracker.position;
        turnToFaceFinalPosition = currentTargetPosition;
            
        turnToFacePeriod = Mathf.Abs(toTurn) / settings._turnOnSpotMaxYawRate;
            
        // The look point is lookAtEndOffset rotated to the final yaw and placed at the target.
        turnToFaceLookPosition = Quaternion.AngleAxis(turnToFaceFinalYaw, Vector3.up) * settings.lookAtEndOffset + turnToFaceFinalPosition;
        
        if (lookAtPOI)
        {
            lookAtPOI.transform.position = turnToFaceLookPosition;
        }

        turnToFaceComplete = false;

        usingAnimDrivenTurnOnSpot = false;

        // The animation-driven turn is used only when enabled and the character is carrying
        // nothing, or carrying is explicitly allowed.
        if (settings._useAnimTriggerDrivenTurnOnSpots)
        {
            if (EntityAttachmentCounter == 0 || settings._useAnimTriggerDrivenTurnOnSpotsWhenCarrying)
            {
                usingAnimDrivenTurnOnSpot = true;
            }
        }
    }

    /// <summary>
    /// Stores the target's yaw and sub-target flags, then chooses a mode. The hand-hold lock forces
    /// HHLockedToTarget. Idle-like modes may start a turn-on-spot or a move. Moving modes only take
    /// the new position.
    /// </summary>
    public virtual void SetCurrentTarget(bool interactionNavInProgress, Vector3 new_target_position, float optionalDesiredYaw, bool yawActive, bool isSubTarget)
    {
        FramesSinceTargetSet = 0f;

        currentTargetYawValid = yawActive;
        currentTargetYaw = optionalDesiredYaw;
        targetIsSubTarget = isSubTarget;

        if (SetCurrentTargetHasNotBeenCalled)
        {
            SetCurrentTargetHasNotBeenCalled = false;
        }

        // The target history is recorded even when settings is missing and the method exits early.
        targetHistory.AddData(new_target_position, Time.timeSinceLevelLoad);

        if (settings == null)
        {
            return;
        }
        
        bool yawChanging = false;
        if (yawActive)
        {
            // A target yaw more than 10 degrees from our facing counts as a reason to leave idle
            // even when the position barely moves.
            if (Mathf.Abs(Mathf.DeltaAngle(OwningEntity.WorldRotation.eulerAngles.y, currentTargetYaw)) > 10f)
            {
                yawChanging = true;
            }
        }

        Vector3 toNewTarget = new_target_position - CurrentPosition;
        toNewTarget.y = 0;
        float magMoveLeft = toNewTarget.magnitude;

        eTravelMode newMode = eTravelMode.None;

        if (CurrentlyLockedToPartnerHandHold)
        {
            UpdateTargetPosition(new_target_position);

            if (currentTravelMode != eTravelMode.HHLockedToTarget)
            {
                newMode = eTravelMode.HHLockedToTarget;
            }
        }
        else
        {
            switch (currentTravelMode)
            {
                case eTravelMode.Idle:
                case eTravelMode.CompletedMoveToTarget:
                case eTravelMode.CompletedTurnToFaceTarget:

                    // An idle-like mode is left for a sub-target, a target at least 0.2 m away, or
                    // a yaw change. The position is always taken, but a move starts only during an
                    // interaction nav or when this target has not already been travelled to.
                    if ((isSubTarget || magMoveLeft >= MinimumDistanceToLeaveIdle) || yawChanging)
                    {
                        UpdateTargetPosition(new_target_position);

                        if (interactionNavInProgress || !WeHaveTravelledToCurrentTarget)
                        {
                            // For a target closer than the check distance, the flat direction's
                            // world yaw is compared with our yaw. Example: facing 0 with the
                            // target straight behind gives 180, which at or above the minimum
                            // starts a stationary turn first; a smaller gap just moves.
                            if (RotationAllowed && settings.checkForTurnOnSpotWhenStartingOff && magMoveLeft < settings.checkForTurnOnSpotWhenStartingDistance)
                            {
                                var check = new_target_position - OwningEntity.WorldPosition;
                                check.y = 0f;
                                var checkAngle = Vector3.SignedAngle(Vector3.forward, check.normalized, Vector3.up);

                                var angleCheck = Mathf.Abs(
                                    Mathf.DeltaAngle(OwningEntity.transform.eulerAngles.y, checkAngle));
                                if (angleCheck >= settings.checkForTurnOnSpotWhenStartingMinimumTurn)
                                {
                                    newMode = eTravelMode
                                        .StationaryTurnToFaceStartingYaw;
                                }
                            }

                            if (newMode == eTravelMode.None)
                            {
                                newMode = eTravelMode.MovingToTarget;
                            }
                        }
                    }

                    break;
                case eTravelMode.MovingToTarget:

                    UpdateTargetPosition(new_target_position);
                    break;

                case eTravelMode.ShortDistanceMove:
                    UpdateTargetPosition(new_target_position);
                    break;

                case eTravelMode.ShortDistanceFromMovingTarget:
                    UpdateTargetPosition(new_target_position);
                    break;

                // This branch only runs when the hand-hold lock is off, so it always switches back
                // to MovingToTarget.
                case eTravelMode.HHLockedToTarget:
                    UpdateTargetPosition(new_target_position);
                    if (!CurrentlyLockedToPartnerHandHold)
                    {
                        newMode = eTravelMode.MovingToTarget;
                    }

                    break;
            }
        }

        if (newMode != eTravelMode.None)
        {
            SetNewMode(newMode);
        }
    }

    protected bool targetIsSubTarget = false;

    private void UpdateTargetPosition(Vector3 target)
    {
        currentTargetPosition = target;
    }

    private void SetupShortDistanceMove(Vector3 target)
    {
        currentTargetPosition = target;
    }

    /// <summary>
    /// Only entities using a character controller with gravity active are affected. Without
    /// settings the floor probe gets -1 for both values, and the position is written only when the
    /// height actually changed.
    /// </summary>
    private void UpdateGravity(float elapsed)
    {
        if (OwningEntity.characterControllerHelper.UsesCharacterController && OwningEntity.characterControllerHelper.GravityIsActive)
        {
            float startOffset = settings ? settings.floorDetectionSize.x : -1f;
            float maxFall = settings ? settings.floorDetectionSize.y : -1f;

            OwningEntity.characterControllerHelper.DoFloorDetection(false, startOffset, maxFall, out float floorY, out var normal);
            var currentNewPosition = OwningEntity.characterControllerHelper.UpdateGravity(elapsed, floorY);

            if (currentNewPosition.y != PositionTracker.position.y)
            {
                MoveToNewPosition(currentNewPosition);
            }
        }
    }

    /// <summary>
    /// Lagged heading of the final target. LaggingSmoothedVelocity follows the target's velocity
    /// over 1 s, and LaggedYaw follows that velocity's flat direction over 0.01 s. Below a flat
    /// squared speed of 0.1, LaggedYaw follows our own yaw instead.
    /// </summary>
    private float LaggedYaw;
    private float LaggedYawVelocity;
    private Vector3 LaggingSmoothedVelocity { get; set; }
    private Vector3 LaggingSmoothedVelocityVelocity;

    private void UpdateLaggedOffset(float elapsed)
    {
        float useDirection = OwningEntity.WorldRotation.eulerAngles.y;

        LaggingSmoothedVelocity = Vector3.SmoothDamp(LaggingSmoothedVelocity, SimpleMover.SmoothFinalTargetCurrentVelocity, ref LaggingSmoothedVelocityVelocity, 1f);

        Vector3 differenceVelocityNoY = LaggingSmoothedVelocity;
        differenceVelocityNoY.y = 0f;
        if (differenceVelocityNoY.sqrMagnitude > 0.1f)
        {
            useDirection = Vector3.SignedAngle(Vector3.forward, differenceVelocityNoY, Vector3.up);
        }

        float _lerpPeriod = 0.01f;

        LaggedYaw = Mathf.SmoothDampAngle(LaggedYaw, useDirection, ref LaggedYawVelocity, _lerpPeriod);
    }


    /// <summary>
    /// Last frame's target position, used by OnUpdate to detect whether the target is still
    /// changing.
    /// </summary>
    Vector3 _StoredCurrentTargetPosition;
    protected bool currentTargetYawValid;
    protected float currentTargetYaw;
    private float TimeWithCurrentTargetPosition;

    #region Animation Driven Turn On Spot

    bool IsBackOnMainLocoAnimatorState()
    {
        return SimpleMover.entityComponentAnimatorControl.IsAnimatorBackOnMainLoco();
    }

    bool IsInTurnOnSpotAnimatorState()
    {
        return SimpleMover.entityComponentAnimatorControl.IsAnimatorOnTurnOnSpotState();
    }


    /// <summary>
    /// The turn target's position, kept at our own height.
    /// </summary>
    Vector3 GetBestTurnPosition()
    {
        Vector3 target = turnToFaceFinalPosition;
        target.y = OwningEntity.WorldPosition.y;

        return target;
    }

    #endregion

    /// <summary>
    /// Uses the derived class's animation hook when chosen at setup; otherwise the code eases the
    /// yaw itself.
    /// </summary>
    eTravelMode UpdateTurnOnSpot(float elapsed)
    {
        eTravelMode newMode = eTravelMode.None;

        if (usingAnimDrivenTurnOnSpot)
        {
            newMode = UpdateTurnOnSpotAnimRotates(elapsed);
        }
        else
        {
            newMode = UpdateTurnOnSpotCodeRotates(elapsed);
        }

        return newMode;
    }

    /// <summary>
    /// Once the turn has been flagged complete, the next call returns the follow-on mode: a
    /// starting-yaw turn continues as ShortDistanceMove, and a final-yaw turn ends as
    /// CompletedTurnToFaceTarget.
    /// </summary>
    eTravelMode UpdateTurnOnSpotCodeRotates(float elapsed)
    {
        if (turnToFaceComplete)
        {
            TurnOnSpotWanted = false;

            if (currentTravelMode == eTravelMode.StationaryTurnToFaceStartingYaw)
            {
                return eTravelMode.ShortDistanceMove;
            }
            else
            {
                return eTravelMode.CompletedTurnToFaceTarget;
            }
        }

        POIWantedOn = true;
        TurnOnSpotWanted = true;

        if (elapsed > 0f)
        {
            float timeSpent = Mathf.Max(travelModeTimer, 0f);

            float period = turnToFacePeriod;

            // Progress is the mode time over the turn period, capped at 1. It goes through the
            // easing curve, and the yaw is interpolated between start and final yaw.
            float amount = period > 0f ? Mathf.Min(1f, timeSpent / period) : 1f;
            float easeAmount = Brivatia.Ease.GetValue(settings._turnOnSpotCurve, amount);

            float currentYaw = Mathf.LerpAngle(turnToFaceStartingYaw, turnToFaceFinalYaw, easeAmount);

            TurnOnSpotRemaining = turnToFaceTotalYaw * (1f - easeAmount);

            float forcedAnimSpeed = 0f;
            if (amount <= 0.999f)
            {
                // The animation turn speed is a finite-difference slope of the curve times the max
                // yaw rate and ease scale, negated for left turns. With a linear curve it would be
                // the full rate times the scale. From progress 0.999 on it is 0.
                forcedAnimSpeed = (Brivatia.Ease.GetValue(settings._turnOnSpotCurve, amount + 0.001f) - easeAmount) / 0.001f * settings._turnOnSpotMaxYawRate * settings._turnOnSpotEaseScale;

                if (turnToFaceTotalYaw < 0f)
                {
                    forcedAnimSpeed = -forcedAnimSpeed;
                }
            }

            SetCurrentAnimTurnSpeed(settings.CalcAnimTurnSpeed(forcedAnimSpeed));

            OwningEntity.MoveToNewRotation(Quaternion.AngleAxis(currentYaw, Vector3.up));

            if (timeSpent >= period)
            {
                turnToFaceComplete = true;
            }
        }

        return eTravelMode.None;
    }


    /// <summary>
    /// The base version does no turning and never returns a mode, so an animation-driven turn only
    /// ends through an override.
    /// </summary>
    protected virtual eTravelMode UpdateTurnOnSpotAnimRotates(float elapsed)
    {
        // we do nothing here, implemented in the derived
        return eTravelMode.None;
    }

    #endregion


    /// <summary>
    /// Frame entry point. History, gravity and top speed are updated first, then OnUpdateMovement
    /// runs. The mode transitions are chosen afterwards, so they see the hand-holding and speed
    /// results from the same frame.
    /// </summary>
    public virtual void OnUpdate(float elapsed, bool forceSlowMode, float improvedTopSpeed, EntityComponentSimpleMover simpleMover)
    {
        POIWantedOn = false;

        SimpleMover = simpleMover;

        // Every frame of a stationary turn re-bans look IK, and the count resumes once the turn
        // ends.
        if (settings.disableLookIKWhenTurningOnSpot && IsDoingStationaryTurnToFace())
        {
            timeSinceLookingBanned = 0f;
        }
        else if (timeSinceLookingBanned != -1f)
        {
            timeSinceLookingBanned += elapsed;
        }

        {
            UpdateLaggedOffset(elapsed);
        }

        forceSlowModeEnabled = forceSlowMode;

        ourHistory.AddData(OwningEntity.WorldPosition, Time.timeSinceLevelLoad);

        UpdateGravity(elapsed);

        if (improvedTopSpeed > 1f)
        {
            topSpeedChanged = true;
            topSpeedScale = improvedTopSpeed;
        }
        else
        {
            topSpeedChanged = false;
            topSpeedScale = 1f;
        }

        // Movement runs before the transition switch; its trip-completed result is what lets
        // ShortDistanceMove finish.
        bool setToCompleted = OnUpdateMovement(elapsed);
        var newMode = eTravelMode.None;

        IntendRun = false;

        // Read before the increment. Example: after SetCurrentTarget sets it to 0, the eleventh
        // OnUpdate is the first to see 10 and treat a sub-target as stale.
        bool frameTargetComplete = FramesSinceTargetSet >= 10;
        FramesSinceTargetSet++;
        switch (currentTravelMode)
        {
            // When ATS_Period has passed, the stop ends in a final-yaw turn if a yaw was wanted
            // when it triggered, and in Idle otherwise.
            case eTravelMode.AnimateToAStop:

                if (travelModeTimer >= settings.ATS_Period)
                {
                    if (TurnToFinalYawAfterAnimateToStop)
                    {
                        newMode = eTravelMode.StationaryTurnToFaceFinalYaw;
                    }
                    else
                    {
                        newMode = eTravelMode.Idle;
                    }
                }

                break;

            case eTravelMode.StationaryTurnToFaceFinalYaw:
            case eTravelMode.StationaryTurnToFaceStartingYaw:

                newMode = UpdateTurnOnSpot(elapsed);

                // During a final-yaw turn the character can also slide toward the target at the
                // configured speed.
                if (currentTravelMode == eTravelMode.StationaryTurnToFaceFinalYaw &&
                    settings._lerpToTargetDuringStationaryTurnToFaceFinalYaw)
                {
                    Vector3 newPos = Vector3.MoveTowards(OwningEntity.WorldPosition, currentTargetPosition,
                        elapsed * settings._lerpToTargetDuringStationaryTurnToFaceFinalYawSpeed);
                    MoveToNewPosition(newPos);
                }

                break;

            // Checked in order: a stale sub-target coasts to a natural stop; a finished trip turns
            // to the final yaw or completes; drifting past the release distance resumes the full
            // move; a target that started moving switches to speed matching. If none of these
            // applies, an animate-to-stop may trigger.
            case eTravelMode.ShortDistanceMove:

            {
                float distanceAchieved = DistanceFromTargetFlat();

                if (targetIsSubTarget && frameTargetComplete)
                {
                    newMode = eTravelMode.ComeToNaturalStop;
                }
                else if (setToCompleted && (!targetIsSubTarget || frameTargetComplete))
                {
                    // The completed target is remembered before the mode changes.
                    LastCompletedMoveTargetPosition = currentTargetPosition;

                    if (currentTargetYawValid)
                    {
                        newMode = eTravelMode.StationaryTurnToFaceFinalYaw;
                    }
                    else
                    {
                        newMode = eTravelMode.CompletedMoveToTarget;
                    }
                }
                else if (distanceAchieved > ShortDistanceReleaseThreshold)
                {
                    newMode = eTravelMode.MovingToTarget;
                }
                else if (FinalTargetMode == EntityComponentSimpleMover.eTargetMode.TargetIsMoving)
                {
                    newMode = eTravelMode.ShortDistanceFromMovingTarget;
                }

                if (newMode == eTravelMode.None)
                {
                    newMode = CheckForTriggerAnimateToStop();
                }
            }
                break;

            // A stale sub-target coasts to a stop. Non-sub-targets inside the exit distance drop
            // to the short move or to speed matching, depending on whether the target moves, and
            // otherwise may trigger an animate-to-stop.
            case eTravelMode.MovingToTarget:

                if (targetIsSubTarget && frameTargetComplete)
                {
                    newMode = eTravelMode.ComeToNaturalStop;
                }
                else if (!targetIsSubTarget)
                {
                    if (FinalTargetMode == EntityComponentSimpleMover.eTargetMode.TargetIsStationary)
                    {
                        if (DistanceFromTargetFlat() < MovingToTargetShortDistanceExitThreshold)
                        {
                            SetupShortDistanceMove(currentTargetPosition);
                            newMode = eTravelMode.ShortDistanceMove;
                        }
                    }
                    else
                    {
                        if (DistanceFromTargetFlat() < MovingToTargetShortDistanceExitThreshold)
                        {
                            newMode = eTravelMode.ShortDistanceFromMovingTarget;
                        }
                    }

                    if (newMode == eTravelMode.None)
                    {
                        newMode = CheckForTriggerAnimateToStop();
                    }
                }

                if (newMode == eTravelMode.None)
                {
                    if (!IsExternallyForcedSlowMovementMode)
                    {
                        IntendRun = true;
                    }
                }

                break;

            // Returns to ShortDistanceMove as soon as the target stops, and to the full move once
            // it is beyond the release distance.
            case eTravelMode.ShortDistanceFromMovingTarget:

                if (FinalTargetMode == EntityComponentSimpleMover.eTargetMode.TargetIsStationary)
                {
                    SetupShortDistanceMove(currentTargetPosition);
                    newMode = eTravelMode.ShortDistanceMove;
                }
                else if (DistanceFromTargetFlat() > ShortDistanceReleaseThreshold)
                {
                    newMode = eTravelMode.MovingToTarget;
                }

                break;

            case eTravelMode.HHLockedToTarget:

                if (!CurrentlyLockedToPartnerHandHold)
                {
                    newMode = eTravelMode.Idle;
                }

                break;

            // Ends once the wanted speed reaches 0. That is within 1 s of the ramp, or sooner if
            // the entity is already stationary.
            case eTravelMode.ComeToNaturalStop:
            {
                if (CurrentTargetSpeedWanted == 0)
                {
                    newMode = eTravelMode.Idle;
                }

                break;
            }
            case eTravelMode.Idle:
            case eTravelMode.CompletedMoveToTarget:
            case eTravelMode.CompletedTurnToFaceTarget:
                break;
        }

        // The timer is advanced only when no transition happened, so a new mode starts counting
        // from 0 on its next frame.
        if (newMode != eTravelMode.None)
        {
            SetNewMode(newMode);
        }
        else
        {
            travelModeTimer += elapsed;
        }

        if (lookAtPOI)
        {
            // The POI follows this frame's request only; the code-driven turn re-requests it every
            // frame it runs.
            lookAtPOI.enabled = settings.usePOIDuringTurnOnSpot && POIWantedOn;
        }

        // A target that stays within 0.05 m of last frame zeroes the timer and clears the
        // travelled flag on its first still frame. Frames where it moves further add elapsed.
        if ((_StoredCurrentTargetPosition - currentTargetPosition).sqrMagnitude < (0.05f * 0.05f))
        {
            if (TimeWithCurrentTargetPosition != 0f)
            {
                TimeWithCurrentTargetPosition = 0f;
                WeHaveTravelledToCurrentTarget = false;
            }
        }
        else
        {
            TimeWithCurrentTargetPosition += elapsed;
        }

        _StoredCurrentTargetPosition = currentTargetPosition;
    }

    /// <summary>
    /// True once TimeWithCurrentTargetPosition has reached 2 seconds.
    /// </summary>
    private bool IsCurrentTargetOld()
    {
        if (TimeWithCurrentTargetPosition < 2f)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The vector packs the speed range in x,y and the distance range in z,w, both inclusive, and a
    /// negative x disables the trigger. Example: (1,3,0.5,1.5) accepts speed 2 at 1 m but rejects
    /// speed 2 at 2 m.
    /// </summary>
    private bool CheckTrigger(float speed, float distance, Vector4 speedMinMaxDistanceMinMax)
    {
        if (speedMinMaxDistanceMinMax.x < 0)
        {
            return false;
        }

        if (speed >= speedMinMaxDistanceMinMax.x && speed <= speedMinMaxDistanceMinMax.y)
        {
            if (distance >= speedMinMaxDistanceMinMax.z && distance <= speedMinMaxDistanceMinMax.w)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only for stationary, non-sub targets with the feature on. The second trigger window is tried
    /// only if the first fails. A success resets the lerp start and records whether a final-yaw
    /// turn should follow.
    /// </summary>
    private eTravelMode CheckForTriggerAnimateToStop()
    {
        if (settings.SDM_AnimateToAStop && !targetIsSubTarget && FinalTargetMode == EntityComponentSimpleMover.eTargetMode.TargetIsStationary)
        {
            float distance = DistanceFromTargetFlat();
            float speed = SmoothedCurrentTargetSpeedMS;

            bool success = CheckTrigger(speed, distance, settings.SDM_ATS_TriggerSpeedMinMaxDistanceMinMax_0);
            if (!success)
            {
                success = CheckTrigger(speed, distance, settings.SDM_ATS_TriggerSpeedMinMaxDistanceMinMax_1);
            }

            if (success)
            {
                atsStartSet = false;
                TurnToFinalYawAfterAnimateToStop = currentTargetYawValid;
                return eTravelMode.AnimateToAStop;
            }
        }

        return eTravelMode.None;
    }

    /// <summary>
    /// A turn on the spot is wanted within 1 m of the target when the heading is at least 45
    /// degrees off.
    /// </summary>
    private bool ShouldTurnOnSpot()
    {
        if (DistanceFromTargetFlat() < 1f && Mathf.Abs(CalcTurnRequired(false)) >= 45f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Boost time left in MovingToTarget. It is refilled while more than 1 m from a moving target,
    /// spent within 1 m, and zeroed in every other mode or target type.
    /// </summary>
    private float BoostTimer { get; set; }

    /// <summary>
    /// True when the target sits 90 degrees or more off our forward, i.e. beside or behind us.
    /// </summary>
    private bool MayHaveOvershotTarget()
    {
        Vector3 difference = currentTargetPosition - OwningEntity.WorldPosition;
        difference.y = 0;
                    
        var angle = Mathf.Abs(Vector3.SignedAngle(OwningEntity.PositionTracker.forward, difference, Vector3.up));

        return angle >= 90f;
    }

    private int timelineWarningCounter;

    /// <summary>
    /// Chooses this frame's wanted speed and turn for the current mode and returns whether a short
    /// move has reached its target. Hand-holding and a timeline override are handled before the
    /// mode switch.
    /// </summary>
    public virtual bool OnUpdateMovement(float elapsed)
    {
        TurnOnSpotWanted = false;
        humanReadableDebugInfo = "";

        CurrentTargetSpeedWanted = 0f;
        YawRemaining = 0f;
        bool tripCompleted = false;
        float turnUsed = 0f;

        bool finalTargetIsMoving = FinalTargetMode == EntityComponentSimpleMover.eTargetMode.TargetIsMoving;

        if (currentTravelMode != eTravelMode.MovingToTarget
            || FinalTargetMode != EntityComponentSimpleMover.eTargetMode.TargetIsMoving)
        {
            BoostTimer = 0f;
        }

        UpdateHandHoldingMode(elapsed);

        const float _defaultSmoothVelocityDampeningPeriod = 0.5f;
        float useSpeedDampeningPeriod = _defaultSmoothVelocityDampeningPeriod;

        // A timeline in control forces Idle before the switch below, so this frame's mode logic
        // already sees Idle.
        if (currentTravelMode != eTravelMode.Idle)
        {
            if (SimpleMover)
            {
                if (SimpleMover.IsTimeLineControllingUs)
                {
                    SetNewMode(eTravelMode.Idle);
                }
            }
        }
        
        switch (currentTravelMode)
        {
            // Completed modes drop to Idle after 1 second, or at once when the final target is
            // moving.
            case eTravelMode.CompletedMoveToTarget:

                if (finalTargetIsMoving || travelModeTimer > 1f)
                {
                    SetNewMode(eTravelMode.Idle);
                }

                break;

            case eTravelMode.CompletedTurnToFaceTarget:

                if (finalTargetIsMoving || travelModeTimer > 1f)
                {
                    SetNewMode(eTravelMode.Idle);
                }

                break;

            case eTravelMode.ShortDistanceMove:
            {
                bool walkSpeedAssigned = false;

                bool moveTripCompleted = false;

                // Sub-targets never turn on the spot, and never complete on distance here.
                bool needToTurn = !targetIsSubTarget && ShouldTurnOnSpot();

                float turnRequired = CalcTurnRequired(false);
                TurnCharacter(elapsed, turnRequired, out turnUsed);

                float distanceLeft = DistanceFromTargetFlat();

                // Drops to walk speed inside the slow-to-walk range, or inside the sharp-corner
                // range when the navmesh reports a sharp corner ahead.
                if (!targetIsSubTarget && distanceLeft <= settings.SDMslowToWalkRange)
                {
                    walkSpeedAssigned = true;
                }
                else if (IsApproachingSharpCorner && distanceLeft <= settings.SDMslowToWalkRangeOnSharpCorner)
                {
                    walkSpeedAssigned = true;
                }

                // The completion distance is A when a final yaw is wanted and B otherwise. Once
                // completed, the wanted speed stays at 0.
                float distanceThreshold = currentTargetYawValid ? settings.SDMcompletedDistanceA : settings.SDMcompletedDistanceB;

                if (!targetIsSubTarget && distanceLeft <= distanceThreshold)
                {
                    moveTripCompleted = true;
                }
                else
                {
                    if (needToTurn)
                    {
                        CurrentTargetSpeedWanted = TurnOnSpotSpeed;
                    }
                    else
                    {
                        CurrentTargetSpeedWanted =
                            walkSpeedAssigned ? WalkSpeed : RunSpeed;
                    }
                }

                if (!moveTripCompleted)
                {
                    moveTripCompleted = UpdateClosestDistanceAchieved();
                }

                if (moveTripCompleted)
                {
                    tripCompleted = true;
                }

                if (needToTurn)
                {
                    TurnOnSpotWanted = true;
                }
            }

                break;

            case eTravelMode.MovingToTarget:
            {
                bool moveTargetRule = settings && settings.allowMovingTargetCatchUpBoost;

                float turnRequired = CalcTurnRequired(false);
                YawRemaining = turnRequired;
                float distanceLeft = DistanceFromTargetFlat();
                // Far from the target, the speed smoothing period shrinks to 0.1 s so the speed
                // responds faster.
                if (distanceLeft > 4f)
                {
                    useSpeedDampeningPeriod = 0.1f;
                }

                // When facing away by the threshold or more, the wanted speed stays 0 and the
                // character only turns. Example: a 60 degree turn needed against a 45 degree limit
                // means no movement this frame.
                if (Mathf.Abs(turnRequired) < DontMoveWhenFacingAwayAngle)
                {
                    if (TargetIsMidPath)
                    {
                        CurrentTargetSpeedWanted = RunSpeed;
                    }
                    else
                    {
                        bool targetModeSet = false;

                        // Within 1 m of a moving target, any remaining boost is spent at boosted
                        // speed, after which the target's speed is matched (capped at RunSpeed).
                        // Sub-targets keep RunSpeed.
                        if (distanceLeft <= 1f)
                        {
                            if (finalTargetIsMoving && BoostTimer > 0f)
                            {
                                BoostTimer -= elapsed;
                                targetModeSet = true;
                            }
                            else if (finalTargetIsMoving || targetIsSubTarget)
                            {
                                CurrentTargetSpeedWanted =
                                    targetIsSubTarget ? RunSpeed : Mathf.Min(RunSpeed, SimpleMover.CurrentFinalTargetVelocityMagnitude);
                                BoostTimer = 0f;
                            }
                            else
                            {
                                CurrentTargetSpeedWanted = Mathf.Min(RunSpeed, SimpleMover.CurrentFinalTargetVelocityMagnitude);
                                BoostTimer = 0f;
                            }
                        }
                        else
                        {
                            // Further out, a moving target refills the boost timer each frame when
                            // allowed, and the speed is set below.
                            if (finalTargetIsMoving)
                            {
                                if (moveTargetRule)
                                {
                                    BoostTimer = settings.boostPeriod;
                                }

                                targetModeSet = true;
                            }
                            else
                            {
                                // just run
                                CurrentTargetSpeedWanted = RunSpeed;
                            }
                        }

                        // Boosted speed when catch-up boost is allowed, otherwise RunSpeed.
                        if (targetModeSet)
                        {
                            if (settings && settings.allowMovingTargetCatchUpBoost)
                            {
                                CurrentTargetSpeedWanted = settings.boostedRunSpeed;
                            }
                            else
                            {
                                CurrentTargetSpeedWanted = RunSpeed;
                            }
                        }
                    }
                }

                TurnCharacter(elapsed, turnRequired, out turnUsed);
            }
                break;

            case eTravelMode.ShortDistanceFromMovingTarget:
            {
                float turnRequired = CalcTurnRequired(false);
                TurnCharacter(elapsed, turnRequired, out turnUsed);

                // Matches the final target's speed times speedMatchMultiplier, and slows to 80%
                // when the target is already behind us.
                CurrentTargetSpeedWanted = SimpleMover.CurrentFinalTargetVelocityMagnitude;
                if (settings)
                {
                    CurrentTargetSpeedWanted *= settings.speedMatchMultiplier;
                }

                float aheadDistance = DistanceAheadOfTargetFlat();
                if (aheadDistance > 0f)
                {
                    CurrentTargetSpeedWanted *= 0.8f;
                }
            }
                break;

            case eTravelMode.HHLockedToTarget:
            {
                // Follows the partner's speed with a 0.01 s smoothing period, so the speed almost
                // exactly tracks it.
                CurrentTargetSpeedWanted = SimpleMover.CurrentFinalTargetVelocityMagnitude;
                useSpeedDampeningPeriod = .01f;
            }
                break;

            case eTravelMode.ComeToNaturalStop:
            {
                // Ramps from RunSpeed at the mode's start down to 0 after 1 s, and never exceeds
                // the entity's current speed.
                CurrentTargetSpeedWanted = Utils.RangeToRange(travelModeTimer, 0f, 1f, RunSpeed, 0f);

                CurrentTargetSpeedWanted = Mathf.Min(OwningEntity.Speed, CurrentTargetSpeedWanted);
            }

                break;

            case eTravelMode.AnimateToAStop:
            {
                // The character is lerped from where it was at ATS_LerpToFinalTargetAtTime to the
                // target by ATS_Period. Example: with a period of 1 and a lerp start at 0.6, time
                // 0.8 gives 0.5. Vector3.Lerp clamps past 1.
                if (settings.ATS_UseLerp)
                {
                    if (travelModeTimer >= settings.ATS_LerpToFinalTargetAtTime)
                    {
                        if (!atsStartSet)
                        {
                            atsStartingPosition = OwningEntity.WorldPosition;
                            atsStartSet = true;
                        }
                        float lerpPeriod = settings.ATS_Period - settings.ATS_LerpToFinalTargetAtTime;
                        float lerpTimer = travelModeTimer - settings.ATS_LerpToFinalTargetAtTime;
                        

                        float useRate = lerpTimer / lerpPeriod;

                        Vector3 target = Vector3.Lerp(atsStartingPosition, currentTargetPosition, useRate);
                        
                        MoveToNewPosition(target);
                    }
                }

                // The character keeps steering toward the target unless the target is already
                // beside or behind it.
                if (!MayHaveOvershotTarget())
                {
                    float turnRequired = CalcTurnRequired(false);
                    TurnCharacter(elapsed, turnRequired, out turnUsed);
                }
            }
                break;

            case eTravelMode.Idle:
                break;
            case eTravelMode.StationaryTurnToFaceFinalYaw:
                break;
        }

        if (IsExternallyForcedSlowMovementMode)
        {
            CurrentTargetSpeedWanted = Mathf.Min(CurrentTargetSpeedWanted, WalkSpeed);
        }

        // The brake probe is tested first and the slow probe only if that one is clear. Either
        // probe being blocked caps the speed at walking pace.
        if (AutoSlowOnCollisionAhead() && settings)
        {
            var q = OwningEntity.WorldRotation;

            var s = q * settings._CP_BrakeCollisionDetectorOffset + OwningEntity.WorldPosition;
            if (!SomervilleUtils.IsCollisionFree(s, settings._CP_BrakeCollisionDetectorRadius, settings._CP_ShowDebug))
            {
                CurrentTargetSpeedWanted = Mathf.Min(CurrentTargetSpeedWanted, WalkSpeed);
            }
            else
            {
                s = q * settings._CP_SlowCollisionDetectorOffset + OwningEntity.WorldPosition;
                if (!SomervilleUtils.IsCollisionFree(s, settings._CP_SlowCollisionDetectorRadius, settings._CP_ShowDebug))
                {
                    CurrentTargetSpeedWanted = Mathf.Min(CurrentTargetSpeedWanted, WalkSpeed);
                }
            }
        }

        SmoothedCurrentTargetSpeedMS = Mathf.SmoothDamp(SmoothedCurrentTargetSpeedMS, CurrentTargetSpeedWanted, ref SmoothedCurrentTargetSpeedVelocity,
            useSpeedDampeningPeriod);

        // The animation turn speed is this frame's turn in degrees per second, e.g. 36 degrees
        // over 0.1 s gives 360. Zero-length frames leave the previous value.
        if (elapsed > 0f)
        {
            if (turnUsed != 0f)
            {
                float useTurnAnimSpeed = turnUsed / elapsed;
                
                SetCurrentAnimTurnSpeed(useTurnAnimSpeed);
            }
            else
            {
                SetCurrentAnimTurnSpeed(0f);
            }
        }

        return tripCompleted;
    }

    /// <summary>
    /// Compares the unsmoothed wanted speed, so it is true during boosted speeds too.
    /// </summary>
    public bool IsRunning()
    {
        return CurrentTargetSpeedWanted >= RunSpeed;
    }


    protected float CurrentAnimTurnSpeed;

    /// <summary>
    /// Timestamped position histories of the target, fed by SetCurrentTarget, and of ourselves, fed
    /// by OnUpdate.
    /// </summary>
    private TargetHistory targetHistory;
    private TargetHistory ourHistory;

    /// <summary>
    /// Pulls a position onto a sphere around the target when it is outside. Example: target at the
    /// origin, position (3,0,0), range 2 gives (2,0,0) and true. A range of zero or less leaves the
    /// position as it is.
    /// </summary>
    bool KeepWithinRange(Vector3 target, Vector3 position, float range, out Vector3 positionInRange)
    {
        if (range <= 0f)
        {
            positionInRange = position;
            return false;
        }

        Vector3 difference = position - target;
        if (difference.sqrMagnitude < range * range)
        {
            positionInRange = position;
            return false;
        }

        positionInRange = (difference.normalized * range) + target;
        return true;
    }

    Vector3 targetUsedForRecordDistance;

    /// <summary>
    /// Builds two rich-text lines: the turn speed, the slow or speed-scale tag, the mode and whole
    /// seconds in it, and intent on the first. The wanted versus target speed, the distance ahead
    /// and the turn-on-spot flag are on the second.
    /// </summary>
    public virtual bool GetDebug(out string text)
    {
        targetHistory.GetAverageSpeed(out float averageTargetHistorySpeed);
        ourHistory.GetAverageSpeed(out float averageOurHistorySpeed);

        text = "";

        const string turnText = "Turn";
        
        text += $"[{turnText}:{CurrentAnimTurnSpeed:0}] ";

        if (forceSlowModeEnabled)
        {
            text += $"[{UnityUtils.AddRichTextColourTag("SLOW", Color.cyan)}] ";
        }
        else if (topSpeedChanged)
        {
            text += $"[Spd x{topSpeedScale:0.0}] ";
        }

        text += $"[{UnityUtils.AddRichTextColourTag(currentTravelMode.ToString(), Color.cyan)} {(int)travelModeTimer}s]";

        if (IsIntendingIdle)
        {
            text += $"{UnityUtils.AddRichTextColourTag("[IntendIdle]", Color.green)}";
        }

        if (!string.IsNullOrEmpty(humanReadableDebugInfo))
        {
            text += $"[{UnityUtils.AddRichTextColourTag(humanReadableDebugInfo, Color.green)}] ";
        }

        text += "\n";

        string speedStr = $"{CurrentTargetSpeedWanted:0.0}ms";
        // An exact 0 is shown as STOP and an exact WalkSpeed as WALK; other speeds are shown as
        // numbers.
        if (CurrentTargetSpeedWanted == 0)
        {
            speedStr = "[STOP]";
        }
        else if (CurrentTargetSpeedWanted == WalkSpeed)
        {
            speedStr = "[WALK]";
        }

        text += $"[Target:{UnityUtils.AddRichTextColourTag(speedStr, Color.green)}";

        if (SimpleMover)
        {
            speedStr = $"{SimpleMover.CurrentFinalTargetVelocityMagnitude:0.0}ms";
            text += $"/{UnityUtils.AddRichTextColourTag(speedStr, Color.cyan)}] ";
        }

        float _deltaAhead = DistanceAheadOfTargetFlat();
        if (_deltaAhead > 0f)
        {
            text += $"+{_deltaAhead:0.00}m ";
        }

        if (TurnOnSpotWanted)
        {
            text += $"{UnityUtils.AddRichTextColourTag("[TurnOnSpot]", Color.blue)}";
        }

        // The text always contains at least the line break, so this returns true.
        return !string.IsNullOrEmpty(text);
    }

    protected Vector3 currentTargetPosition = Vector3.zero;

    #region Entity Attachment System

    /// <summary>
    /// Net attach count. Each attach adds one and each detach subtracts one, and any positive count
    /// counts as carrying.
    /// </summary>
    int EntityAttachmentCounter = 0;

    public void OnEntityAttached(bool attach, EntityBase child)
    {
        EntityAttachmentCounter += attach ? 1 : -1;
    }

    public bool IsEntityCarried()
    {
        return EntityAttachmentCounter > 0;
    }

    #endregion

    public bool IsGotoCommandYawTurnInProgress
    {
        get
        {
            // True while a target yaw is set and the mode is anything other than Idle,
            // CompletedTurnToFaceTarget or HHLockedToTarget.
            return currentTargetYawValid && currentTravelMode != eTravelMode.Idle && currentTravelMode != eTravelMode.CompletedTurnToFaceTarget && currentTravelMode != eTravelMode.HHLockedToTarget;
        }
    }
}
}
