/*
 * Drives a character's animator from the mover's state. It is used where root motion moves the
 * body. Initialise looks up the animator-control component, and OnUpdate only writes animator
 * values once that lookup has found one. Each OnUpdate runs the base update first, then pushes
 * these values in a fixed order: turn speed, turn-on-spot state, target speed, idle/run/stop
 * intents, the carrying flag and a smoothed remaining yaw. In hand-holding locked mode the
 * player's speed mode overrides the idle, run and stop intents. UpdateTurnOnSpotAnimRotates
 * replaces the turn-on-spot step. It fires the turn animation once, watches the real yaw until the
 * turn settles, then holds the final heading briefly before asking for the next travel mode.
 */
using Brivatia;
using UnityEngine;
// ReSharper disable PossibleInvalidOperationException
#pragma warning disable 1591
namespace brivatia
{
    internal class CharacterMoverRootMotion : CharacterMoverBase
    {
        /// <summary>
        /// Set only by Initialise. While it is null, OnUpdate stops right after the base update.
        /// </summary>
        private EntityComponentAnimatorControl animatorControl;
        /// <summary>
        /// Velocity state that Mathf.SmoothDamp carries between frames for YawRemainingSmoothed.
        /// </summary>
        private float _yawRemainingSpeed;
        /// <summary>
        /// Set to 0.25 when a turn on spot is judged complete, then counted down while the final
        /// heading is held.
        /// </summary>
        private float transitionPeriodTimer;
        /// <summary>
        /// World yaw recorded at the end of every UpdateTurnOnSpotAnimRotates call, so the next
        /// call can measure how far the entity rotated in one frame.
        /// </summary>
        private float YawLastFrame;
        protected float YawRemainingSmoothed { get; set; }

        public override void Initialise(CharacterMoverSettings _settings, Transform positionTracker)
        {
            base.Initialise(_settings, positionTracker);

            animatorControl = this.OwningEntity.GetEntityComponent<EntityComponentAnimatorControl>();
        }

        public override void OnUpdate(float elapsed, bool forceSlowMode, float improvedTopSpeed, EntityComponentSimpleMover simpleMover)
        {
            base.OnUpdate(elapsed, forceSlowMode, improvedTopSpeed, simpleMover);

            if (animatorControl == null)
            {
                return;
            }

            // Commit Anim Values 
            {
                animatorControl.SetTurnSpeed(CurrentAnimTurnSpeed);
                
                {
                    bool turnOnSpotInProgress = TurnOnSpotInProgress();
                    
                    animatorControl.SetTurnOnSpot(TurnOnSpotWanted, TurnOnSpotRemaining, turnOnSpotInProgress);
                }

                var attemptedTargetSpeed = SmoothedCurrentTargetSpeedMS;
                var theTargetIntendIdle = IsIntendingIdle;
                // Outside hand-holding mode, the stop intent comes only from being in
                // AnimateToAStop travel mode.
                var theTargetIntendStop = currentTravelMode == eTravelMode.AnimateToAStop;

                // While locked to a hand-holding partner, the intents follow the player's speed
                // mode. Example: the player goes idle while HHOurLiveSpeed is 2.0 and
                // __HH_UseDecelerationAnim is on, so stop is requested. At 0.8 the character is
                // set to idle instead.
                if (currentTravelMode == eTravelMode.HHLockedToTarget)
                {
                    var player = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;

                    if (player)
                    {
                        theTargetIntendIdle = false;
                        // IntendRun is cleared on every frame in this mode. It stays true only
                        // while the player runs and __HH_UseAccelerationAnim is enabled.
                        IntendRun = false;

                        if ((player.speedMode == StateDrivenCharacterBase.eSpeedIntend.eRun) && settings.__HH_UseAccelerationAnim)
                        {
                            IntendRun = true;
                        }

                        if (player.speedMode == StateDrivenCharacterBase.eSpeedIntend.eIdle)
                        {
                            if (HHOurLiveSpeed > 1.0f)
                            {
                                if (settings.__HH_UseDecelerationAnim)
                                {
                                    theTargetIntendStop = true;
                                }
                            }
                            else
                            {
                                theTargetIntendIdle = true;
                            }
                        }
                    } 
                }

                animatorControl.SetTargetSpeedMS(attemptedTargetSpeed);
                animatorControl.SetIntendIdle(theTargetIntendIdle);
                {
                    animatorControl.SetIntendRun(IntendRun);
                }
                animatorControl.SetAnimateToAStop(theTargetIntendStop);
                
                {
                    animatorControl.SetCarryingEntity(IsEntityCarried());
                }

                // Smoothing over _yawRemaingSmoothPeriod (0.1 by default) stops frame-to-frame
                // jumps in YawRemaining from reaching the animator. The result is then scaled: a
                // smoothed 0.5 times the default yawRemainingScale of 45 sends 22.5.
                YawRemainingSmoothed = Mathf.SmoothDamp(YawRemainingSmoothed, YawRemaining, ref _yawRemainingSpeed, settings._yawRemaingSmoothPeriod);

                animatorControl.SetYawRemaining(YawRemainingSmoothed * settings.yawRemainingScale);
                
                // Uses the raw, unsmoothed YawRemaining. On every frame it exceeds 5 degrees in
                // either direction, timeSinceLookingBanned is reset to 1.9.
                if (settings.disablePOIWhenYawRemaining && Mathf.Abs(YawRemaining) > 5)
                {
                    timeSinceLookingBanned = 1.9f;
                }
            }
        }

