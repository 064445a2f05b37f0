using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

using brivatia;

namespace brivatia {
// For stuff that can 'open and close'
// Note added game information so this should wait until after they are initialised.
    [SelectionBase]
    public class CharacterItemInteraction01 : CharacterItemInteractionBase, IHave01Control {
        public enum StickMovement {
            None,
            AlongAxis,
            Rotation,
            RotationAnalog // Returns absolute value from the base.
        }
        public StickMovement stickControl = StickMovement.AlongAxis;
        [SerializeField] public Vector3 stickAxis = Vector2.up;
        [Space]
        [Tooltip("Ensure rotationRange max is larger than min")]
        public MinMax rotationRange = new MinMax(-180.0f, 180.0f);
        public bool inverseRotation = false;
        public bool allowBackAndForth = true;
        [HideInInspector] public bool waitingForAnimStateToComplete;
        float speedMultiplier                = 1.0f;


        public enum eExtraStyle {
            None,
            ApplyImpulseOnUse,
        }

        public enum eState {
            None,
            Idle,
            ReachingForItem,
            UsingItem,
            ReleasingItem,
            Finish,
        }
        public bool useLimbIK = false;
        [Range(0f, 1f)] public float startValue = 0.0f;
        public float interactionDuration = 1.0f;
        public int snapIncrements;
        public float timeToReachOut = 0.05f;
        public float timeToPutDown = 0.1f;
        float stateTimer      = 0.0f;
        float currentIKWeight = 0.0f;
        public float CurrentIKWeight {
            get {
                return currentIKWeight;
            }

            set {}
        }
        float currentValue    = 0.0f;
        float targetValue = 0.0f;
        [FormerlySerializedAs("disableOnceFullyOpen")]
        public bool disableWhenDone = false;
        float   lastStickAngle;
        [FormerlySerializedAs("autoOpenThreshold")]
        [MinMax(0.0f, 1.0f)]
        public Vector2 IKValidInRange = new Vector2(0.0f, 1.0f);
        public Vector3 impulseToApply = new Vector3(0.0f, 0.0f, 100f);
        bool impulseGiven        = false;
        public eExtraStyle extraStyle = eExtraStyle.None;

        eState currentState   = eState.Idle;
        public eState CurrentState {
            get {
                return currentState;
            }

            set {}
        }

#region Components
        [Header("Components")]
        [AddButton(AddTo.NewChild)]
        public IKPoseFullBody IKPose = null;
        [AddButton(AddTo.NewChild), Header("Is there a different IKPose when charging?")]
        public IKPoseFullBody IKPoseWhenCharging = null;

        [Tooltip("Auto Movers can be added to automatically reset or complete the interaction, for example.")]
        public List<InteractionAutoMover> autoMovers = new List<InteractionAutoMover>();
        [AddButton(AddTo.Self), SerializeField]
        public List<SceneCommunicatorReceiver> receivers = new List<SceneCommunicatorReceiver>();
        [Header("To disable automatically finding all child receivers uncheck this")]
        public bool autoFindChildReceivers = true; // Uncheck this if you want to manually override this behaviour.
#endregion

        bool snapBackCheck = false; // Is the user eligble to snap back the value?
        public override bool IsActionAllowed(PlayerStatus.ePlayerAction action) {
            if(!base.IsActionAllowed(action)) {
                return false;
            }

            if(inputStyle == eUserInputStyle.GrabOnly) {
                return true;
            } else {
                // Is there a better way to do this than black list?
                // For example the Subway was allowing running alongside it due to this, does that
                // matter?.
                if(action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside || action == PlayerStatus.ePlayerAction.RunWhenOutside ||
                   action == PlayerStatus.ePlayerAction.MoveAround) {
                    return false;
                }
            }

            return true;
        }

        public override bool IsAvailableForUse() {
            return base.IsAvailableForUse() && currentState == eState.Idle;
        }

        public override bool IsInUse {
            get {
                return currentState != eState.Idle || currentClient != null;
            }
        }

        public override float GetTransmitterData() {
            return currentValue;
        }

        protected override void SetFromTransmitterData(float data, bool allowBroadcast) {
            base.SetFromTransmitterData(data, allowBroadcast);
            currentValue = data;
            targetValue = data;
        }

        void UpdateReceivers() {
            int count = receivers.Count;

            for(int i = 0; i < count; ++i) {
                if(receivers[i]) {
                    receivers[i].OnReceive(currentValue);
                }
            }
        }

