/*
 * Character state that, on every update, turns the controller's input into a target speed and
 * facing on the state-driven character. After the state begins, it can also wait for an animation
 * tag to appear. OnInitialise must run before OnBegin or OnUpdate, because both read the
 * controller it casts. OnUpdate also leaves per-frame results on the character, the valid-input
 * flag and the path tangent, and subclasses read these after calling it.
 */
using UnityEngine;

namespace brivatia
{
    public class StateCharacterBase : StateBase
    {
        /// <summary>
        /// When syncToAnimTag is set, OnBegin starts waiting until layer 0 of the animator carries
        /// this tag.
        /// </summary>
        public string animTag = "";
        public bool syncToAnimTag = false;
        [UnityEngine.HeaderAttribute("How fast can we turn in this state?")]
        public float turnRateScale = 1.0f;
        [UnityEngine.HeaderAttribute("Can we adjust character to face along restricted axis")]
        public bool allowAxisAligningRotation = false;
        /// <summary>
        /// When set, OnBegin zeroes any pending root-motion yaw on entry.
        /// </summary>
        public bool clearPendingRootMotion = false;

        private bool waitingToSync = false;
        /// <summary>
        /// Counts elapsed time while waiting for the tag. Reaching the 2-second timeout ends the
        /// wait as if the tag had appeared.
        /// </summary>
        private float waitingToSyncErrorTimer = 0.0f;
        private const float waitingToSyncErrorTimeoutPeriod = 2.0f;
        public StateDrivenCharacterAnimatorVars animatorVars { get; set; }

        protected StateControllerCharacter controllerCharacter;
        protected StateDrivenCharacterBase stateDrivenCharacter
        {
            get
            {
                return (controllerCharacter.stateDrivenCharacter);
            }
        }

        public override void OnInitialise(StateController _controller)
        {
            base.OnInitialise(_controller);
            animatorVars = GetComponent<StateDrivenCharacterAnimatorVars>();
            // Direct cast: a controller that is not a StateControllerCharacter throws
            // InvalidCastException here.
            controllerCharacter = (StateControllerCharacter)_controller;
        }

        public override void OnBegin()
        {
            base.OnBegin();
            if (clearPendingRootMotion)
            {
                controllerCharacter.stateDrivenCharacter.SetPendingRootMotionYaw(0.0f);
            }

            // Turn off again once tag is triggered in update
            waitingToSync = syncToAnimTag;
            // The timeout restarts on each entry into the state.
            waitingToSyncErrorTimer = 0.0f;
        }

        public override void OnEnd()
        {
            base.OnEnd();
        }

