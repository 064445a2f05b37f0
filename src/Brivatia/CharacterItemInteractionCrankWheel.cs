/*
 * Drives a crank wheel that a character grabs and turns by rotating a stick, by a horizontal or
 * vertical slider stroke, or that is set from received transmitter data. OnUpdate runs each frame
 * in a fixed order. UpdateState steps the grab state machine and reads input into
 * targetCrankAngle, UpdateCrankWheelAngle folds that into a clamped clockwise total, and
 * externalAngle then follows the total at a turn rate that inertia can slow. externalAngle is the
 * angle shown on crankRotationParent, sent as transmitter data, and driven by auto-complete when
 * nobody holds the crank. The local current and target angles are the negation of the clockwise
 * angles, wrapped to -180..180.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class CharacterItemInteractionCrankWheel : CharacterItemInteractionBaseInputDevice
    {
        /// <summary>
        /// The grab cycle runs Idle, ReachingForItem, UsingItem, PuttingDownItem, Finish and back
        /// to Idle, and ReachingForItem can jump straight to Finish. None is used only inside
        /// UpdateState to mean no transition this frame.
        /// </summary>
        public enum eState
        {
            None,
            Idle,
            ReachingForItem,
            UsingItem,
            PuttingDownItem,
            Finish,
        }

        /// <summary>
        /// RotateThumbStyle reads a rotation angle from the controller, while the two slider styles
        /// read one stick direction and map it across rotationRange.
        /// </summary>
        public enum eOperationMode
        {
            RotateThumbStyle,
            HorizontalSliderStyle,
            VerticalSliderStyle,
        }

        [Header("How does the player operate the crank?")]
        public eOperationMode operationMode;

        [Header("IK Pose")]
        public IKPoseBase pickUpPose;

        //If not set, will not rotate.
        public Transform crankRotationParent;
        /// <summary>
        /// Local axis about which crankRotationParent is turned by the negated externalAngle.
        /// </summary>
        public Vector3 crankRotationAxis = Vector3.forward;

        /// <summary>
        /// Bounds are in clockwise degrees and may span more than one turn.
        /// totalClockwiseCrankAngle is clamped to them, and local angles are clamped to their
        /// negation, -y..-x.
        /// </summary>
        [Header("What is the rotation range? (Clockwise is positive)")]
        public Vector2 rotationRange = new Vector2(-180.0f, 180.0f);

        [Header("Is this crank offset from straight up?")]
        [Range(0.0f, 360.0f)]
        public float inputRotationOffset = 0.0f;

        /// <summary>
        /// Fraction along rotationRange used by DoValidate and OnStart; with -180..180, 0.25 gives
        /// a start angle of -90.
        /// </summary>
        [Header("Set initial value here")]
        [Range(0.0f, 1.0f)]
        public float startRotation = 0.0f;

        public bool drawRange = false;

        /// <summary>
        /// Zero disables snapping. Otherwise the target is snapped from the current local angle
        /// whenever the crank is not being controlled and no data is being received.
        /// </summary>
        [Header("Does this have an angle snap?")]
        public float snapAngle = 0;

        public float timeToReachOut = 0.05f;
        public float timeToPutDown = 0.2f;

        public bool useLimbIK = false;

        /// <summary>
        /// Auto-complete runs only while no character is reaching for, using or putting down the
        /// crank. Below autoCompleteAngleThreshold, externalAngle is driven down to
        /// rotationRange.x; at or above it, up to rotationRange.y. autoCompleteDeadZone stops a
        /// fresh run from starting while externalAngle is below it.
        /// </summary>
        [Header("Set forceAutoComplete to make this crank auto return or auto complete depending on whether threshold reached")]
        public bool forceAutoComplete = false;
        public float autoCompleteDeadZone = 0;
        public float autoCompleteAngleThreshold = 0;
        /// <summary>
        /// Seconds that auto-complete has been moving the angle; it drops to 0 on any UpdateState
        /// that moves nothing, which also stops the VFX.
        /// </summary>
        private float autoCompleteTimer = 0;

        public ParticleSystem crankWheelVFX;

        /// <summary>
        /// Degrees per second at which externalAngle follows the clockwise total under full
        /// control, before inertia scaling.
        /// </summary>
        [Header("How fast crank can turn to catch up with players input")]
        public float maxTurnRate = 180;

        /// <summary>
        /// autoCompleteSpeed rises with autoCompleteTimer over this many seconds towards
        /// autoCompleteMaxSpeed. That value is then multiplied by 179 to give degrees per update,
        /// not per second.
        /// </summary>
        public float autoCompleteTimeToReachMaxSpeed = 2.0f;
        [Range(0.0f,1.0f)]
        public float autoCompleteMaxSpeed = 0.1f;

        /// <summary>
        /// When on, CurrentTurnRate starts low and grows as inertiaTimer builds up while the player
        /// keeps turning.
        /// </summary>
        [Header("Make crank wheel slow at start but get easier as player rotates it?")]
        public bool useInputInertia = true;
        [Header("Over what period of time will inertia fall off?")]
        public float inertiaDropOffPeriod = 2.0f;//seconds

        eState currentState = eState.Idle;
        float stateTimer = 0.0f;
        float currentIKWeight = 0.0f;

        public eState CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
            }
        }

        public float CurrentIKWeight
        {
            get
            {
                return currentIKWeight;
            }
            set
            {
            }
        }

        //Inputs
        float targetCrankAngle = 0.0f;

        //Outputs
        public float currentCrankAngle { get; private set; }
        /// <summary>
        /// Kept inside rotationRange by UpdateCrankWheelAngle; unlike the local angles it is not
        /// wrapped into -180..180.
        /// </summary>
        public float totalClockwiseCrankAngle { get; private set; }//Total angle including extra revs.
        /// <summary>
        /// The angle shown on the crank, transmitted as data and used for inertia and the VFX. It
        /// lags totalClockwiseCrankAngle while the player turns and leads it during auto-complete.
        /// </summary>
        public float externalAngle { get; private set; }
        /// <summary>
        /// Set to 0 at the start of every UpdateState and given a value only while auto-complete is
        /// active outside PuttingDownItem.
        /// </summary>
        public float autoCompleteSpeed { get; private set; }

        public bool autoCompleteInUse
        {
            get
            {
                return autoCompleteTimer > 0;
            }
        }

        //If the player moves above a certain speed, it will smoothly deviate.
        //Slower and it should require a little more care.
        const float restingMaxDeltaAngle = 180.0f;
        const float activeMaxDeltaAngle = 30;
        /// <summary>
        /// Largest local-angle jump per frame accepted in RotateThumbStyle. A range of 180 degrees
        /// or less returns 360, which no Mathf.DeltaAngle result can exceed, so such cranks are
        /// never limited.
        /// </summary>
        float MaxDeltaAngle
        {
            get
            {
                var range = rotationRange.y - rotationRange.x;
                var isSinglePass = (range <= restingMaxDeltaAngle);
                if (isSinglePass)
                {
                    return 360;
                }
                return maxDeltaAngle;
            }
        }
        /// <summary>
        /// Set to 180 whenever the crank is not being controlled, and to activeMaxDeltaAngle after
        /// a jump is rejected.
        /// </summary>
        float maxDeltaAngle = 180.0f;
        float lastDelta = 0.0f;

        //Inertia calculation:
        float inertiaTimer = 0;
        /// <summary>
        /// Direction of the last controlled movement, -1, 0 or 1; 0 lets inertia decay.
        /// </summary>
        int lastDirection = 0;
        /// <summary>
        /// externalAngle from the previous UpdateInertia call, also compared with the range bounds
        /// to stop the VFX.
        /// </summary>
        float lastAngle = 0;

        /// <summary>
        /// Takes the larger of the inertia-scaled turn rate and the auto-complete speed. While data
        /// is being received, it reports the speed measured from those updates instead. With
        /// inertia off, currentInertiaAmount is 0, so only the auto-complete speed counts.
        /// </summary>
        public float currentTurnRateForFeedback
        {
            get
            {
                if (!isReceivingData)
                    return Mathf.Max(CurrentTurnRate * currentInertiaAmount, autoCompleteSpeed);
                return speedWhenSetFromTransmitterData;
            }
        }

        /// <summary>
        /// Starts near 10% of maxTurnRate while inertiaTimer is below inertiaDropOffPeriod. With
        /// maxTurnRate 180 and a period of 2, a timer of 0 gives about 18 degrees per second and a
        /// timer of 1 gives 0.6 × 180 = 108. Once the timer reaches the period, the full 180
        /// applies.
        /// </summary>
        public float CurrentTurnRate {
            get
            {
                if (useInputInertia && inertiaTimer < inertiaDropOffPeriod)
                {
                    var f = (inertiaTimer / inertiaDropOffPeriod);
                    f = f + 0.100000024f;// The idea here is we don't want to ramp from zero but more ramp from 10%
                    return maxTurnRate * f;
                }
                return maxTurnRate;
            }
        }

        /// <summary>
        /// Fraction of the inertia period built up; with a period of 2 and a timer of 0.5 this is
        /// 0.25.
        /// </summary>
        public float currentInertiaAmount
        {
            get
            {
                if (!useInputInertia)
                {
                    return 0;
                }
                var t = inertiaTimer / inertiaDropOffPeriod;
                t = Mathf.Clamp01(t);
                return t;
            }
        }

        /// <summary>
        /// Previous totalClockwiseCrankAngle and the speed derived from it, used for feedback while
        /// data is being received.
        /// </summary>
        private float prevTotalAngleWhenSetFromTransmitterData = 0.0f;
        private float speedWhenSetFromTransmitterData = 0.0f;

        /// <summary>
        /// Also poses crankRotationParent at the start angle, negated to match UpdateVisuals, which
        /// turns it by -externalAngle.
        /// </summary>
        public override void DoValidate()
        {
            base.DoValidate();
            IKToolPreviewable.MakePreviewable(gameObject, pickUpPose, crankRotationParent);

            if (crankRotationParent)
            {
                crankRotationParent.localRotation = Quaternion.AngleAxis(-GetStartAngle(), crankRotationAxis);
            }
        }

        /// <summary>
        /// After the base rules, running and moving around are refused, so the character stays put.
        /// </summary>
        public override bool IsActionAllowed(PlayerStatus.ePlayerAction action)
        {
            if (!base.IsActionAllowed(action))
            {
                return false;
            }

            if (action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside ||
                action == PlayerStatus.ePlayerAction.RunWhenOutside ||
                action == PlayerStatus.ePlayerAction.MoveAround)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only an idle crank can be taken, whatever the base class allows.
        /// </summary>
        public override bool IsAvailableForUse()
        {
            return base.IsAvailableForUse() &&
                currentState == eState.Idle;
        }

        /// <summary>
        /// Counts as in use from the moment a client is assigned until Finish returns the state to
        /// Idle.
        /// </summary>
        public override bool IsInUse
        {
            get
            {
                return (currentState != eState.Idle ||
                    currentClient != null);
            }
        }

        public bool isRecievingExternalData
        {
            get
            {
                return isReceivingData;
            }
        }

        /// <summary>
        /// Null when no client holds the crank.
        /// </summary>
        EntityComponentIKManagerBiped IKManager()
        {
            if (!currentClient)
            {
                return null;
            }
            return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
        }

        /// <summary>
        /// Passing false disables the listed colliders and makes the rigidbodies kinematic while
        /// the crank is held; Finish passes true to restore them. Each flag gates its own list.
        /// </summary>
        protected void SetPhysicsComponents(bool active)
        {
            if (disableCollidersDuringInteraction)
            {
                foreach (var col in colliders)
                {
                    col.enabled = active;
                }
            }
            if (disableRigidBodyDuringInteraction)
            {
                foreach (var rb in rigidbodies)
                {
                    rb.isKinematic = !active;
                }
            }
        }

        /// <summary>
        /// Fraction of one turn covered by the shown angle, taken from the wrapped, negated
        /// externalAngle.
        /// </summary>
        public float GetRevolutionProgress()
        {
            return Utils.NormaliseDegrees360(-externalAngle) / 360.0f;
        }

        /// <summary>
        /// Linear map of 0..1 onto rotationRange: with -180..180, 0.25 gives 0.25 × 360 - 180 =
        /// -90.
        /// </summary>
        public override float GetValueFrom01Data(float value)
        {
            return (value * (rotationRange.y - rotationRange.x)) + rotationRange.x;
        }

        /// <summary>
        /// Same mapping as GetValueFrom01Data, applied to startRotation.
        /// </summary>
        float GetStartAngle()
        {
            return Mathf.Lerp(rotationRange.x, rotationRange.y, startRotation);
        }

        /// <summary>
        /// Seeds every angle from startRotation so the first frame does not move the crank. With a
        /// start angle of -90, the local angles become 90 and the clockwise total and externalAngle
        /// become -90.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            targetCrankAngle = currentCrankAngle = -GetStartAngle();

            totalClockwiseCrankAngle = -targetCrankAngle;
            externalAngle = totalClockwiseCrankAngle;
        }

        //Testing ability to have the crank affect the VFX.
        bool angleOverrideOnce = true;
        /// <summary>
        /// When set, the first transmitted angle is captured in transmitVFXManualAngleSet, and the
        /// VFX also stops when the crank sits at that angle.
        /// </summary>
        public bool useManualVFXAngleOverride;
        public float transmitVFXManualAngleSet = 0;

        /// <summary>
        /// Order matters here. Input and state come first, then UpdateCrankWheelAngle folds the
        /// target into the clockwise total, and only then is externalAngle reconciled with the
        /// total. A remote controller drives input directly while the crank is idle, bypassing the
        /// grab states.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {

            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;
 
            if (elapsed <= 0) //Because this doesn't consume any time, don't allow VFX or IK to update.
                return;

            UpdateSpeedWhenSettingFromTransmitterData(elapsed);//Need to do this pretty early.

            base.OnUpdate(elapsed);
 
            bool is_being_controlled = false;
            if (IsUnderActiveRemoteControl() && currentState == eState.Idle)
            {
                UpdateUserInput(ref is_being_controlled);
            }
            else
            {
                UpdateState(elapsed, out is_being_controlled);
            }
            UpdateCrankWheelAngle(elapsed);

            // Full control means a character holds the crank and input was reported this frame;
            // only then does externalAngle chase the total.
            bool isUsingFull360Control = false;
            if (currentState == eState.UsingItem && is_being_controlled)
            {
                isUsingFull360Control = true;
            }

                // Auto-complete moves externalAngle itself, so the total is dragged along to
                // match.
                if (IsAutoCompleteActive())
            {
                totalClockwiseCrankAngle = externalAngle;
            }
            else if (isUsingFull360Control)
            {
                // Steps at most CurrentTurnRate × elapsed per frame, which is what makes inertia
                // felt: a large input jump takes several frames to show.
                externalAngle = Utils.ApproachPerFrame(externalAngle, totalClockwiseCrankAngle, (elapsed * CurrentTurnRate));
            }
            else if (currentState == eState.PuttingDownItem || currentState == eState.UsingItem)//putting down or player isn't controlling crank.
            {
                //We need to make sure the external angle doesn't get more revs when letting go of the crank.
                totalClockwiseCrankAngle = externalAngle;
                targetCrankAngle = -externalAngle;
                currentCrankAngle = -externalAngle;
            }
            
            // crankRotationParent is read without a check here, so it must be assigned whenever
            // pickUpPose is.
            if (entityComponentIKManager && IsIKActive()) //if my IK has been ACTIVATED, do the IK.
            {
                if (pickUpPose)
                {
                    var entityComponentIKManagerBiped = entityComponentIKManager.bipedIKManager;
                    Quaternion rotation = crankRotationParent.rotation;
                    Vector3 position = crankRotationParent.position;
                    //There's no transform here for the pick up pose to align to, so we give it the crank parent's rotation instead.
                    pickUpPose.SetData(entityComponentIKManagerBiped, position, rotation);
                }
            }

            // The VFX stops when lastAngle sits exactly on a bound, or on the captured manual
            // angle, and starts only while auto-complete is moving the crank. The final check
            // stops it whenever auto-complete is idle.
            if (crankWheelVFX)
            {
                if (useManualVFXAngleOverride)
                {
                    if (lastAngle == rotationRange.x || lastAngle == transmitVFXManualAngleSet || lastAngle == rotationRange.y)
                    {
                        crankWheelVFX.Stop();
                    }
                    else
                    {
                        if (autoCompleteTimer != 0 && !crankWheelVFX.isPlaying)
                        {
                            crankWheelVFX.Play();
                        }
                    }
                }
                else
                {
                    if (lastAngle == rotationRange.x || lastAngle == rotationRange.y)
                    {
                        crankWheelVFX.Stop();
                    }
                    else
                    {
                        if (autoCompleteTimer != 0 && !crankWheelVFX.isPlaying)
                        {
                            crankWheelVFX.Play();
                        }
                    }
                }
                

                if (autoCompleteTimer == 0)
                {
                    crankWheelVFX.Stop();
                }
            }
        }

        /// <summary>
        /// Runs the grab state machine and reads input while UsingItem. It then applies snapping,
        /// jump limiting, auto-complete and the final target clamp. is_being_controlled reports
        /// whether input moved the crank this frame. currentIKWeight is reset first, so a state
        /// that doesn't set it leaves the IK weight at 0.
        /// </summary>
        void UpdateState(float elapsed, out bool is_being_controlled)
        {
            currentIKWeight = 0;
            is_being_controlled = false;
            eState nextState = eState.None;
            switch (currentState)
            {
                case eState.Idle:
                    // Inertia still updates while idle, but with is_being_controlled false it only
                    // decays.
                    UpdateInertia(elapsed, is_being_controlled);

                    if (currentClient != null)
                    {
                        SetPhysicsComponents(false);
                        nextState = eState.ReachingForItem;
                    }
                    break;

                case eState.ReachingForItem:
                    if (pickUpPose)
                    {
                        pickUpPose.UpdateUserTransform(elapsed, currentClient.PositionTracker, pickUpPose.transform);
                        
                    }
                    // Weight ramps over timeToReachOut: with 0.05 s and a timer of 0.025 s the
                    // weight is 0.5.
                    currentIKWeight = Mathf.Clamp(stateTimer / timeToReachOut, 0.0f, 1.0f);
                    // Each grab starts with no inertia, so turning begins at the reduced rate.
                    inertiaTimer = 0;

                    if (!HasRequiredInputAndAbleToInteract())
                    {
                        nextState = eState.Finish;
                    }
                    else if (stateTimer >= timeToReachOut)
                    {
                        nextState = eState.UsingItem;
                    }
                    break;
                case eState.UsingItem:
                    if (pickUpPose)
                    {
                        pickUpPose.UpdateUserTransform(elapsed, currentClient.PositionTracker, pickUpPose.transform);
                    }
                    currentIKWeight = 1.0f;

                    if (!HasRequiredInputAndAbleToInteract())
                    {
                        nextState = eState.PuttingDownItem;
                    }
                    else
                    {
                        // While locked, input is not read, so is_being_controlled stays false and
                        // OnUpdate treats the crank as let go this frame.
                        if (!InteractionUpdateTemporarilyLocked)
                        {
                            UpdateUserInput(ref is_being_controlled);
                        }
                    }

                    UpdateInertia(elapsed, is_being_controlled);

                    break;

                case eState.PuttingDownItem:
                    {
                        var t = Mathf.Min(1.0f, stateTimer / timeToPutDown);
                        t = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, t);
                        currentIKWeight = 1.0f;

                        if (stateTimer >= timeToPutDown)
                        {
                            nextState = eState.Finish;
                        }
                    }
                    break;
                // Restores physics, drops the client and clears any charge connection on the
                // conduit before going idle. The conduit is told to update only if a charge was
                // actually connected.
                case eState.Finish:
                    SetPhysicsComponents(true);
                    currentClient = null;

                    if (ourConduit)
                    {
                        if (ourConduit.isConnectedToChargeBlue || ourConduit.isConnectedToChargeRed)
                        {
                            ourConduit.isConnectedToChargeBlue = false;
                            ourConduit.isConnectedToChargeRed = false;
                            ourConduit.UpdateNetworkPowerAndChargeStatus();
                        }
                    }

                    nextState = eState.Idle;
                    break;
            }

            // stateTimer counts time spent in the current state and restarts at 0 on each
            // transition.
            if (nextState != eState.None)
            {
                currentState = nextState;
                stateTimer = 0;
            }
            else
            {
                stateTimer += elapsed;
            }

            bool angleIsChanging = false;

            if (!isReceivingData)
            {
                //Apply Angle Snaps
                if (!is_being_controlled)
                {
                    // Snapping sets the target, so UpdateCrankWheelAngle then turns the crank
                    // towards the snapped angle.
                    if (snapAngle != 0)
                    {
                        targetCrankAngle = Utils.Snap(currentCrankAngle, snapAngle);
                    }
                    maxDeltaAngle = 180; //lock controls
                }

                //Limit the rotation based on the previous rotation delta.
                if (operationMode == eOperationMode.RotateThumbStyle)
                {
                    // A target further than MaxDeltaAngle from the current angle is replaced by
                    // repeating the previous frame's delta, so a sudden flip of the stick
                    // continues the last motion instead.
                    var currentDelta = Mathf.DeltaAngle(currentCrankAngle, targetCrankAngle);
                    if (Mathf.Abs(currentDelta) > MaxDeltaAngle)
                    {
                        targetCrankAngle = currentCrankAngle + lastDelta;
                        maxDeltaAngle = activeMaxDeltaAngle; //unlock controls
                    }
                    else
                    {
                        lastDelta = currentDelta;
                    }
                }
            }

            autoCompleteSpeed = 0;
            if (IsAutoCompleteActive() && currentState != eState.PuttingDownItem)
            {
                // Speed grows with autoCompleteTimer towards autoCompleteMaxSpeed × 179 degrees
                // per update.
                var ds = Utils.RangeToRange(autoCompleteTimer, 0, autoCompleteTimeToReachMaxSpeed, 0, autoCompleteMaxSpeed);
                var speed = ds * 179.0f;
                autoCompleteSpeed = speed;

                // The threshold splits the range: below it the crank runs back to rotationRange.x,
                // and at or above it on to rotationRange.y. Max and Min stop it exactly at the
                // bound.
                if (externalAngle < autoCompleteAngleThreshold && externalAngle > rotationRange.x)
                {
                    angleIsChanging = true;
                    updateSentDataThisFrame = true;
                    //Auto-complete from lower bound
                    externalAngle = Mathf.Max(externalAngle - (speed), rotationRange.x);
                }
                else if (externalAngle >= autoCompleteAngleThreshold && externalAngle < rotationRange.y)
                {
                    angleIsChanging = true;
                    updateSentDataThisFrame = true;
                    //Auto-complete from upper bound
                    externalAngle = Mathf.Min(externalAngle + (speed), rotationRange.y);
                }

                //Keep all angle values in synch
                if (angleIsChanging)
                {
                    // Local angles are re-derived from the new external angle, so
                    // UpdateCrankWheelAngle sees no difference and does not move the total again.
                    totalClockwiseCrankAngle = externalAngle;
                    currentCrankAngle = Utils.NormaliseDegrees180(-totalClockwiseCrankAngle);
                    targetCrankAngle = currentCrankAngle;
                }
            }

            // Once a bound is reached nothing changes, so the timer drops to 0, the next run
            // starts again from zero speed, and the VFX stops.
            if (!angleIsChanging)
            {
                autoCompleteTimer = 0;    
            }
            else
            {
                autoCompleteTimer += elapsed;
            }

            // Local angles are the negation of clockwise ones, so the bounds swap: -180..90
            // clockwise becomes -90..180 local.
            targetCrankAngle = Mathf.Clamp(targetCrankAngle, -rotationRange.y, -rotationRange.x);
            targetCrankAngle = MathUtils.ClampAngle(targetCrankAngle, -rotationRange.y, -rotationRange.x);
        }

        /// <summary>
        /// True only while forceAutoComplete is set and nobody is reaching for, using or putting
        /// down the crank. The dead zone blocks only a run that has not started; once
        /// autoCompleteTimer is above 0, the run continues even below autoCompleteDeadZone.
        /// </summary>
        bool IsAutoCompleteActive()
        {
            bool forceCompleteActive = forceAutoComplete && (currentState != eState.ReachingForItem) && (currentState != eState.UsingItem) && (currentState != eState.PuttingDownItem);
            if (forceCompleteActive && autoCompleteDeadZone > 0 && autoCompleteTimer == 0 && externalAngle < autoCompleteDeadZone)
            {
                forceCompleteActive = false;
            }
            return forceCompleteActive;
        }

        /// <summary>
        /// Writes the new local target into targetCrankAngle and sets is_being_controlled when
        /// input was present.
        /// </summary>
        void UpdateUserInput(ref bool is_being_controlled)
        {
            if (operationMode == eOperationMode.RotateThumbStyle)
            {
                // The controller may overwrite targetCrankAngle and reports whether the player is
                // turning; inputRotationOffset is then added.
                is_being_controlled = interactionController.GetUserInputRotationAngle(this, ref targetCrankAngle, totalClockwiseCrankAngle);

                targetCrankAngle += inputRotationOffset;

                // With a digital method, a push of at least 0.5 on either axis replaces the
                // controller's angle with one 90 degrees from the current local angle. If one axis
                // is pushed negative and the other positive, left wins.
                if (AppManagerSomerville.IsNotUsingAnalogueControlMethod)
                {
                    Vector2 value = Vector2.zero;
                    
                    if (interactionController.GetUserInputAim2D(ref value))
                    {
                        var left = value.x <= -0.5f || value.y <= -0.5f;
                        var right = value.x >= 0.5f || value.y >= 0.5f;

                        if (left || right)
                        {
                            targetCrankAngle = -totalClockwiseCrankAngle;
                            targetCrankAngle += left ? -90 : 90; //Luckily this works nicely over the 180 -> -180 divide (as long as the -180 first)
                            is_being_controlled = true;
                            return; //RETURN
                        }
                    }
                }
                //For all other input methods we just go with the IInputRotationInteractionHandler above
            }
            else
            {
                // The current angle is offered as 0..1; the result is a stick value, mapped back
                // from -1..1 onto the range and negated into the local angle.
                float userValue = Utils.RangeToRange(-currentCrankAngle, rotationRange.x, rotationRange.y, 0, 1);

                if (operationMode == eOperationMode.HorizontalSliderStyle)
                {
                    is_being_controlled = interactionController.GetUserInput(this, ref userValue, Vector3.right, false);
                }
                else
                {
                    is_being_controlled = interactionController.GetUserInput(this, ref userValue, Vector3.up, false);
                }

                if (is_being_controlled)
                {
                    targetCrankAngle = -Utils.RangeToRange(userValue, -1, 1, rotationRange.x, rotationRange.y);
                }
            }
        }

        /// <summary>
        /// Adds the shortest signed difference between the current and target local angles to the
        /// clockwise total, subtracting because the two count in opposite senses. It then clamps
        /// the total and re-derives the local angle. From current -10 to target -40 the delta is
        /// -30, so the total rises by 30. Since each step is at most 180, the total can build up
        /// several turns across frames.
        /// </summary>
        void UpdateCrankWheelAngle(float elapsed)
        {
            float target_local_crank_angle = targetCrankAngle;
            if (currentCrankAngle != target_local_crank_angle)
            {
                totalClockwiseCrankAngle -= Mathf.DeltaAngle(currentCrankAngle, target_local_crank_angle);

                // The clamp works whichever bound is larger.
                if (rotationRange.x <= rotationRange.y)
                {
                    totalClockwiseCrankAngle = Mathf.Clamp(totalClockwiseCrankAngle, rotationRange.x, rotationRange.y);
                }
                else
                {
                    totalClockwiseCrankAngle = Mathf.Clamp(totalClockwiseCrankAngle, rotationRange.y, rotationRange.x);
                }

                // Re-deriving from the clamped total leaves the local angle at a bound instead of
                // at the rejected target.
                currentCrankAngle = Utils.NormaliseDegrees180(-totalClockwiseCrankAngle);
            }

            // The transform follows externalAngle, which OnUpdate updates only after this call.
            UpdateVisuals();
        }

        void UpdateVisuals()
        {
            if (crankRotationParent)
            {
                var angle = -externalAngle;
                crankRotationParent.localRotation = Quaternion.AngleAxis(angle, crankRotationAxis);
            }
        }

        float MoveTowardsAngleClamped(float current, float target, float maxDelta)
        {
            var delta = Mathf.DeltaAngle(current, target);

            if (delta == 0)
            {
                return target;
            }

            bool adjustedAtLowerBound = false;
            if (target != -rotationRange.x && Mathf.Abs(totalClockwiseCrankAngle - rotationRange.x) < 360.0f)
            {
                if (MathUtils.SignOrZero(delta) == RotationSense(current, -rotationRange.x) || RotationSense(current, -rotationRange.x) == 0)
                {
                    if (RotationSense(rotationRange.x, -current) > RotationSense(rotationRange.x, -current - delta))
                    {
                        delta = delta - 360.0f;
                        adjustedAtLowerBound = true;
                    }
                }
            }


            // Comparing to upper bound
            if (!adjustedAtLowerBound && target != -rotationRange.y && Mathf.Abs(rotationRange.y - totalClockwiseCrankAngle) < 360.0f)
            {
                if (MathUtils.SignOrZero(delta) == RotationSense(current, -rotationRange.y) || RotationSense(current,- rotationRange.y) == 0)
                {                
                    if (RotationSense(rotationRange.y, -current) < RotationSense(rotationRange.y, -current - delta))
                    {
                        delta = 360.0f - delta;
                    }
                }
            }


            if (-maxDelta < delta && delta < maxDelta)
            {
                return target;
            }

            target = current + delta;
            return Mathf.MoveTowards(current, target, maxDelta);
        }
                
        /// <summary>
        /// Sign of the shortest turn from one angle to another.
        /// </summary>
        float RotationSense(float from, float to)
        {
            return MathUtils.SignOrZero(Mathf.DeltaAngle(from, to));
        }

        bool useBlockingValue = false;
        float blockingValue = 0f;

        /// <summary>
        /// While use is set, GetTransmitterData never sends less than value, whatever the crank's
        /// position.
        /// </summary>
        public void SetBlockingValue(bool use, float value)
        {
            useBlockingValue = use;
            blockingValue = value;
        }

        /// <summary>
        /// Sends externalAngle as a fraction of rotationRange, so the receiver sees what the crank
        /// shows rather than the raw total.
        /// </summary>
        public override float GetTransmitterData()
        {
            if (useBlockingValue)
            {
                float normalValue = Utils.RangeToRange(externalAngle, rotationRange.x, rotationRange.y, 0.0f, 1.0f);
                normalValue = Mathf.Max(normalValue, blockingValue);
                return normalValue;
            }

            return Utils.RangeToRange(externalAngle, rotationRange.x, rotationRange.y, 0.0f, 1.0f);
        }

        /// <summary>
        /// Inverse of GetTransmitterData: the fraction becomes a clockwise total and every angle is
        /// set to match, so nothing needs to move towards it. With -180..180 and data 0.75, the
        /// total is 0.75 × 360 - 180 = 90 and the local angles are -90.
        /// </summary>
        protected override void SetFromTransmitterData(float data, bool allowBroadcast)
        {
            base.SetFromTransmitterData(data, allowBroadcast);
            var range = rotationRange.y - rotationRange.x;
            totalClockwiseCrankAngle = (data * range) + rotationRange.x;

            // angleOverrideOnce is not reset here, so only the first received angle is captured.
            if (useManualVFXAngleOverride && angleOverrideOnce)
            {
                angleOverrideOnce = false;
                transmitVFXManualAngleSet = totalClockwiseCrankAngle;
            }
            


            targetCrankAngle = Utils.NormaliseDegrees180(-totalClockwiseCrankAngle);
            currentCrankAngle = targetCrankAngle;
            externalAngle = totalClockwiseCrankAngle;

            //We don't want to tick up inertia amount while receiving network updates.
            if (!IsInUse)
            {
                // A full timer gives a currentInertiaAmount of 1 and the full turn rate.
                inertiaTimer = inertiaDropOffPeriod;
            }
        }

        /// <summary>
        /// Measures degrees per second between consecutive calls while data is arriving: a total
        /// that moved 30 over 0.1 s gives 300.
        /// </summary>
        void UpdateSpeedWhenSettingFromTransmitterData(float elapsed)
        {
            if (isReceivingData)
            {
                speedWhenSetFromTransmitterData = 0;
                if (elapsed > 0)
                {
                    speedWhenSetFromTransmitterData = Mathf.Abs((totalClockwiseCrankAngle - prevTotalAngleWhenSetFromTransmitterData) / elapsed);
                }
                prevTotalAngleWhenSetFromTransmitterData = totalClockwiseCrankAngle;
            }
        }

        /// <summary>
        /// Jumps the crank to a progress value and makes it the new startRotation. It redraws at
        /// once and forces the transmitter to the same value.
        /// </summary>
        public void ApplyProgressValue(float data)
        {
            startRotation = data;
            var range = rotationRange.y - rotationRange.x;
            totalClockwiseCrankAngle = (data * range) + rotationRange.x;
            targetCrankAngle = Utils.NormaliseDegrees180(-totalClockwiseCrankAngle);
            lastAngle = currentCrankAngle = targetCrankAngle;
            externalAngle = totalClockwiseCrankAngle;

            UpdateVisuals();
            if (sceneCommunicatorTransmitter)
            {
                sceneCommunicatorTransmitter.ForceValue(data);
            }
        }

        /// <summary>
        /// With a pose, the character is placed where the pose's own transform calls for; otherwise
        /// the base placement is used.
        /// </summary>
        public override void GetIdealInteractionLocation(out Vector3 position, out Quaternion rotation)
        {
            if (pickUpPose)
            {
                pickUpPose.GetIdealCharacterRoot(pickUpPose.transform.position, pickUpPose.transform.rotation, out position, out rotation);
            }
            else
            {
                base.GetIdealInteractionLocation(out position, out rotation);
            }
        }

        /// <summary>
        /// Compares externalAngle with its previous value to get a direction. While the player
        /// turns, inertiaTimer climbs towards inertiaDropOffPeriod with a step of elapsed.
        /// Otherwise it falls towards 0 with a step of elapsed × twice the period, so with a period
        /// of 2 it drops four times faster than it rises.
        /// </summary>
        private void UpdateInertia(float elapsed, bool is_being_controlled)
        {
            int localDirection = 0;
            var localAngle = externalAngle;
            float dt = Mathf.DeltaAngle(localAngle, lastAngle);
            lastAngle = localAngle;

            if (dt < 0)
            {
                localDirection = -1;
            }
            else if (dt > 0)
            {
                localDirection = 1;
            }

            if (is_being_controlled)
            {
                lastDirection = localDirection;
            }
            else
            {
                lastDirection = 0;
            }

            if (lastDirection == 0)
            {
                inertiaTimer = Utils.ApproachPerFrame(inertiaTimer, 0, elapsed * (inertiaDropOffPeriod * 2));
            }
            else
            {
                inertiaTimer = Utils.ApproachPerFrame(inertiaTimer, (float)inertiaDropOffPeriod, elapsed);
            }
        }
    }
}