        public override bool IsIKActive() {
            return IsInUse && (currentValue >= IKValidInRange.x && currentValue <= IKValidInRange.y);
        }

        EntityComponentIKManagerBiped IKManager () {
            if(!currentClient) {
                return null;
            }

            return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
        }

#region return the correct IK we need to use, ie look if we are charging
        IKPoseBase CurrentPose {
            get {
                if(IKPoseWhenCharging && !UserHasUsedGrabInteraction) {
                    return IKPoseWhenCharging;
                }

                return IKPose;
            }
        }

#endregion

#region To Display the correct IK position we need to be when moving to the player
        public override void GetIdealInteractionLocation(out Vector3 position, out Quaternion rotation) {
            if(CurrentPose) {
                CurrentPose.GetIdealCharacterRoot(CurrentPose.transform.position, CurrentPose.transform.rotation, out position, out rotation);
            } else {
                base.GetIdealInteractionLocation(out position, out rotation);
            }
        }
#endregion

#region overrided start method, to apply initial Values
        public override void OnStart() {
            // any updates, base.OnStart() must be called first
            base.OnStart();
            ApplyStartValue(startValue);
        }
#endregion

#region Apply the updated Values to the Object
        public void ApplyStartValue(float value) {
            // Assign all the start information ready for the update.
            targetValue = currentValue = startValue = value;
            stickAxis = stickAxis.normalized;
            updateSentDataThisFrame = true;

            foreach(var receiver in receivers) {
                if(receiver) {
                    receiver.ForceValue(value);
                }
            }

            if(sceneCommunicatorTransmitter) {
                sceneCommunicatorTransmitter.ForceValue(value);
            }
        }
#endregion

#region OnUpdate
        public override void OnUpdate(float elapsed) {
            if(!AppManagerSomerville.IsGameAndMainPlayerReady || elapsed <= 0.0f) {
                return;
            }

            base.OnUpdate(elapsed);
            bool hasStickInput = false;

            if(IsUnderActiveRemoteControl() && currentState == eState.Idle) {
                UpdateUserInput(ref hasStickInput);
            } else {
                UpdateState(elapsed, ref hasStickInput);
            }

            UpdateCurrentValue(elapsed, hasStickInput);

            if(currentClient || updateSentDataThisFrame || isReceivingData) {
                UpdateReceivers();
            }

            if(entityComponentIKManager) {
                if(IsIKActive()) {
                    IKPoseBase currentPose = CurrentPose;
                    if(currentPose) {
                        Transform t = transform;
                        Quaternion tr = t.rotation;
                        Vector3 tp = t.position;

                        if(!useLimbIK) {
                            currentPose.SetData(entityComponentIKManager.bipedIKManager, tp, tr, currentIKWeight);
                        }
#region extraStyle in the method to applying a impulse using the rigidbody
                        if(extraStyle == eExtraStyle.ApplyImpulseOnUse) {
                            if(rigidbodies.Length == 1) {
                                if(!impulseGiven) {
                                    if(currentIKWeight >= 1.0f) {
                                        rigidbodies[0].AddForce(transform.rotation * impulseToApply);
                                        impulseGiven = true;
                                    }
                                }
                            }
                        }
#endregion
                    }
                }
            }
        }
#endregion