        private bool TurnOnSpotInProgress()
        {
            // A stationary turn counts as in progress until turnToFaceComplete is set by
            // UpdateTurnOnSpotAnimRotates.
            return IsDoingStationaryTurnToFace() && (!turnToFaceComplete);
        }

        /// <summary>
        /// Runs in three phases chosen by turnToFaceFirstFrame and turnToFaceComplete: trigger,
        /// watch, hold. It returns None until the hold time ends, then returns the travel mode to
        /// switch to.
        /// </summary>
        protected override eTravelMode UpdateTurnOnSpotAnimRotates(float elapsed)
        {
            eTravelMode wishMode = eTravelMode.None;

            // First frame 
            if (turnToFaceFirstFrame)
            {
                turnToFaceFirstFrame = false;

                // The animation is triggered once with the full yaw to turn. From here the
                // rotation comes from the animation, and the code below only observes it.
                animatorControl.OnTriggerAnimateTurnOnSpot(turnToFaceTotalYaw);
            }
            else if (!turnToFaceComplete)
            {
                const float thresholdYawChangeForDoneTurningOnSpot = 0.01f;
                const float minAnimTriggerPeriod = 0.4f;

                var currentYaw = OwningEntity.WorldRotation.eulerAngles.y;
                // DeltaAngle wraps around, so a change from 359 to 1 degree measures as 2 degrees,
                // not 358.
                var yawChange = Mathf.Abs(Mathf.DeltaAngle(currentYaw, YawLastFrame));
                // Stillness alone is not enough. travelModeTimer must also pass 0.4 s, so the
                // frames before the triggered animation starts turning are not taken as the end of
                // the turn.
                var isNotRotating = yawChange < thresholdYawChangeForDoneTurningOnSpot && travelModeTimer > minAnimTriggerPeriod;

                var raw = Mathf.DeltaAngle(currentYaw, turnToFaceFinalYaw);
                // Being within 10 degrees of the final yaw also ends the watch phase, even if the
                // animation is still rotating.
                var isClose = Mathf.Abs(raw) < 10;

                if (isNotRotating || isClose)
                {
                    turnToFaceComplete = true;
                    transitionPeriodTimer = 0.25f;
                }
            }
            else
            {
                // Once complete, the heading is snapped to the exact final yaw on every frame of
                // the hold. This covers any error up to the 10-degree closeness tolerance.
                TurnOnSpotWanted = false;

                SetHeadingRotation(Quaternion.AngleAxis(turnToFaceFinalYaw, Vector3.up));

                transitionPeriodTimer -= elapsed;

                // With elapsed 0.1 per frame, the 0.25 timer goes 0.15, 0.05, then -0.05. The
                // third hold frame returns the next mode.
                if (transitionPeriodTimer <= 0)
                {
                    // A turn made to face the starting yaw carries on into a short-distance move.
                    // Any other stationary turn reports completion.
                    if (currentTravelMode == eTravelMode.StationaryTurnToFaceStartingYaw)
                    {
                        wishMode = eTravelMode.ShortDistanceMove;
                    }
                    else
                    {
                        wishMode = eTravelMode.CompletedTurnToFaceTarget;
                    }
                }
            }

            // Recorded in every phase, so the first watch frame compares against the yaw from the
            // trigger frame.
            YawLastFrame = OwningEntity.WorldRotation.eulerAngles.y;

            return wishMode;
        }
    }
}
