/*
 * Drives a hovering vehicle's searchlight that sweeps between points listed in APCTargetData,
 * catches the player or an optional target in line-of-sight rays, and can beam up entities the
 * beam passes over. RunAICommand takes APC commands that set the mode and target data, and passes
 * any other command to the base class. Each frame OnUpdate resolves the target, moves the beam's
 * on/off size, runs the sweep in DoBeamSearch mode, and then scales the beam visuals, lights and
 * LOS detector. currentAPCTargetPosition is written by the sweep and read by the smoothed beam and
 * the visuals. timeSinceBeamedSomethingUp is shared by the pause, colour and beam-up logic.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EntityComponentAIAPCBrain : EntityComponentAIBaseBehaviours
    {
        // sub classes
        [Header("This is how we navigate around")]
        public EntityComponentAINavigationInteractionBehaviours navigationInteractionBehaviours;

        [Header("Temporarily stop moving when beaming up?")]
        public EntityComponentFloatingMover floatingMover;

        [Header("If we beam up drones etc - then set the target beam up point here")]
        public Transform beamUpTargetLocation;

        // beam up stuff
        public GameObject enableWhenTargetInBeam;
        public GameObject enableWhenBeamUpTargetInBeam;
        public GameObject enableWhenNoTargetInBeam;

        [Header("Add transforms that represent the beam and need to be scaled to fit for beam length and size")]
        public List<Transform> beamScaleTransforms;
        public List<Light> lightsToUpdateFromBeam;

        [Header("This curve sets the radius of the beam as it comes on or goes off")]
        public AnimationCurve beamSizeAnimationCurve;
        /// <summary>
        /// Beam on/off progress, where 0 is off and 1 is full size. Any value strictly between them
        /// counts as changing size, which pauses the sweep and blocks the beam-up search.
        /// </summary>
        private float beamFullSizeCurrent;

        // what we use
        public LOSDetector myLOSDetector;
        public GameObject beamVisualsParent;
        public Transform beamFacingTransform;
        public Transform normaliseBeamTransform;

        public float beamRadius = 2.0f;
        public float beamDistanceScale = 1.0f;
        public Vector3 beamBaseScale = new Vector3(0.1f, 1.0f, 0.1f);

        // time to reach full size
        [Header("How long beam takes to get to full size")]
        public float beamFullSizePeriod = 2.0f;

        [Header("Here you can make the beam LOS reach further if needed")]
        public float beamLengthExtraScale = 1.2f;
        public float beamAngleExtraScale = 1.0f;

        // what we need to know to do our job
        private float modeTimer = 0f;

        /// <summary>
        /// The brain starts disabled, so no sweep happens until a DoBeamSearch command arrives.
        /// </summary>
        public eMasterMode currentMode = eMasterMode.DisableBrain;
        protected EntityAICommand pendingCommand = null;

        /// <summary>
        /// Stays -1 until the first beam-up. It is then set to 0 and counts up in seconds, and it
        /// is compared against the pause and colour-change periods in target data.
        /// </summary>
        private float timeSinceBeamedSomethingUp = -1f;

        private string LOSDebug = "";

        // either find it explicitly or use the player
        [Header("If not searching for the player set target here")]
        public Object optionalTarget = null;

        private EntityBase beamingUpTarget = null;

        Transform TargetsTransform { get; set; } = null;
        /// <summary>
        /// With no optionalTarget the player is the target, which also turns on the death check and
        /// the input-loss and kill punishments.
        /// </summary>
        bool MainPlayerIsOurTarget { get { return optionalTarget == null; } }

        public eBeamSearchSubState beamSearchSubState = eBeamSearchSubState.Searching;

        public APCTargetData CurrentTargetData { get; set; } = null;
        public float CurrentTargetDataTransitionPeriod { get; set; } = 0.0f;

        // pick a destnation - grab that - stare at it - then do the next one
        float subStateTimer = 0f;

        /// <summary>
        /// Stays -1 until the first target is chosen. Afterwards OnGotoNextBeamTarget moves it only
        /// within the bounds of the target list.
        /// </summary>
        int currentAPCTargetIndex = -1;
        bool nextTargetForward = true;
        float sweepToNextTargetTimer = 0.0f;
        float atBeamTargetTimer = 0.0f;

        float beamSweepPeriod = 1.0f;
        float beamStareAtTargetPeriod = 2.0f;

        Vector3 currentAPCTargetPosition = new Vector3();

        float currentTargetDataTransitionTimer = 0.0f;
        bool currentTargetDataIsInTransition = false;
        Vector3 startBeamTargetPosition = new Vector3();
        Vector3 endBeamTargetPosition = new Vector3();

        [Header("Here we say how many rays we send out to the target - and what height offsets from root they should aim at")]
        public float[] rayDetectionHeights = new float[] { 0.1f, 0.9f, 1.8f };
        /// <summary>
        /// Counts seconds of unbroken detection and returns to zero on any frame without a hit, so
        /// the input-loss and kill thresholds need continuous exposure.
        /// </summary>
        float targetDetectedCounter = 0.0f;

        AnimatedBeam animatedBeam;
        /// <summary>
        /// Makes the pre-death event fire at most once per component. Nothing shown sets it back to
        /// true.
        /// </summary>
        private bool fireBeamDeathEvent = true;
        EventData JohnPreBeamDeathEvent;

        [Header("Eye twitch when searching")]
        public bool eyeTwitchEnabled = true;

        [Tooltip("Delay range between each move in seconds")]
        public Vector2 eyeTwitchDelayRange = new Vector2(0.5f, 2.5f);

        [Tooltip("Variation from target in meters")]
        public Vector2 eyeTwitchSize = new Vector2(2.0f, 2.0f);
        
        public float eyeTwitchSpeed = 8.0f;

        private float eyeTwitchTime = 0.0f;
        private Vector2 eyeTwitchOffset = Vector2.zero;
        private Vector2 easedEyeTwitchOffset = Vector2.zero;
        private Brivatia.RNG32 eyeTwitchRng = new Brivatia.RNG32(0);


        /// <summary>
        /// Round-robin cursor into the beam-up candidates. Only one candidate is tested per frame.
        /// </summary>
        int currentDetectionIndex = 0;


        #region Overides

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            animatedBeam = new AnimatedBeam();
            animatedBeam.Create(Vector3.zero);

            JohnPreBeamDeathEvent = EventManager.CreateEventData("John_PreBeamDeath");
        }

        public override bool RunAICommand(EntityAICommand command, ref bool instantCommand, bool debug = false)
        {
            bool success = false;

            // A debug run only checks that the command is an APC command and reports success
            // without changing any state.
            if (command.ReadyToFire || debug)
            {
                if (!debug)
                {
                    EntityAICommandSetAPCCommand c = command as EntityAICommandSetAPCCommand;
                    if (c != null)
                    {
                        switch (c.command)
                        {
                            case EntityAICommandSetAPCCommand.eCommand.DisableBrain:
                                OnNewMode(eMasterMode.DisableBrain);
                                instantCommand = true;                                
                                break;
                            case EntityAICommandSetAPCCommand.eCommand.DoBeamSearch:
                                // have we changed the search style - then do a smooth transition
                                currentTargetDataIsInTransition = CurrentTargetData != null && CurrentTargetData != c.targetData;
                                CurrentTargetDataTransitionPeriod = c.beamTransitionPeriod;
                                currentTargetDataTransitionTimer = 0.0f;

                                // Clearing optionalTarget makes MainPlayerIsOurTarget true, so the
                                // player punishments apply from here on.
                                optionalTarget = null;
                                CurrentTargetData = c.targetData;
                                // This must come after CurrentTargetData is assigned, because the
                                // reset reads the new target, stare-time and speed lists.
                                OnGotoNextBeamTarget(true);
                                OnNewMode(eMasterMode.DoBeamSearch);
                                instantCommand = true;
                                break;
                        }

                        // Any APC command counts as handled, including values this switch ignores,
                        // so such commands never reach the base class.
                        success = true;
                    }
                }
                else
                {
                    EntityAICommandSetAPCCommand c = command as EntityAICommandSetAPCCommand;
                    if (c != null)
                    {
                        success = true;
                    }                    
                }
            }

            // sub classes can do more
            if (!success)
                success = base.RunAICommand(command, ref instantCommand, debug);

            return success;
        }

        void OnNewMode(eMasterMode new_mode)
        {
            if (new_mode == eMasterMode.DisableBrain)
            {
                // Disabling also stops any navigation in progress. Switching to beam search does
                // not.
                navigationInteractionBehaviours.CancelCurrentNavigation(false);
            }

            currentMode = new_mode;
            modeTimer = 0f;
        }

        public enum eMasterMode
        {
            None,
            DisableBrain,
            DoBeamSearch,
        }

        void UpdateBeamSizeAnimation(float elapsed)
        {
            bool is_beaming = currentMode == eMasterMode.DoBeamSearch;
            // The step is the fraction of beamFullSizePeriod that passed this frame. For example,
            // a 0.02 s frame with a 2 s period gives a step of 0.01.
            float beam_full_on_speed = elapsed / beamFullSizePeriod;

            beamFullSizeCurrent = Utils.ApproachPerFrame(beamFullSizeCurrent, is_beaming ? 1 : 0, beam_full_on_speed);
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            // Until the game is ready, the beam size, mode logic and visuals are all left
            // untouched.
            if (!AppManagerSomerville.IsGameReady)
                return;

            UpdateBeamSizeAnimation(elapsed);

            // setup target if none set
            if (TargetsTransform == null)
            {
                if (optionalTarget != null)
                {
                    TargetsTransform = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(optionalTarget, false);
                }
                else if (AppManagerSomerville.Helper_PlayerEntity)
                    TargetsTransform = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
            }

            if (floatingMover)
            {
                // Brakes are released every frame and applied again only by UpdateBeamSearchMode
                // when the sweep pauses, so a disabled brain leaves the mover free.
                floatingMover.ExternalBrakesApplied = false;
            }

            switch (currentMode)
            {
                case eMasterMode.DisableBrain:
                    // just dont move
                    break;
                case eMasterMode.DoBeamSearch:
                    UpdateBeamSearchMode(elapsed);
                    break;
            }

            // Visuals update in every mode, so after disabling the beam can still shrink visibly
            // toward zero.
            UpdateBeamVisualsAndLOSDetector();

            modeTimer += elapsed;

            // force activeness on or off as beam needs to shut down
            bool want_active = beamFullSizeCurrent > 0;
            // The visuals stay active until the size reaches exactly 0, which lets the shrink
            // animation play out after the mode changes.
            Utils.EnsureActive(beamVisualsParent, want_active);

            // The transition timer runs in every mode. A DoBeamSearch command resets it to 0.
            currentTargetDataTransitionTimer += elapsed;
        }

        void UpdateSmoothBeam(float elapsed)
        {
            Vector3 origin = myLOSDetector.transform.position;

            // The end point is passed relative to the detector, and LiveLocalEnd is added back
            // onto that origin when the beam is drawn and aimed.
            Vector3 end_pos = currentAPCTargetPosition - origin;


            float new_transition_percent = 0.0f;
            if (currentTargetDataIsInTransition)
            {
                // This value is computed only during a transition, from the timer and
                // CurrentTargetDataTransitionPeriod; otherwise 0 is passed.
                new_transition_percent = Utils.RangeToRange(currentTargetDataTransitionTimer, 0, CurrentTargetDataTransitionPeriod, 
                                                            CurrentTargetDataTransitionPeriod, 0.1f);
            }

            // When the animated beam returns true, the transition flag clears, and later frames
            // pass 0.
            if (animatedBeam.OnUpdate(elapsed, end_pos, new_transition_percent, 0.1f))
            {
                if (currentTargetDataIsInTransition)
                {
                    currentTargetDataIsInTransition = false;
                }
            }

            DebugManager.DrawArrow(origin, origin + animatedBeam.LiveLocalEnd, currentTargetDataIsInTransition ? Color.yellow : Color.red, 0);
        }

        public void UpdateBeamSearchMode(float elapsed)
        {
            // With no target data there is no sweep, no beam aiming and no braking, although
            // OnUpdate still draws the visuals.
            if (CurrentTargetData == null)
            {
                return;
            }
            

            // we need to handle some sweeping stuff
            eBeamSearchSubState want_new_sub_state = eBeamSearchSubState.None;

            // target pos
            RefreshEndPositions();

            // stop in sweep
            bool beamIsPaused = false;

            switch (beamSearchSubState)
            {
                case eBeamSearchSubState.Searching:
                    // UpdateBeamSearchSubState returns None, so the sub-state stays Searching
                    // unless it is changed from outside.
                    want_new_sub_state = UpdateBeamSearchSubState(elapsed, out beamIsPaused);
                    break;
                case eBeamSearchSubState.Idle:
                    // Idle performs no detection or sweep and cancels navigation on every frame.
                    navigationInteractionBehaviours.CancelCurrentNavigation(false);
                    break;
            }

            UpdateSmoothBeam(elapsed);

            // Aiming waits until a valid target index exists, so the beam facing is left as it is
            // before the first target is chosen.
            if (currentAPCTargetIndex >= 0 && currentAPCTargetIndex < CurrentTargetData.targets.Count)
            {
                SetBeamDirection();
            }
            
            if (floatingMover)
            {
                floatingMover.ExternalBrakesApplied = beamIsPaused;
            }

            if (want_new_sub_state != eBeamSearchSubState.None)
            {
                // A change of sub-state restarts subStateTimer; otherwise the timer keeps
                // accumulating.
                beamSearchSubState = want_new_sub_state;
                subStateTimer = 0.0f;
            }
            else
            {
                subStateTimer += elapsed;
            }
        }

        #endregion

        // Beam target selection
        int TotalAPCTargets
        {
            get
            {
                if (!CurrentTargetData || CurrentTargetData.targets == null)
                    return 0;
                return CurrentTargetData.targets.Count;
            }
        }

        void RefreshEndPositions()
        {
            if (CurrentTargetData && currentAPCTargetIndex >= 0 && currentAPCTargetIndex < CurrentTargetData.targets.Count)
            {
                endBeamTargetPosition = CurrentTargetData.targets[currentAPCTargetIndex].position;
            }
        }

        /// <summary>
        /// Picks the next sweep target and sets up its start point, end point, stare time and sweep
        /// duration. With three targets and ping-pong on, the order runs 0,1,2,1,0,1,2; without
        /// ping-pong it runs 0,1,2,0,1,2. A single target stays at index 0.
        /// </summary>
        void OnGotoNextBeamTarget(bool reset = false)
        {
            // all these methods should fail safely
            if (TotalAPCTargets == 0)
                return;

            // Without ping-pong the direction is forced forward, so the backward branch is used
            // only when ping-pong is on.
            if (!CurrentTargetData.pingPongThroughTargets)
            {
                nextTargetForward = true;
            }

            // large movement
            if (currentAPCTargetIndex < 0 || reset)
            {
                // On a reset or the first call the beam snaps to target 0, so the start and end
                // match and the sweep finishes at once.
                currentAPCTargetIndex = 0;
                currentAPCTargetPosition = CurrentTargetData.targets[currentAPCTargetIndex].position;
            }
            else if (TotalAPCTargets > 1)
            {
                if (nextTargetForward)
                {
                    // going up to the END of the list
                    bool at_end = currentAPCTargetIndex >= TotalAPCTargets - 1;


                    if (at_end)
                    {
                        // work backwards
                        if (CurrentTargetData.pingPongThroughTargets)
                        {
                            nextTargetForward = false;

                            // stay in the 'right' place in the list - but change direction of traversal
                            currentAPCTargetIndex--;
                        }
                        else
                        {
                            // we just cycle back to the 'START' of the list
                            currentAPCTargetIndex = 0;
                        }
                    }
                    else
                    {
                        currentAPCTargetIndex++;
                    }
                }
                else
                {
                    // going down to the START of the list
                    bool at_end = currentAPCTargetIndex <= 0;

                    if (at_end)
                    {
                        nextTargetForward = true;
                        
                        // The same applies at the start: index 0 is followed by 1, not by a second
                        // visit to 0.
                        currentAPCTargetIndex++;
                    }
                    else
                    {
                        currentAPCTargetIndex--;
                    }
                }
            }

            sweepToNextTargetTimer = 0.0f;
            atBeamTargetTimer = 0.0f;

            // may have changed dir - need to recalc this
            startBeamTargetPosition = currentAPCTargetPosition;
            RefreshEndPositions();

            // getfrom list
            if (currentAPCTargetIndex < CurrentTargetData.timeToSpendAtTargets.Count)
            {
                // Targets with no entry in the list keep the previous stare period instead of
                // returning to a default.
                beamStareAtTargetPeriod = CurrentTargetData.timeToSpendAtTargets[currentAPCTargetIndex];
            }

            // get speed and work out the interpolation time
            float speed = CurrentTargetData._defaultSpeed;
            if (currentAPCTargetIndex < CurrentTargetData.speedToApproachTargets.Count)
            {
                // Speeds that are missing, zero or negative fall back to _defaultSpeed.
                if (CurrentTargetData.speedToApproachTargets[currentAPCTargetIndex] > 0.0f)
                    speed = CurrentTargetData.speedToApproachTargets[currentAPCTargetIndex];
            }

            // The duration is distance divided by speed. For example, 6 units at speed 3 gives a 2
            // s sweep.
            beamSweepPeriod = (endBeamTargetPosition - startBeamTargetPosition).magnitude / speed;
        }

        public eBeamSearchSubState UpdateBeamSearchSubState(float elapsed, out bool beamIsPaused)
        {
            beamIsPaused = false;

            // Detection runs before the beam-up search, and both run every Searching frame, even
            // while the sweep is paused.
            bool beam_nailed_something = UpdateDetection(elapsed);


            // look for beaming candidates
            LookForBeamUpTargets(elapsed);


            // have we found a beam up target?
            bool beaming_up_something = timeSinceBeamedSomethingUp != -1f && timeSinceBeamedSomethingUp < CurrentTargetData.changeBeamColourPeriodAfterBeamingUp;


            Utils.EnsureActive(enableWhenTargetInBeam, beam_nailed_something);
            Utils.EnsureActive(enableWhenBeamUpTargetInBeam, beaming_up_something);
            // The target and beam-up objects can both be on at once; the no-target object is on
            // only when both are off.
            Utils.EnsureActive(enableWhenNoTargetInBeam, !beam_nailed_something && !beaming_up_something);


            // are beaming or the 'if found' pause flags still preventing us from sweeingg?
            beamIsPaused = CurrentTargetData.pauseBeamIfTargetFound && beam_nailed_something || IsBeamChangingSize();

            if (timeSinceBeamedSomethingUp != -1 && timeSinceBeamedSomethingUp < CurrentTargetData.pausePeriodAfterBeamingUp)
            {
                beamIsPaused = true;
            }


            // While paused, neither the sweep timer nor the stare timer moves, so the whole target
            // schedule is held.
            if (TotalAPCTargets > 0 && !beamIsPaused)
            {
                sweepToNextTargetTimer += elapsed;
                float lin_percent = Mathf.Min(sweepToNextTargetTimer / beamSweepPeriod, 1.0f);

                // ease the sweep so that we get ease-in ease-out
                float smoothstep_percent = Brivatia.Ease.GetValue(CurrentTargetData.movementStyle, lin_percent);

                currentAPCTargetPosition = Vector3.Lerp(startBeamTargetPosition, endBeamTargetPosition, smoothstep_percent);

                // The sweep counts as arrived once the eased value reaches 1; only then does the
                // stare timer start.
                bool animating_beam = smoothstep_percent < 1.0f;

                // paused sweeps should be cancelled when we hit a target
                if (timeSinceBeamedSomethingUp != -1 && timeSinceBeamedSomethingUp < CurrentTargetData.pausePeriodAfterBeamingUp)
                {
                    animating_beam = false;
                }

                // check if we are there - then at target
                if (!animating_beam)
                {
                    atBeamTargetTimer += elapsed;
                    if (atBeamTargetTimer >= beamStareAtTargetPeriod)
                    {
                        // When the stare period runs out, the next target's sweep begins from the
                        // current beam position.
                        OnGotoNextBeamTarget();
                    }
                }
            }
            return eBeamSearchSubState.None;
        }
        
       
        private void UpdateBeamVisualsAndLOSDetector()
        {
            // The beam length runs from the facing transform to the current sweep point, stretched
            // by beamLengthExtraScale so the reach goes a little past the aim point.
            float final_beam_length = (currentAPCTargetPosition - beamFacingTransform.position).magnitude * beamLengthExtraScale;
            // Scale grows in proportion to length. For example, a length of 10 with the default
            // base scale and a distance scale of 1 gives (1, 10, 1).
            Vector3 diameter = beamBaseScale * final_beam_length * beamDistanceScale;

            for (int i = 0; i < beamScaleTransforms.Count; i++)
            {
                beamScaleTransforms[i].localScale = diameter;
            }

            // we also need to update the collider diameter in the LOS detector
            // convert to degrees, and double because center to edge is degree 1/2 angle
            float cone_scale = Mathf.Atan2(beamRadius, final_beam_length) * Mathf.Rad2Deg * 2;

            // The size curve is evaluated at the on/off progress, so the cone widens and narrows
            // as the beam turns on and off.
            cone_scale *= beamSizeAnimationCurve.Evaluate(beamFullSizeCurrent);


            // should move lights as cone is the size of the beam
            for (int i = 0; i < lightsToUpdateFromBeam.Count; i++)
            {
                lightsToUpdateFromBeam[i].spotAngle = cone_scale;
            }

            if (myLOSDetector)
            {
                myLOSDetector.beam.beamDistance = final_beam_length;
                // beamAngleExtraScale widens only the detection cone, not the lights or the
                // visuals.
                myLOSDetector.beam.beamAngle = cone_scale * beamAngleExtraScale;
            }
        }

        // is the target caught in the beam
        private bool UpdateDetection(float elapsed)
        {
            // can we see player
            bool beam_nailed_something = false;
            bool has_target_position = TargetsTransform != null;


            // is the player alive
            if (MainPlayerIsOurTarget && AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.HasMainPlayerDied())
            {
                // A dead player cannot be detected, which also resets the exposure counter.
                has_target_position = false;
            }

            // Targets standing inside a hidden_from_line_of_sight shape are skipped before any ray
            // is cast.
            if (myLOSDetector && has_target_position && !ShapeManager.IsInside("hidden_from_line_of_sight", TargetsTransform.position))
            {
                // shoot 2-3 beams
                for (int i = 0; i < rayDetectionHeights.Length; i++)
                {
                    float height = rayDetectionHeights[i];

                    Vector3 dummy;
                    if (myLOSDetector.IsDetected(TargetsTransform.position + new Vector3(0.0f, height, 0.0f), out dummy))
                    {
                        beam_nailed_something = true;
                        break;
                    }
                }
            }

            if (!beam_nailed_something)
            {
                targetDetectedCounter = 0.0f;
            }
            else
            {
                targetDetectedCounter += elapsed;
                // The counter runs whatever the target, but the punishments apply only to the
                // player, when target data enables killing, and when debug immortality is off.
                if (MainPlayerIsOurTarget && CurrentTargetData.enableKillingPlayer && !HelperEditorSettings.DebugPlayerIsImmortal)
                {
                    // has this been going on long enough to remove input
                    if (targetDetectedCounter >= CurrentTargetData.timeInBeamTillPlayerLosesInput)
                    {
                        AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, false);
                    }

                    // has this been going on long enough to kill the player
                    if (targetDetectedCounter >= CurrentTargetData.timeInBeamTillPlayerKilled)
                    {
                        AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.DelayPlayerDeathViaAnimationTrigger(PlayerStatus.ePlayerDeathAnimation.APCLight, true, OwnerPositionTracker.position);

                        // letting everyone know we are about to die for a dialog line driver
                        if (fireBeamDeathEvent)
                        {
                            fireBeamDeathEvent = false;
                            EventManager.FireEvent(gameObject, "John_PreBeamDeath");
                        }
                        
                    }
                }
            }
            return beam_nailed_something;
        }

        void SetBeamDirection()
        {
            // The beam aims at the smoothed beam end rather than the raw sweep point, so it lags
            // behind during transitions.
            Vector3 target = myLOSDetector.transform.position + animatedBeam.LiveLocalEnd;

            // just facing forward will set it up right as the root object is set up so the beam faces forward
            // then add the eye twitch
            if (beamFacingTransform)
            {
                // This rotation lays the 2D twitch offset in the plane facing the beam, so the
                // twitch shifts the aim sideways and up or down rather than along the beam.
                Quaternion rot = Quaternion.FromToRotation(Vector3.forward, target - beamFacingTransform.position);

                Vector2 offset_2d = EyeTwitchOffset();
                Vector3 offset_3d = rot * new Vector3(offset_2d.x, offset_2d.y, 0.0f);

                Vector3 new_target = target + offset_3d;
                
                // this is the key bit - apply offset - then convert it to a rotation
                Vector3 new_dir = new_target - beamFacingTransform.position;

                beamFacingTransform.rotation = MathUtils.CalcFacingRotation(new_dir.normalized);
            }
        }

        bool IsBeamChangingSize()
        {
            // True only strictly between 0 and 1, meaning the beam is partway through turning on
            // or off.
            return !(beamFullSizeCurrent == 0 || beamFullSizeCurrent == 1);
        }

        bool LookForBeamUpTargets(float elapsed)
        {
            bool found_something = false;

            // ok - we only allow beaming up one thing at a time - as otherwise we could kick off too many beams directly from this
            // - parallel beam-ups can be done downstream of the biam target

            if (beamingUpTarget && timeSinceBeamedSomethingUp != -1 && timeSinceBeamedSomethingUp < CurrentTargetData.pausePeriodAfterBeamingUp)
            {
                timeSinceBeamedSomethingUp += elapsed;
                return true;
            }

            // Once the window has passed, the previous target is dropped and the clock keeps
            // running toward the colour-change limit.
            beamingUpTarget = null;

            if (timeSinceBeamedSomethingUp != -1)
                timeSinceBeamedSomethingUp += elapsed;

            // No candidates are searched while the beam is changing size.
            if (CurrentTargetData && CurrentTargetData.beamUpEntitiesWeComeAcross && !IsBeamChangingSize())
            {
                List<EntityBase> searchables = AppManagerSomerville.singleton.gameStatus.entityManager.FindEntities(CurrentTargetData.beamUpEntities);
                if (searchables.Count > 0)
                {
                    // The index is bumped before use, so with three candidates the order is 1, 2,
                    // 0, 1 and so on. With one candidate it stays at 0.
                    currentDetectionIndex++;
                    if (currentDetectionIndex >= searchables.Count)
                    {
                        currentDetectionIndex = 0;
                    }

                    int index = currentDetectionIndex;

                    EntityBase searchable = searchables[index];
                    EntityComponentBeamUpTarget beamUpableTarget = searchable.GetEntityComponent<EntityComponentBeamUpTarget>();
                    if (beamUpableTarget && beamUpableTarget.AmIDetected(myLOSDetector))
                    {
                        found_something = true;
                        beamingUpTarget = searchable;

                        // make sure the brain has not decided to beam it up yet
                        if (!beamUpableTarget.IsBeingBeamedUp)
                        {
                            timeSinceBeamedSomethingUp = 0;
                            beamUpableTarget.RequestBeamUp(beamUpTargetLocation);
                        }
                    }
                }
            }

            return found_something;
        }


        private Vector2 EyeTwitchOffset()
        {
            if (eyeTwitchEnabled)
            {
                // This uses Time.deltaTime, not the elapsed value passed through OnUpdate.
                eyeTwitchTime -= Time.deltaTime;
                if (eyeTwitchTime < 0.0f)
                {
                    eyeTwitchTime = eyeTwitchRng.GenFloat(eyeTwitchDelayRange.x, eyeTwitchDelayRange.y);

                    // Each axis draws between -0.5 and 0.5 times its size. For example, a size of
                    // 2 gives a twitch of up to 1 unit either way.
                    float XPos = eyeTwitchSize.x * eyeTwitchRng.GenFloat(-.5f, 0.5f);
                    float YPos = eyeTwitchSize.y * eyeTwitchRng.GenFloat(-.5f, 0.5f);

                    // New eyeball position
                    eyeTwitchOffset = new Vector2(XPos, YPos);
                }
            }
            else
            {
                eyeTwitchOffset = Vector2.zero;
            }


            // Clamping to 1 means a long frame snaps to the new offset instead of overshooting. At
            // speed 8 and 0.016 s, about 13% of the remaining gap closes each frame.
            float percentSpeed = Mathf.Clamp(eyeTwitchSpeed * Time.deltaTime, 0.0f, 1.0f);

            easedEyeTwitchOffset = Vector2.Lerp(easedEyeTwitchOffset, eyeTwitchOffset, percentSpeed);

            return easedEyeTwitchOffset;
        }


        #region Debug

        public override bool GetDebug(out string text)
        {
            text = "";

            text += string.Format("{0}:{1}s{2}", currentMode.ToString(), (int)modeTimer, LOSDebug);

            // The format string always adds ':' and 's', so the text is never empty and this
            // returns true.
            if (!string.IsNullOrEmpty(text))
                return true;

            return false;
        }

        #endregion

        public enum eBeamSearchSubState
        {
            None,
            Searching,
            Idle,
        }
    }
}