        void UpdateState (float elapsed, ref bool hadInput) {
#region Set the currentState as a float value between 0 - 1
            currentIKWeight  = 0.0f;
            eState nextState = eState.None;
            hadInput = false;

            IKPoseBase currentPose = CurrentPose;

            switch(currentState) {
            case eState.Idle:
                if(currentClient != null) {
                    nextState = eState.ReachingForItem;
                }

                impulseGiven = false;
                break;

            case eState.ReachingForItem:
                if(currentClient) {
                    currentPose?.UpdateUserTransform(elapsed, currentClient.PositionTracker, CurrentPose.transform);
                }

                currentIKWeight = Mathf.Clamp(stateTimer / timeToReachOut, 0.0f, 1.0f); // Reach out.

                // Stick input required for rotation and limit controls, but not required for 'None'.
                if(!HasRequiredInputAndAbleToInteract() && stickControl != StickMovement.None) {
                    nextState = eState.Finish;
                } else if(stateTimer >= timeToReachOut) {
                    nextState = eState.UsingItem;
                }

                break;

            case eState.UsingItem:
                if(currentClient == null) {
                    nextState = eState.ReleasingItem;
                } else {
                    if(IsIKActive()) {
                        currentPose?.UpdateUserTransform(elapsed, currentClient.PositionTracker, CurrentPose.transform);
                    }

                    currentIKWeight = 1.0f;

                    if(InteractionUpdateTemporarilyLocked) {
                        targetValue = InteractionLockedMaxValue;
                        hadInput = true;
                    } else if(interactionController.HasInteractionTargetValue) {
                        targetValue = interactionController.InteractionTargetValue;
                        hadInput = true;
                    } else {
                        float input;

                        if(GetInput(out input)) {
                            if(snapBackCheck) {
                                // The snap back check is trying to detect that this input was the
                                // same as the required input for the current value when it was
                                // snapping and if so it will allow it to be partial.
                                float similarTarget = targetValue * 2.0f - 1.0f;

                                if(input != similarTarget) {
                                    if(!(Mathf.Abs(input) >= 1.0f) && input != 0.0f) {
                                        input = similarTarget;
                                    }

                                    snapBackCheck = false;
                                }
                            } else {
                                if(Mathf.Abs(input) >= 0.9f) {
                                    snapBackCheck = true;
                                }
                            }

                            targetValue = GetTarget(input);
                            hadInput = true;
                        }
                    }

                    if(!HasRequiredInputAndAbleToInteract()) {
                        nextState = eState.ReleasingItem;
                    } else if(inputStyle == eUserInputStyle.GrabOnly && !CharacterItemInteractionStyle.CanClientInteractWithItem(this, currentClient.IsIn2dMode(),
                                                               currentClient.cached_EntityComponentInteractionController, false)) {
                        nextState = eState.ReleasingItem;
                    }

                    if(nextState != eState.None &&
                       lockUserIntoInteraction &&
                       !IsDisabled &&
                       !ReleaseUserLock) {
                        nextState = eState.None;
                    }

                    if(!IsDisabled && nextState != eState.None) {
                        // Interactions that can be charged need to be pushed into the charging
                        // state, better way to do this?
                        if(inputStyle == eUserInputStyle.ChargeOnly || inputStyle == eUserInputStyle.ChargeOrGrab ||
                           inputStyle == eUserInputStyle.GrabToOperateChargeToChargeOnly) {
                            bool chargeLocked = chargeRestriction != eChargeRestriction.None; // i.e. it is locked out.

                            if(currentClient && !chargeLocked &&
                               !currentClient.cached_EntityComponentInteractionController.DoWeIgnoreThisInteraction(this)) {
                                EntityComponentChargePower chargeState =
                                    currentClient.GetEntityComponent<EntityComponentChargePower>();

                                if(chargeState && chargeState.CurrentState != EntityComponentChargePower.State.None) {
                                    nextState = eState.None;
                                }
                            }
                        }
                    }
                }

                break;

            case eState.ReleasingItem:
                float t = 0.0f;

                if(timeToPutDown > 0.0f) {
                    t = Mathf.Min(1.0f, stateTimer / timeToPutDown);
                    t = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, t);
                }

                currentIKWeight = 1.0f - t;

                if(stateTimer >= timeToPutDown && !waitingForAnimStateToComplete) {
                    nextState = eState.Finish;
                }

                break;

            case eState.Finish:
                currentClient = null;
                nextState = eState.Idle;

                break;
            }

            if(nextState != eState.None) {
                currentState = nextState;
                stateTimer = 0.0f;
            } else {
                stateTimer += elapsed;
            }

#endregion
        }

        void UpdateUserInput (ref bool hadInput) {
            float input;

            if(GetInput(out input)) {
                if(snapBackCheck) {
                    // The snap back check is trying to detect that this input was the same
                    // as the required input for the current value when it was snapping and
                    // if so it will allow it to be partial.
                    float similarTarget = targetValue * 2.0f - 1.0f;

                    if(input != similarTarget) {
                        if(!(Mathf.Abs(input) >= 1.0f) && input != 0.0f) {
                            input = similarTarget;
                        }

                        snapBackCheck = false;
                    }
                } else {
                    if(Mathf.Abs(input) >= 0.9f) {
                        snapBackCheck = true;
                    }
                }

                targetValue = GetTarget(input);
                hadInput = true;
            }
        }

