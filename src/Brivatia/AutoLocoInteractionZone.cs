using System;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Navigation/AutoLocoInteractionZone")]
    public class AutoLocoInteractionZone : MonoBehaviour
    {
        [Header("Is this nav to get us to an interaction?")]
        public UnityEngine.Object interaction;
        [Header("Enable a POI etc when player is correctly in autoloco area?")]
        public GameObject enableWhenAutoLocoReady;
        [Header("For draggables etc you may want to stop auto locoing once the player has reached the interaction")]
        public bool _keepAutoLocoingDuringInteractionToo = true;
        [Header("What inputs are used to activate this?")]
        public bool activeWhenPlayerGrabs = true;
        public bool activeWhenPlayerCharges = false;
        [Header("Override interaction facing range")]
        public bool overrideInteractionFacingRange = true;

        [Header("Want the facing target somewhere else add a target here")]
        public Transform optionalFacingTargetOffset = null;
        [Header("If the player is facing away from the interaction we will not locomote - set angle to 180 to always locomote regardless of facing angle")]
        public float dontTriggerWhenFacingAway = 90f;
        [Header("Is this only active when player in a zone?")]
        public ZoneBase optionalZone;
        public float __idealRadius = 0.2f;

        [Space]
        [Header("This is where the player will head to - leave blank for interaction to dictate where player should go to")]
        public Transform targetLocation = null;

        public bool WeAreControllingPlayer = false;
        bool stepAnimTriggered = false;
        float currentLerp = 0f;
        float lerpSmoothDampVelocity = 0f;

        StateDrivenCharacterBase stateDrivenCharacterBase;
        EntityComponentInteractionController interactionController;
        CharacterItemInteractionBase _interaction;

        GameObject followTarget;

        public enum eState
        {
            None,
            Disabled,
            WaitingForPlayer,
            DirectingPlayer,
            InteractionOccuring,
            ExternalInteractionOccuring,

            PlayerAbandoned
        }

        eState currentState = eState.WaitingForPlayer;
        float stateTimer = 0f;

        [Space]
        [Header("Forward step")]
        public bool useStepAnim = true;
        public string triggerName = "trigger_interaction_step";
        public string animDistanceParameterName = "distance_to_interaction";
        public string multiplierName = "step_multiplier";
        [HideInInspector] public float triggerWhenThisDistanceFromTarget = 0.5f;
        [HideInInspector] public float triggerWhenWithinThisDistanceFromTarget = 2.5f;
        [HideInInspector] public float triggerWhenSpeedIsLessThan = 0.3f;
        [Tooltip("Metres per second")] public float lerpPositionRate = 2f;
        [Tooltip("Degrees per second")] public float lerpRotationRate = 360f;
        [Tooltip("Speed multiplier")] public float animSpeedMultiplier = 1.2f;
        [HideInInspector] public float startRotatingToTargetAtDistance = 0.5f;

        bool IsLerpingActive
        {
            get
            {
                bool returnVal = magnetActive;

                // Lerping is on once the magnet has latched, during an interaction, or after more
                // than one second spent directing the player. The && binds tighter than ||, so the
                // timer only gates the DirectingPlayer case.
                if ((currentState == eState.DirectingPlayer) && (stateTimer > 1f) || currentState == eState.InteractionOccuring)
                {
                    returnVal = true;
                }
                return returnVal;
            }
        }

        void DebugDrawMagnet()
        {
            if (!IsDataValid())
            {
                return;
            }

            Vector3 characterPosition = stateDrivenCharacterBase.OwnerPositionTracker.position;
            Vector3 targetPosition;
            Quaternion targetRotation;

            if (GetTargetPositionIgnoreY(characterPosition, out targetPosition, out targetRotation))
            {
                Color color = Color.green;
                if (magnetActive)
                {
                    color = Color.red;
                }

                if (IsLerpingActive)
                {
                    var scale = 1f - DebugManager.GetDebugAnimationValue(1f, 0.1f, 1.1f);
                    DebugManager.DrawCircle(Vector3.up, targetPosition, scale, 16, Color.blue); //Active
                }
                else
                {
                    DebugManager.DrawCircle(Vector3.up, targetPosition, __idealRadius, 15, color); //idealradius
                }

                if (WeAreControllingPlayer)
                {
                    DebugManager.DrawCross(characterPosition, 0.1f, Color.green);
                }
                else
                {
                    if (_interaction.IsInUseByPlayer)
                    {
                        DebugManager.DrawCross(characterPosition, 0.2f, Color.red);
                    }
                }
            }
        }
        
        void UpdateMagnetTrigger()
        {
            // The magnet latches. Once true it stays set until WaitingForPlayer clears it.
            if (magnetActive)
            {
                return;
            }

            // A radius of zero or less disables the radius trigger entirely.
            if (__idealRadius <= 0 || stateDrivenCharacterBase == null)
            {
                return;
            }

            Vector3 characterPosition = stateDrivenCharacterBase.OwnerPositionTracker.position;
            Vector3 targetPosition;
            Quaternion targetRotation;

            if (GetTargetPositionIgnoreY(characterPosition, out targetPosition, out targetRotation))
            {
                // Squared distances are compared to avoid a square root. A radius of 0.2 gives a
                // threshold of 0.04.
                var idealRadSqr = __idealRadius * __idealRadius;
                var offset = characterPosition - targetPosition;
                bool inSphere = (offset.sqrMagnitude <= idealRadSqr);

                bool shouldTriggerAutoLocomotion = false;
                if (inSphere)
                {
                    shouldTriggerAutoLocomotion = true;
                }

                // While the player is already using the interaction, the magnet latches even from
                // outside the ideal radius.
                if (_interaction && _interaction.IsInUseByPlayer)
                {
                    shouldTriggerAutoLocomotion = true;
                }

                if (shouldTriggerAutoLocomotion)
                {
                    magnetActive = true;
                }
            }
        }

        void UpdateLerping(float elapsed)
        {
            if (IsLerpingActive)
            {
                Vector3 characterPosition = stateDrivenCharacterBase.OwnerPositionTracker.position;
                Vector3 targetPosition;
                Quaternion targetRotation;

                if (GetTargetPositionIgnoreY(characterPosition, out targetPosition, out targetRotation))
                {
                    //Roughly based on what RPG does?
                    Vector3 toTarget = targetPosition - characterPosition;
                    float distance = toTarget.magnitude;
                    // The pull here is a fixed 1 metre per second and does not use
                    // lerpPositionRate. At 60 fps that is about 0.017 m per frame.
                    float distanceMoved = elapsed * 1f;

                    Vector3 nextPosition = targetPosition;
                    // If one frame's movement would reach or pass the target, the character is
                    // placed exactly on it instead of overshooting.
                    if (distanceMoved < distance)
                    {
                        nextPosition = (toTarget.normalized * distanceMoved) + characterPosition;
                    }

                    stateDrivenCharacterBase.owningEntity.MoveToNewPosition(nextPosition);
                }
            }
        }

        void EnsureInitialised()
        {
            if (interaction && !_interaction)
            {
                _interaction = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(interaction);

                if (_interaction)
                {
                    // The interaction is switched to external guidance so that this component
                    // decides when the player is steered to it.
                    _interaction.activationCriteria = CharacterItemInteractionStyle.eType.IsExternallyGuidedToInteraction;

                    if (overrideInteractionFacingRange == true)
                    {
                        // The facing range is capped at 15 degrees, so an interaction configured
                        // for a wide range cannot activate from the side.
                        _interaction.activationFacingRange = Mathf.Min(_interaction.activationFacingRange, 15f); //Dont allow 180 degrees
                        _interaction.approachItemFromFront = true;
                    }

                    _interaction.AutoNavControlled = this;
                }
            }

            // The player references are fetched again on every call, so a replaced player
            // character is picked up while waiting.
            stateDrivenCharacterBase = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            interactionController = AppManagerSomerville.Helper_PlayerInteractionController;
        }

        bool IsDataValid()
        {
            return ((stateDrivenCharacterBase) && (interactionController) && (_interaction));
        }

        void Update()
        {
            float elapsed = Time.deltaTime;

            eState newState = eState.None;

            bool overrideLandAssistEnabled = false;

            switch (currentState)
            {
                case eState.WaitingForPlayer:
                    {
                        EnsureInitialised();

                        if (magnetActive)
                        {
                            magnetActive = false;
                        }

                        stepAnimTriggered = false;
                        //Wait until player input is moving the correct way
                        if (IsDataValid() && (interactionController.ActiveAutoLoco == null))
                        {
                            if (_interaction.IsInUseByPlayer)
                            {
                                newState = eState.ExternalInteractionOccuring;

                                SetAnimParameters(stateDrivenCharacterBase.ikManager.owningAnimator, animSpeedMultiplier);
                            }
                            else
                            {
                                Vector3 targetPoint;
                                float dotProduct;

                                if (_interaction.IsAvailableForUse() &&
                                    _interaction.DoesClientBaseMatch(AppManagerSomerville.Helper_PlayerEntity) &&
                                    IsFacingTargetPosition(out targetPoint, out dotProduct) == true)
                                {
                                    var playerPos = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                                    var interactionWithinBounds = true;
                                    if (optionalZone)
                                    {
                                        if (optionalZone.IsInside(playerPos) == false)
                                        {
                                            interactionWithinBounds = false;
                                        }
                                    }

                                    if (interactionWithinBounds)
                                    {
                                        // This flag also drives enableWhenAutoLocoReady at the end
                                        // of Update. The object is therefore active only on frames
                                        // where the player is facing the interaction and is inside
                                        // the optional zone.
                                        overrideLandAssistEnabled = true; //Turn off land assist whilst waiting for input?

                                        if (IsPlayerInputCorrect())  //Ideally when they start to enter radius?
                                        {
                                            newState = eState.DirectingPlayer;

                                            interactionController.ActiveAutoLoco = this;

                                            if (stepAnimTriggered == false)
                                            {
                                                SetAnimParameters(stateDrivenCharacterBase.ikManager.owningAnimator, animSpeedMultiplier);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;


                case eState.DirectingPlayer:
                    {
                        newState = UpdateDirectControlState(elapsed);
                    }
                    break;

                case eState.InteractionOccuring:
                case eState.ExternalInteractionOccuring:
                    {
                        // These two checks together leave the magnet equal to
                        // _keepAutoLocoingDuringInteractionToo.
                        if (magnetActive == false)
                        {
                            magnetActive = true;
                        }

                        if (magnetActive && _keepAutoLocoingDuringInteractionToo == false)
                        {
                            magnetActive = false;
                        }

                        if (!IsDataValid())
                        {
                            EnsureReleased();
                            newState = eState.Disabled;
                        }
                        else if (_interaction.IsInUse == false)
                        {
                            EnsureReleased();
                            newState = eState.PlayerAbandoned;
                        }
                        else
                        {
                            //Still locking input
                            if (_keepAutoLocoingDuringInteractionToo == true)
                            {
                                if (stepAnimTriggered)
                                {
                                    StepLerp(elapsed);
                                }
                                else
                                {
                                    UpdateLerping(elapsed);
                                }
                            }
                        }
                    }
                    break;

                case eState.PlayerAbandoned:
                    // PlayerAbandoned lasts for a single frame, then returns to waiting with the
                    // step reset so the next approach can trigger it again.
                    newState = eState.WaitingForPlayer;
                    stepAnimTriggered = false;
                    break;

                default:
                    break;
            }


            // stateTimer resets only on a real transition. IsLerpingActive relies on it counting
            // the time spent in DirectingPlayer.
            if (newState != eState.None)
            {
                if (HelperEditorSettings.ShowInteractionDebug)
                {
                    DebugManager.PostMessage($"{((_interaction) ? _interaction.name : "unknown-interaction")} {newState.ToString()}");
                }

                currentState = newState;
                stateTimer = 0f;
            }
            else
            {
                stateTimer += elapsed;
            }

            if (enableWhenAutoLocoReady)
            {
                enableWhenAutoLocoReady.EnsureActive(overrideLandAssistEnabled);
            }
        }

        eState UpdateDirectControlState(float elapsed)
        {
            if (!IsDataValid())
            {
                EnsureReleased();
                return eState.Disabled;
            }
            else if (_interaction.IsInUse == true) //Interaction has kicked in?
            {
                EnsureReleased();
                return eState.InteractionOccuring;
            }
            else if (IsPlayerInputCorrect()) //correct input inc correct item selected
            {
                if (stepAnimTriggered)
                {
                    StepLerp(elapsed);
                }
                else
                {
                    UpdateMagnetTrigger();
                    UpdateLerping(elapsed);

                    // This compares the stored state, which is still DirectingPlayer during this
                    // call. The NPC target is therefore refreshed every frame the input is held.
                    if (currentState == eState.DirectingPlayer)
                    {
                        UpdateControl(elapsed);
                    }

                    SetAnimParameters(stateDrivenCharacterBase.ikManager.owningAnimator, animSpeedMultiplier);
                }
            }
            else //release control
            {
                EnsureReleased();
                return eState.PlayerAbandoned;
            }

            return eState.None;
        }

        void SetAnimParameters(Animator animator, float speedMultiplier)
        {
            if (useStepAnim)
            {
                Vector3 characterPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                playerPosition = characterPosition;
                Vector3 targetPosition;
                Quaternion targetRotation;
                _interaction.GetIdealInteractionLocation(characterPosition, out targetPosition, out targetRotation);
                
                // The height is flattened to the character's, so the distance is horizontal only.
                targetPosition.y = characterPosition.y;

                var maxRange = triggerWhenWithinThisDistanceFromTarget * triggerWhenWithinThisDistanceFromTarget;
                var distance = characterPosition - targetPosition;
                // The step fires only between 0.2 m and triggerWhenWithinThisDistanceFromTarget,
                // which is 2.5 m by default. Closer than that, no step is needed.
                if (distance.sqrMagnitude <= maxRange)
                {
                    if (distance.magnitude > 0.2f)
                    {
                        SomervilleUtils.AnimatorSetTrigger(animator, triggerName);
                        SomervilleUtils.AnimatorSetFloat(animator, multiplierName, speedMultiplier);
                        SomervilleUtils.AnimatorSetFloat(animator, animDistanceParameterName, distance.magnitude);
                        // The lerp starts from the animator's current speed, capped at
                        // lerpPositionRate, so the step continues on from running without a jump
                        // in speed.
                        currentLerp = Mathf.Min(animator.velocity.magnitude, lerpPositionRate);
                        // Once set, StepLerp replaces the magnet and NPC steering until the state
                        // returns to WaitingForPlayer.
                        stepAnimTriggered = true;
                    }
                }
            }
        }

        bool IsPlayerInputCorrect()
        {
            bool requestToActivateALNow = false;

            // Any blocking condition vetoes the request, whatever input is held.
            if (!AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase || AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.IsUserInputAllowed() == false)
            {
                return false;
            }

            if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.IsFalling == true)
            {
                return false;
            }

            //When 180 we do not want
            if (interactionController.IsDoing180() == true)
            {
                return false;
            }

            if (interactionController.IsItemInteractionUsingInputInProgress == true)
            {
                return false;
            }

            // Grab and charge are combined with OR. If both are disabled, this always returns
            // false and the zone never activates.
            if (activeWhenPlayerGrabs || activeWhenPlayerCharges)
            {
                if (activeWhenPlayerGrabs)
                {
                    if (AppManagerSomerville.Helper_GetInput(InputControllerSomerville.eControlType.ContextActionA))
                    {
                        requestToActivateALNow = true;
                    }
                }

                if (activeWhenPlayerCharges)
                {
                    if (interactionController.GetActiveCharge() != EntityComponentChargePower.Power.None)
                    {
                        requestToActivateALNow = true;
                    }
                }
            }

            return requestToActivateALNow;
        }

        /// <summary>
        /// This gets called whilst not pulling 180 to determine when to play a "continue on from direction running" anim
        /// This just determines if we should not be playing land assist at all
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool AreWeWithinInteractionLocation(CharacterItemInteractionBase item)
        {
            // Used to suppress land assist only while this zone is steering toward this same item
            // and the magnet has latched.
            return (item == _interaction && currentState == eState.DirectingPlayer && magnetActive);
        }

        bool IsFacingTargetPosition(out Vector3 targetPoint, out float delta)
        {
            delta = 0f;

            Vector3 targetPosition;
            Quaternion targetRotation;

            if (GetTargetPositionIgnoreY(stateDrivenCharacterBase.OwnerPositionTracker.position, out targetPosition, out targetRotation))
            {
                // The facing point can differ from the destination, but it keeps the destination's
                // height so that the angle is measured horizontally.
                targetPoint = optionalFacingTargetOffset ? optionalFacingTargetOffset.position : targetPosition;
                targetPoint.y = targetPosition.y;

                Vector3 facingDir = (targetPoint - stateDrivenCharacterBase.OwnerPositionTracker.position);
                // The signed angle is taken around world up. The check uses its absolute value, so
                // a limit of 90 accepts anything in front of the character, and 180 accepts every
                // direction except exactly behind.
                var angle = Vector3.SignedAngle(stateDrivenCharacterBase.OwnerPositionTracker.forward, facingDir.normalized, Vector3.up);
                delta = angle;
                if (Mathf.Abs(angle) < dontTriggerWhenFacingAway)
                {
                    return true;
                }
            }
            else
            {
                targetPoint = Vector3.zero;
            }

            return false;
        }

        bool GetTargetPositionIgnoreY(Vector3 characterPosition, out Vector3 position, out Quaternion rotation)
        {
            // An explicit targetLocation takes priority over the interaction's ideal location.
            if (targetLocation)
            {
                position = targetLocation.position;
                rotation = targetLocation.rotation;
                // The target height is forced to the character's, so all movement toward it stays
                // horizontal.
                position.y = characterPosition.y;
                return true;
            }
            else if (_interaction)
            {
                _interaction.GetIdealInteractionLocation(characterPosition, out position, out rotation);

                position.y = characterPosition.y;
                return true;
            }

            position = Vector3.zero;
            rotation = Quaternion.identity;
            return false;
        }


        void UpdateControl(float elapsed)
        {
            Vector3 characterPosition = stateDrivenCharacterBase.OwnerPositionTracker.position;
            Vector3 targetPosition;
            Quaternion targetRotation;

            if (GetTargetPositionIgnoreY(characterPosition, out targetPosition, out targetRotation))
            {
                //Client best follow
                if (followTarget == null)
                {
                    // The follow object is created once and reused. It is parented to this zone,
                    // so it is destroyed along with it.
                    followTarget = new GameObject("InteractionTarget = auto loco");
                    followTarget.transform.SetParent(transform);
                }

                followTarget.transform.position = targetPosition;
                followTarget.transform.rotation = targetRotation;

                // The character is moved into NPC mode and follows followTarget. EnsureReleased
                // must undo this.
                stateDrivenCharacterBase.SetNPCTarget(followTarget, overrideLocoMode: true); //sets NPCMode to true

                WeAreControllingPlayer = true;
            }
        }

        void EnsureReleased()
        {
            // NPC mode is cleared only if this zone set it, so a release never overrides control
            // taken by something else.
            if (WeAreControllingPlayer == true)
            {
                WeAreControllingPlayer = false;

                if (stateDrivenCharacterBase)
                {
                    stateDrivenCharacterBase.SetNPCMode(false);
                    stateDrivenCharacterBase.ClearNPCTarget();
                }
            }

            // The controller slot is freed only if this zone holds it.
            if (interactionController && interactionController.ActiveAutoLoco == this)
            {
                interactionController.ActiveAutoLoco = null;
            }
        }

        void OnDisable()
        {
            // When this component is disabled mid-approach, it frees the player and the controller
            // slot.
            EnsureReleased();
        }

        void StepLerp(float elapsed)
        {
            EntityPlayer entityPlayer = AppManagerSomerville.Helper_PlayerEntity;
            if (_interaction && entityPlayer)
            {
                var characterPosition = stateDrivenCharacterBase.OwnerPositionTracker.position;
                // Set here so that EnsureReleased later also clears NPC mode after a step.
                WeAreControllingPlayer = true;

                Vector3 targetPosition;
                Quaternion targetRotation;

                if (GetTargetPositionIgnoreY(characterPosition, out targetPosition, out targetRotation))
                {
                    //Roughly based on what RPG does?
                    Vector3 toTarget = targetPosition - playerPosition;
                    float distance = toTarget.magnitude;
                    // The speed eases from the value captured when the step was triggered up to
                    // lerpPositionRate with a 0.2 second smooth time. For example, starting at 0.5
                    // with a rate of 2, it climbs toward 2 over a few tenths of a second.
                    currentLerp = Mathf.SmoothDamp(currentLerp, lerpPositionRate, ref lerpSmoothDampVelocity, 0.2f); //getting from animspeed at entry to lerppositionrate in diff?
                    float distanceMoved = elapsed * currentLerp;

                    this.targetPosition = targetPosition;

                    if (distanceMoved < distance)
                    {
                        this.targetPosition = (toTarget.normalized * distanceMoved) + playerPosition;
                        // playerPosition only advances while short of the target. Once the
                        // remaining distance can be covered in a single frame, the character is
                        // placed on the target and playerPosition stays where it was.
                        playerPosition = this.targetPosition;
                    }

                    // Beyond startRotatingToTargetAtDistance the character turns to face the
                    // direction of travel. Inside it, the character turns toward the interaction's
                    // own rotation. Turning is capped at lerpRotationRate degrees per second.
                    if (distance > startRotatingToTargetAtDistance)
                    {
                        targetRotation = Quaternion.LookRotation(toTarget, Vector3.up);
                    }

                    Quaternion nextRotation = Quaternion.RotateTowards(stateDrivenCharacterBase.OwnerPositionTracker.rotation, targetRotation, elapsed * lerpRotationRate);

                    stateDrivenCharacterBase.owningEntity.MoveToNewPosition(this.targetPosition); 
                    stateDrivenCharacterBase.owningEntity.MoveToNewRotation(nextRotation);
                }
            }
        }

        Vector3 targetPosition;
        bool magnetActive;
        Vector3 playerPosition;
    }
}
