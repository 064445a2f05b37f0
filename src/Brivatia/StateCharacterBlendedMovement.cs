/*
 * Locomotion state that runs the base input handling, then flags running, sets a crouch or crawl
 * target from forward input, and fires 180 and 90 degree turn triggers on the animator. OnUpdate
 * always returns null, so the state never switches by itself. Turn triggers are suppressed while
 * the base state waits for its tag sync. They are also suppressed while layer 0 is settled in the
 * on-foot 180 state, unless disallow180WhenIn180State is cleared. Each trigger sets the pending
 * root-motion yaw before firing.
 */
using System;
using UnityEngine;

namespace brivatia
{
    public class StateCharacterBlendedMovement : StateCharacterBase
    {
        public override void OnBegin()
        {
            base.OnBegin();
        }

        /// <summary>
        /// Compared as a hash against layer 0's current full path, so it must match the animator
        /// state's path exactly.
        /// </summary>
        [HeaderAttribute("This is the name of the state that drives character doing a 180 - we prevent re-triggering whilst fully in this state")]
        public string animationStateFullNameOnFoot180 = "base_layer.Core.OnFoot 180 Turns";

        public bool disallow180WhenIn180State = true;
        bool IsInOnFoot180StateAndNotTransitioning()
        {
            // The hash is recomputed from the name on every call.
            int animationStateOnFoot180Hash = UnityEngine.Animator.StringToHash(String.Format(animationStateFullNameOnFoot180));
            // True only when layer 0 is settled in that state; during a transition, another 180
            // may trigger.
            if (stateDrivenCharacter.ikManager.owningAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == animationStateOnFoot180Hash && stateDrivenCharacter.ikManager.owningAnimator.IsInTransition(0) == false)
            {
                return true;
            }

            return false;
        }

        bool InLimitedControlState()
        {
            // Swimming in 2D is never limited, so the user yaw stays free.
            if (stateDrivenCharacter.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.Swimming && stateDrivenCharacter.IsIn2DMode)
            { // (, 11/01/2022) This state means we want to drive the entire swim animation and allow it to be output based on movement speed!
                return false;
            }

            // Limited means anything other than on-foot, dragging, crouching, crawling or sidling,
            // and this blocks user yaw changes.
            if (stateDrivenCharacter.IsOnFootDraggingCrouchingOrCrawling == false && 
                stateDrivenCharacter.CurrentHighLevelAction != StateDrivenCharacterBase.eHighLevelAction.Sidling)
            {
                return (true);
            }

            return (false);
        }

        bool IsUsing3DPivots()
        {
            // True only when a pivots component exists with 3D pivots enabled. While on foot, this
            // turns off the spin test below.
            if (!!stateDrivenCharacter.animationPivots && stateDrivenCharacter.animationPivots.enableAnimation3DPivots == true)
            {
                return true;
            }

            return false;
        }

        public override StateBase OnUpdate(float elapsed)
        {
            // Runs the base handling for its side effects and discards its return value.
            base.OnUpdate(elapsed);
            if (stateDrivenCharacter)
            {
                PlayerCharacterInputState input = controllerCharacter.currentInputState;

                // Running needs no crouch or crawl and a raw 3D input magnitude at or above
                // runThreshold.
                if (stateDrivenCharacter.IsCrouchingOrCrawling == false && input.movement3dMagnitude >= stateDrivenCharacter.runThreshold)
                {
                    stateDrivenCharacter.characterIsRunningThisFrame = true;
                }
                else
                {
                    stateDrivenCharacter.characterIsRunningThisFrame = false;
                }

                return (Update2d3dMovement(elapsed, input));
            }

            return (null);
        }

       

        /// <summary>
        /// Casts a ray upward, standUpRayCastLength long, from each offset after rotating and
        /// placing it by the owner's tracker. Any hit returns false, and an empty offset list
        /// returns true.
        /// </summary>
        private bool IsItSafeToStandUp()
        {
            // (, 01/05/2021) Check we can stand up!
            foreach (UnityEngine.Vector3 offset in stateDrivenCharacter.standUpRayCastOffsets)
            {
                Vector3 offsetCast = stateDrivenCharacter.OwnerPositionTracker.rotation * offset + stateDrivenCharacter.OwnerPositionTracker.position;

                RaycastHit hit;
                if (Physics.Raycast(offsetCast, UnityEngine.Vector3.up, out hit, stateDrivenCharacter.standUpRayCastLength, stateDrivenCharacter.collisionCheckLayerMask.value))
                {
                    if (HelperEditorSettings.DebugShowFloorDetection)
                    {
                        DebugManager.DrawArrow(offsetCast, hit.point, Color.red, 0.0f, true, false);
                    }

                    return (false);
                }
            }

            return (true);
        }