        bool GetInput (out float input) {
            input = 0.0f;

#region In some cases, the grab interaction is not needed at all, so start it and fallback to charge power mode instead at the first possible opportunity.
            if(inputStyle == eUserInputStyle.GrabToOperateChargeToChargeOnly && !UserHasUsedGrabInteraction) {
                input = ValueOnInteractionStart < 0.5f ? -1 : 1;
                return true;
            }
#endregion


#region is the input allowing it reach to a full 0 - 1 range?  How does rotation work on this?
            switch(stickControl) {
            case StickMovement.None:
                // No stick control assumes the user is pressing a button, and just turns it
                // between 0 and 1.
                if(allowBackAndForth) {
                    input = ValueOnInteractionStart < 0.5f ? 1 : -1;
                } else {
                    input = 1.0f;
                }

                return true;

            case StickMovement.AlongAxis: {
                Vector3 axis = transform.TransformDirection(stickAxis);
                axis = AppManagerSomerville.singleton.inGameCamera.transform.InverseTransformDirection(axis);
                float value = input;

                if(interactionController.GetUserInput(this, ref value, axis, false)) {
                    input = 0.0f;

                    if(!allowBackAndForth && value < 0.0f) {
                        return false;
                    }

                    if(value > 0.0f) {
                        input = 1.0f;
                    } else if(value < 0.0f) {
                        input = -1.0f;
                    }

                    return true;
                }
                return false;
            }

            case StickMovement.Rotation:
                bool inverse = !(inverseRotation == Vector3.Dot(transform.forward, Vector3.forward) < 0.0f);
                float data = 0.0f;

                if(interactionController.GetUserInputRotationAngle(this, ref data, 0.0f)) {
                    data = -data; // Unity degrees are sort of inversed, positive means anti-clockwise.

                    if(float.IsNaN(lastStickAngle)) {
                        lastStickAngle = data;
                    }

                    float stickAngleDeltaDegrees = Mathf.DeltaAngle(lastStickAngle, data);

                    if(Mathf.Abs(stickAngleDeltaDegrees) < 1.0f) {
                        input = 0.0f;
                        return false;
                    }
                    speedMultiplier                = Mathf.Abs(stickAngleDeltaDegrees * (1.0f / 45.0f));
                    input = Mathf.Sign(stickAngleDeltaDegrees);
                    if(inverse) {
                        input = -input;
                    }

                    lastStickAngle = data;

                    return true;
                }
                lastStickAngle = float.NaN;
                return false;

            case StickMovement.RotationAnalog:
                inverse = !(inverseRotation == Vector3.Dot(transform.forward, Vector3.forward) < 0.0f);
                float currentAngle = rotationRange.Lerp(currentValue);

                if(inverse) {
                    currentAngle = -currentAngle;
                }

                float wouldBeAngle = currentAngle;

                if(interactionController.GetUserInputRotationAngle(this, ref wouldBeAngle, lastStickAngle)) {
                    if(inverse) {
                        wouldBeAngle = Mathf.Clamp(-wouldBeAngle, -rotationRange.max, -rotationRange.min);

                        if(!allowBackAndForth && wouldBeAngle > currentAngle) {
                            wouldBeAngle = currentAngle;
                        }

                        input = rotationRange.InverseLerp(-wouldBeAngle);
                    } else {
                        wouldBeAngle = Mathf.Clamp(-wouldBeAngle, rotationRange.min, rotationRange.max);

                        if(!allowBackAndForth && wouldBeAngle < currentAngle) {
                            wouldBeAngle = currentAngle;
                        }

                        input = rotationRange.InverseLerp(wouldBeAngle);
                    }

                    input = input * 2.0f - 1.0f;
                    lastStickAngle = wouldBeAngle;
                    return true;
                }
                return false;
            }

            return false;

#endregion
        }

        float GetTarget (float input) {
            float newTarget = input * 0.5f + 0.5f;

            if(stickControl != StickMovement.RotationAnalog) {
                float currentZeroToOneValue = Mathf.Sign(input) * 0.5f + 0.5f;

                // Ensure controlled rotations can reach also the final position on the input.
                if(snapIncrements > 1) {
                    float step = 1.0f / snapIncrements;
                    // A small amount to add to ensure floats dont just end up very very close to
                    // the boundary, think of it like a 'round off fudge'.
                    float stepErrorFudge = step / 100.0f;
                    currentZeroToOneValue = (int)(((currentValue / step)+stepErrorFudge)) * step;
                }

#region Bounce back preventer.  If it tries to go the other way, it ignores it
                if(currentValue == currentZeroToOneValue) {
                    // Bounce back prevention
                    if(newTarget < currentValue && input > 0.0f || newTarget > currentValue && input < 0.0f) {
                        return currentValue;
                    }
                }
#endregion
            }

            return newTarget;
        }