        public override StateBase OnUpdate(float elapsed)
        {
            if (waitingToSync)
            { 
                // The tag is checked on layer 0 only.
                if (stateDrivenCharacter.CheckAnimTag(0, animTag))
                {
                    waitingToSync = false;
                }
                else
                {
                    waitingToSyncErrorTimer += elapsed;

                    if (waitingToSyncErrorTimer >= waitingToSyncErrorTimeoutPeriod)
                    {
                        waitingToSyncErrorTimer = 0.0f;
                        waitingToSync = false;
                    }
                }
            }
            else
            {
                waitingToSyncErrorTimer = 0.0f;
            }

            // Cleared at the start, so the flag reflects only this frame's input.
            stateDrivenCharacter.hasValidMovementInputThisFrame = false;

            // CORE: Update desired movement input position
            bool hasMovementInput = false;
            float inputAngle = 0.0f;
            float absMoveInput = 0.0f;
            // Movement counts only when a yaw can be computed and the 3D magnitude exceeds the
            // unscaled idle threshold.
            if (controllerCharacter.currentInputState.Calc3dMovementYaw(out inputAngle) && controllerCharacter.currentInputState.movement3dMagnitude > stateDrivenCharacter.inputRequiredForIdle)
            {
                hasMovementInput = true;

                // In 2D mode, except while swimming, the magnitude is only the along-path part of
                // the input. The tangent is stored for subclasses to read.
                if (stateDrivenCharacter.IsIn2DMode && stateDrivenCharacter.CurrentHighLevelAction != StateDrivenCharacterBase.eHighLevelAction.Swimming)
                {
                    // (, 09/11/2021) Normalized measure of the input as it applied to the path direction. Lets us make better decisions about how fast to move with analog sticks. Also does not differentiate between lateral and moving towards/away from the camera

                    Vector3 pathTangent;
                    Vector3 pathNormal;
                    float moveAlongPath;
                    float moveFacingPath;
                    controllerCharacter.currentInputState.GetPathInputTangent(stateDrivenCharacter.pathFollower.currentPathYaw, out pathTangent, out pathNormal, out moveAlongPath, out moveFacingPath);
                    absMoveInput = Mathf.Abs(moveAlongPath);

                    stateDrivenCharacter.pathTangentInputThisFrame = pathTangent;
                }
                else
                {
                    absMoveInput = controllerCharacter.currentInputState.movement3dMagnitude;
                }
            }
            float absMoveInputScaled = Mathf.Abs(absMoveInput);

            float _inputRequiredForIdle = stateDrivenCharacter.inputRequiredForIdle;
            float _inputRequiredForWalk = stateDrivenCharacter.inputRequiredForWalk;
            float _inputRequiredForRun = stateDrivenCharacter.inputRequiredForRun;

            // (, 13/07/2022) When walking up a diagonal we need to scale the amount of input we require! (because technically we are moving along our path less)
            if (stateDrivenCharacter.IsIn2DMode)
            {
                // In 2D, the three thresholds may be adjusted for the path direction before they
                // are compared.
                stateDrivenCharacter.Get2dInputThresholdScale(controllerCharacter.currentInputState, stateDrivenCharacter.pathFollower.currentPathYaw, ref _inputRequiredForIdle, ref _inputRequiredForWalk, ref _inputRequiredForRun);
            }

            // Unlike hasMovementInput, this compares against the possibly scaled idle threshold.
            stateDrivenCharacter.hasValidMovementInputThisFrame = absMoveInput > _inputRequiredForIdle;

            float targetSpeed = 0.0f;
            // Run is checked before walk. For example, with walk 0.3 and run 0.8, input 0.5
            // selects walkTargetSpeed and input 0.2 gives 0.
            if (absMoveInputScaled >= _inputRequiredForRun)
            {
                targetSpeed = stateDrivenCharacter.runTargetSpeed;
            }
            else if (absMoveInputScaled >= _inputRequiredForWalk)
            {
                targetSpeed = stateDrivenCharacter.walkTargetSpeed;
            }

            // The speed is set even without input, in which case it is 0.
            stateDrivenCharacter.SetTargetSpeed(targetSpeed, hasMovementInput, inputAngle);

            bool wantYawChange = false;
            float targetYaw = 0.0f;
            if (IsUserYawChangeAllowed())
            {
                // 2D mode always requests a yaw, snapped to the path facing. It uses the input
                // angle when moving with no pending root-motion yaw, and otherwise the current
                // user target yaw.
                if (stateDrivenCharacter.IsIn2DMode)
                {
                    if (hasMovementInput && !stateDrivenCharacter.IsPendingRootMotionYaw)
                    {
                        targetYaw = inputAngle;
                    }
                    else
                    {
                        targetYaw = stateDrivenCharacter.userTargetRotation.eulerAngles.y;
                    }

                    targetYaw = Utils.AlignTo2dPath(targetYaw, stateDrivenCharacter.pathFollower.currentPathFacingYaw);
                    wantYawChange = true;
                }
                else if (hasMovementInput)
                {
                    // In 3D, the facing changes only while there is movement input.
                    targetYaw = inputAngle;
                    wantYawChange = true;
                }
            }

            if (wantYawChange)
            {
                stateDrivenCharacter.SetUserRotation(Quaternion.AngleAxis(targetYaw, Vector3.up), false);
            }

            // stateAge advances, and no state change is requested.
            return base.OnUpdate(elapsed);
        }

        public virtual bool IsWaitingToAnimSync
        {
            get
            {
                return waitingToSync;
            }
        }

        /// <summary>
        /// Defaults to whether the character may move around; subclasses add further restrictions.
        /// </summary>
        public virtual bool IsUserYawChangeAllowed()
        {
            return stateDrivenCharacter.IsMovingAroundAllowed();
        }

        /// <summary>
        /// The default never restricts.
        /// </summary>
        public virtual bool IsRestrictingPlayerBespokeActions()
        {
            return false;
        }
    }
}