        private StateBase Update2d3dMovement(float elapsed, PlayerCharacterInputState new_input)
        {
            // Starts from camera-aligned input. In 2D, the path tangent stored by the base update
            // replaces it.
            float posX = new_input.cameraFloorAligned3dMovementX;
            float posZ = new_input.cameraFloorAligned3dMovementZ;

            if (stateDrivenCharacter.IsIn2DMode)
            {
                posX = stateDrivenCharacter.pathTangentInputThisFrame.x;
                posZ = stateDrivenCharacter.pathTangentInputThisFrame.z;
            }

            float targetAngle = 0.0f;
            // Requires the base update's valid-input flag; otherwise targetAngle stays 0 and no
            // turn can fire.
            bool hasValidTargetAngle = stateDrivenCharacter.hasValidMovementInputThisFrame && stateDrivenCharacter.CalcYaw(posX, posZ, out targetAngle);

            // Changing crawl may just initially lead to the normal animation set, rather than a crawl animation until we fully get into the crawl animation which takes an animation or so
            // Changing crouch is instant because we just have a crouch in our animation set

            float currentTargetCrouch = 0.0f;
            float crawlAnimVariableMax = 0.0f;

            // Allows us to stay in a crouch animation when half way up etc
            bool sustainingAnimation = (stateDrivenCharacter.currentCrouch > 0.7f);

            bool allowCrouching = false;
            float verticalAxis = 0.0f;
            
            // (, 09/09/2019) Change to currently desired movement direction - not based around absolute angle
            if (new_input.HasMovementInput())
            {
                verticalAxis = new_input.cameraFloorAligned3dMovementZ;
            }

            if (stateDrivenCharacter.interactionController && stateDrivenCharacter.interactionController.IsActionAllowed(PlayerStatus.ePlayerAction.CrouchOrCrawl))
            {
                // Crouching needs the interaction controller's permission, crouchingAllowed, and a
                // forward speed below noCrouchAboveThisSpeed.
                allowCrouching = stateDrivenCharacter.crouchingAllowed && stateDrivenCharacter.currentForwardSpeed < stateDrivenCharacter.noCrouchAboveThisSpeed;

                // (, 12/01/2020) Make sure we can actually get to an idle state first, because we sometimes instantly trigger a crouch when fully walking along
                if (allowCrouching && stateDrivenCharacter.CurrentHighLevelAction != StateDrivenCharacterBase.eHighLevelAction.Crouching && stateDrivenCharacter.CurrentHighLevelAction != StateDrivenCharacterBase.eHighLevelAction.Crawling)
                {
                    // Entering a crouch from anything but crouching or crawling also requires at
                    // least 0.5 seconds of OnFoot.
                    if (stateDrivenCharacter.CurrentHighLevelAction != StateDrivenCharacterBase.eHighLevelAction.OnFoot || stateDrivenCharacter.timeInCurrentHighLevelAction < 0.5f)
                    {
                        allowCrouching = false;
                    }
                }

                // Evaluated while crawlAnimVariableMax is still 0. The branches below overwrite it
                // when crawling or crouching applies.
                currentTargetCrouch = Utils.RangeToRange(verticalAxis, -stateDrivenCharacter.crouchInputRange.y, -stateDrivenCharacter.crouchInputRange.x, crawlAnimVariableMax, 0.0f);

                // Crawl state uses same anim set as crouched - where the root animation is mounted off centre - needs the hard switch to representative target here :-(

                if (stateDrivenCharacter.crawlingAllowed)
                {
                    // The crawl branch does not consult allowCrouching, and crawlingOnlyAllowed
                    // pins the target at the crawl maximum.
                    crawlAnimVariableMax = stateDrivenCharacter.crawlAnimVariableMax;

                    if (stateDrivenCharacter.crawlingOnlyAllowed)
                    {
                        currentTargetCrouch = crawlAnimVariableMax;
                    }
                    else
                    {
                        // (, 26/09/2019) Variable crawl
                        currentTargetCrouch = Utils.RangeToRange(verticalAxis, -stateDrivenCharacter.crouchInputRange.y, -stateDrivenCharacter.crouchInputRange.x, crawlAnimVariableMax, 0.0f);
                    }
                }
                else if (allowCrouching)
                {
                    // The crouch maximum goes into the same variable, so the sustain step below
                    // uses it.
                    crawlAnimVariableMax = stateDrivenCharacter.crouchAnimVariableMax;

                    if (stateDrivenCharacter.crouchingOnlyAllowed)
                    {
                        currentTargetCrouch = crawlAnimVariableMax;
                    }
                    else
                    {
                        // (, 26/09/2019) Variable crouch
                        currentTargetCrouch = Utils.RangeToRange(verticalAxis, -stateDrivenCharacter.crouchInputRange.y, -stateDrivenCharacter.crouchInputRange.x, crawlAnimVariableMax, 0.0f);
                    }
                }
            }

            // Once the current crouch is past 0.7, input below crouchInputExitValue holds the
            // target at the maximum.
            if (sustainingAnimation)
            {
                if (allowCrouching)
                {
                    if (verticalAxis < stateDrivenCharacter.crouchInputExitValue)
                    {
                        currentTargetCrouch = crawlAnimVariableMax;
                    }
                }
            }

            // Stays 0 whenever the interaction controller disallows crouching, because the sustain
            // step also needs allowCrouching.
            stateDrivenCharacter.externalTargetCrouch = currentTargetCrouch;

            bool isSwimming = (stateDrivenCharacter.fluidSwimmer != null && stateDrivenCharacter.fluidSwimmer.IsSwimming);

            // DeltaAngle gives the signed shortest difference. Facing 350 toward a target of 10
            // gives 20; facing 0 toward 270 gives -90.
            float deltaAngle = Mathf.DeltaAngle(stateDrivenCharacter.CurrentFacingYaw, targetAngle);
            float absTestAxisDifference = Mathf.Abs(deltaAngle);

            // (, 20/06/2021) Allow us to trigger anything except 180/90 again for a few frames after the 180/90 triggered to allow for "blending" as a playing clip is finishing it's life
            bool testOfSpinWanted = !IsWaitingToAnimSync && (stateDrivenCharacter.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.DragPushHeavy ||
                                                          stateDrivenCharacter.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.Crawling ||
                                                          stateDrivenCharacter.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.Swimming ||
                                                          stateDrivenCharacter.OnNarrowWalkway ||
                                                          (stateDrivenCharacter.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.OnFoot && IsUsing3DPivots() == false));

            // Spins are tested only in the listed actions, on narrow walkways, or on foot without
            // 3D pivots, and only when CanTrigger180 allows. Outside water, the 180 needs a valid
            // target at least turn180ThresholdAngle away; in water, only the swimmer's request
            // counts.
            if (!IsWaitingToAnimSync && testOfSpinWanted &&
                (disallow180WhenIn180State == false || IsInOnFoot180StateAndNotTransitioning() == false)
                && stateDrivenCharacter.CanTrigger180())
            {
                // (, 23/07/2019) Swimming will prefer indirect, frame driven version of 180 turns, but we still need to allow the button based version!
                if ((isSwimming == false &&
                     absTestAxisDifference >= stateDrivenCharacter.turn180ThresholdAngle &&
                     hasValidTargetAngle)

                    || (isSwimming == true && stateDrivenCharacter.fluidSwimmer.IsRequesting180ViaAnimation))
                {
                    // The rotation, speed kill and trigger happen together, then the method
                    // returns, so a 90 cannot also fire.
                    stateDrivenCharacter.SetUserRotation(Quaternion.AngleAxis(targetAngle, Vector3.up), true);
                    stateDrivenCharacter.RequestKillSpeedAcceleration();
                    SendTriggerAndWithPendingRootMotion(stateDrivenCharacter.turn180Trigger, stateDrivenCharacter.turn180PendingRootMotionY);

                    return (null);
                }
                // (, 19/07/2022) Don't support 90 degree turns in 2d mode!
                if (!stateDrivenCharacter.IsIn2DMode && stateDrivenCharacter.CanTrigger90() &&
                    isSwimming == false &&
                    absTestAxisDifference >= stateDrivenCharacter.turn90ThresholdAngle &&
                    hasValidTargetAngle)
                {
                    // 90s are tried only when the 180 did not fire, and never in 2D or water. For
                    // example, with thresholds of 90 and 150, a delta of -100 fires the left
                    // trigger.
                    bool isTurningLeft = (deltaAngle < 0.0f);

                    stateDrivenCharacter.SetUserRotation(Quaternion.AngleAxis(targetAngle, Vector3.up), true);
                    stateDrivenCharacter.RequestKillSpeedAcceleration();
                    if (isTurningLeft)
                    {
                        SendTriggerAndWithPendingRootMotion(stateDrivenCharacter.turn90LeftTrigger, stateDrivenCharacter.turn90LeftPendingRootMotionY);
                    }
                    else
                    {
                        SendTriggerAndWithPendingRootMotion(stateDrivenCharacter.turn90RightTrigger, stateDrivenCharacter.turn90RightPendingRootMotionY);
                    }
                   
                    return (null);
                }
            }

            return (null);
        }

        private void SendTriggerAndWithPendingRootMotion(string trigger, float pendingRootMotionY)
        {
            // The pending yaw is set before the trigger fires.
            stateDrivenCharacter.SetPendingRootMotionYaw(pendingRootMotionY);
            SetAnimationTrigger(trigger);
        }

        /// <summary>
        /// Yaw changes need both the base permission and no limited-control state.
        /// </summary>
        public override bool IsUserYawChangeAllowed()
        {
            if (base.IsUserYawChangeAllowed() == false)
            {
                return false;
            }

            if (InLimitedControlState())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false in every case.
        /// </summary>
        public override bool IsRestrictingPlayerBespokeActions()
        {
            if (stateDrivenCharacter)
            {
                return false;
            }

            return false;
        }

        private void SetAnimationTrigger(string animationTrigger)
        {
            // Triggers go to the IK manager's owning animator.
            stateDrivenCharacter.ikManager.owningAnimator.SetTrigger(animationTrigger);
        }
    }
}