        float GetSnapTarget(float input) {
            // Fixed snaps of the increments.
            if(snapIncrements < 2) {
                return input * 0.5f + 0.5f;
            }

            float step = 1.0f / snapIncrements;
            // A small amount to add to ensure floats dont just end up very very close to
            // the boundary, think of it like a 'round off fudge'.
            float stepErrorFudge = step / 100.0f;
            float currentZeroToOneValue = (int)(((currentValue / step)+stepErrorFudge)) * step;

            if(stickControl == StickMovement.RotationAnalog) {
                // Not quite as complicated as it looks here, we just need to move this from the
                // -1..1 into 0..1 range.  Then we are either biased towards moving in the input
                // direction or back to the last safe grid line.
                input = input * 0.5f + 0.5f;

                if(input > currentValue) {
                    return Mathf.Clamp01(currentZeroToOneValue + step);
                }
                return currentZeroToOneValue;
            } else {
                if(input > 0.0f) {
                    return Mathf.Clamp01(currentZeroToOneValue + step);
                }
                if(input < 0.0f) {
                    return currentZeroToOneValue;
                }
                // Some of the callers don't require null stick input as they have another use for
                // it or they pass  in zero when there was an update anyway, just make this
                // operation easy to identify.
                return 0.5f;
            }
        }

        protected float InteractionSpeed(float multiplier) {
            if(interactionDuration <= 0.0f) {
                return 10000.0f;
            }
            return multiplier / interactionDuration;
        }



#region If it was fully opened, then disabled interactions if the Driver is no longer touching the component
        void UpdateCurrentValue(float elapsed, bool targetValueUpdated) {
            if(!isDisabled && currentValue == 1.0f && disableWhenDone) {
                isDisabled = true;
            }


            float speed = InteractionSpeed(speedMultiplier);

            float prevValue = currentValue;

            if(!targetValueUpdated && !isReceivingData && !isDisabled) {
                if(snapIncrements > 0) {
                    targetValue = GetSnapTarget(targetValue * 2.0f - 1.0f);
                } else {
                    targetValue = currentValue;
                }
            }

            for(int i = autoMovers.Count, j = 0; j < i; ++j) {
                if(autoMovers[j] && autoMovers[j].IsImpactingInteraction(this, targetValueUpdated, currentValue, elapsed)) {
                    speed = 1.0f / autoMovers[j].movementDuration;
                    targetValue = autoMovers[j].targetValue;
                }
            }

            currentValue = Mathf.MoveTowards(currentValue, targetValue, speed * elapsed);
            updateSentDataThisFrame = currentValue != prevValue;
        }

        void UpdateAutoMovers(bool hasStickInput, float elapsed) {
            int count = autoMovers.Count;

            for(int i = 0; i < count; ++i) {
                if(autoMovers[i] && autoMovers[i].IsImpactingInteraction(this, hasStickInput, currentValue, elapsed)) {
                    float speed = InteractionSpeed(1.0f);
                    targetValue = autoMovers[i].targetValue;
                    currentValue = Mathf.MoveTowards(currentValue, targetValue, speed * elapsed);
                }
            }
        }
#endregion


        public override bool InteractionIsStealingMovementInput() {
            if(stickControl != StickMovement.None && GetTransmitterData() < 1.0f) {
                return true;
            }

            return false;
        }

        public float Get01Value() {
            return GetTransmitterData();
        }

        public bool Contains(SceneCommunicatorReceiver receiver) {
            return receivers.Contains(receiver);
        }

        public string Get01FieldSerialName() {
            return "startValue";
        }

        public string Get01FieldDisplayName() {
            return "Start Value";
        }

        public Color Get01OutlineColour() {
            return Color.red;
        }

        public override string GetDebug() {
#if UNITY_STANDALONE
            if(currentState != eState.Idle) {
                return string.Format("{0}", currentState.ToString());
            }
#endif
            return null;
        }
    }
}
