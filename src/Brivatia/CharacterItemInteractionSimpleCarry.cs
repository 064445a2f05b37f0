using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine.Serialization;


namespace brivatia
{
    public class CharacterItemInteractionSimpleCarry : CharacterItemInteractionBase
    {
        public enum ePutDownStyle { None, PlaceItemDown, LetGoOfItemMidAir, PlaceItemDownWorldRelative };
        private enum eState { None, Idle, ReachingForItem, PickingUpItem, TouchingItemInSitu, CarryingItem, PuttingDownItem, GettingUpWithoutItem, ThrownItem, Finish };
        private enum eHoldState { None, Squeezing, HoldingNormally, GettingReadyToRelease, Releasing};
        private enum eIKStyle { None, ComingOn, GoingOff};

        [Flags]
        public enum eCarryRestrictions
        {
            StopOnPickup =                  1 << 0,
            StopOnPutDown =                 1 << 1,
            WalkWhenCarrying =              1 << 2,
            ItemIsHeavy =                   1 << 3,
            OnlyPickupAfterMoving =         1 << 4,
            PreventsClimbingLadder =        1 << 5,
        }

        [Space, Header("Player Restrictions"),EnumFlags]
        public eCarryRestrictions playerRestrictions;

        [Header("Destroy this item when it is dropped or putdown by a character?")]
        public bool destroyItemWhenDropped;

        [Header("Can we grab this from any side?")]
        public bool allowGrabFromAnySide;

        [Header("Is this an animation driven interaction?")]
        [AddButton(AddTo.Self)]
        public InteractionDataAnimationDriver animationDriver;

        [Tooltip("Parenting item to Root will ensure no nasty IK feedback")]
        [ConditionalHide("animationDriver", ConditionalHideAttribute.Comparer.IsNull)]
        public BipedSkeletonDefinition.eBone carryOnBone = BipedSkeletonDefinition.eBone.Root;

        [Tooltip("IK Pose when picking up or putting down item")]
        public IKPoseBase pickUpPose;
        [Tooltip("For single handed carrying - you may want to use the other hand - define left handed use here")]
        public IKPoseBase pickUpPoseLeftHanded;

        [Tooltip("Optional pickup from other side")]
        public IKPoseBase pickUpPose90;
        [Tooltip("Optional pickup from other side")]
        public IKPoseBase pickUpPose180;
        [Tooltip("Optional pickup from other side")]
        public IKPoseBase pickUpPose270;

        public bool animatorOverridesTransform;
        public BipedSkeletonDefinition.eBone optionalPositionRelativeToBone;
        public BipedSkeletonDefinition.eBone optionalPositionRelativeToBoneWhenSwimming;

        [Tooltip("If you supply a pickUpPoseLeftHanded you can also supply an optional bone to use when left handed carry is used")]
        public BipedSkeletonDefinition.eBone optionalPositionRelativeToBoneLeftHanded;

        [Tooltip("Use a transform to set carry offset")]
        public Transform carryOffsetTransform;

        [ConditionalHide("carryOffsetTransform", ConditionalHideAttribute.Comparer.IsNull),Header("or Specify the position and rotation of how item is carried")]
        public Vector3 carryOnOffset;
        public Vector3 carryOnOffsetWhenSwimming;
        [ConditionalHide("carryOffsetTransform", ConditionalHideAttribute.Comparer.IsNull)]
        public Vector3 carryOnEuler;

        [Header("Any colliders/rigidbodies need turning off when we pick item up?")]
        public bool disableCollidersDuringInteraction = true;
        public bool disableRigidBodyDuringInteraction = true;

        [Header("Don't allow pick up again after item is dropped?")]
        public bool disableInteractionAfterUse;

        [Header("Put item down or just drop it?")]
        public ePutDownStyle putDownStyle = ePutDownStyle.PlaceItemDown;

        [Tooltip("If we put item down this is where is the item placed")]
        public Vector3 targetPutDownOffsetFromRoot = new Vector3(0.0f,0.0f, 0.45f);

        public Transform targetPutDownOrientation;

        [Tooltip("Can we move the item up and down as we carry it")]
        [AddButton(AddTo.Self)]
        public InteractionDataCarryStyle carryStyle;

        [Tooltip("Does this item get aimed with up/down input - like a torch?"),AddButton(AddTo.Self)]
        public InteractionDataAimable aimable;

        [Tooltip("Can we throw this item - like a stick or a stone?")]
        [AddButton(AddTo.Self)]
        public InteractionDataThrowable throwable;

        [Tooltip("This is our placement goal for others to be place on top of us"),AddButton(AddTo.Self),FormerlySerializedAs("preventUseWhenOurPlacementGoalIsUsed")]
        public PlacementGoal canPlaceItemOnTop;

        [Tooltip("Should the player crouch when picking up this item from the floor?"), ConditionalHide("animationDriver", ConditionalHideAttribute.Comparer.IsNull)]
        [Range(0f, 1f)]
        public float forcePlayerCrouchWhenPickingUp;

        [Header("How quickly we can pick up/put down item"), ConditionalHide("animationDriver", ConditionalHideAttribute.Comparer.IsNull)]
        public float timeToReachOut = 0.2f;
        [ConditionalHide("animationDriver", ConditionalHideAttribute.Comparer.IsNull)]
        public float timeToPickUp = 0.4f;
        [ConditionalHide("animationDriver", ConditionalHideAttribute.Comparer.IsNull)]
        public float timeToPutDown = 0.4f;
        [ConditionalHide("animationDriver", ConditionalHideAttribute.Comparer.IsNull)]
        public float timeToGetUpAfterPuttingDown = 0.4f;
        [Header("Should this item always face a certain direction?")]
        public bool restrictFacingYaw;
        [MinMax(-180.0f, 180.0f)]
        public Vector2 validFacingYawRange = new Vector2(-45.0f, 45.0f);

        [Header("When dropping an item that has a rigid body - should we add the characters momentum to the rb?")]
        public float momentumScaleOnRelease;

        [Header("If tethered can we break free of anchor when pulling")]
        public bool canPullFreeFromAnchor;
        [ConditionalHide("canPullFreeFromAnchor")]
        public float afterPullingTime = 3.0f;

        [HideInInspector]
        public Transform originalParent;

        //movement on hold
        private Vector3 CurrentWobbleOffset { get; set; } = Vector3.zero;
        private bool isAttached;
        private bool tetherCheckDone;
        private TetherToObject tetherToObject;
        private bool anchorHasBeenSet;

        
        private eState currentState = eState.Idle;
        private Vector3 startLocation;
        private Quaternion startRotation;
        private Quaternion targetRotation;
        private float stateTimer;
        private float currentIKWeight;
        private int sideFacingPlayer;
        private List<IKPoseBase> poses;
        private Vector3 putDownPosition;
        private bool leftHandedIKPreferred;

        //misc animations
        public bool usePickupAnim;

        [ConditionalHide("usePickupAnim")]
        public string animPickupTriggerName = "trigger_pickup_item";

        [ConditionalHide("usePickupAnim")]
        public string heightFloatParamName = "";

        private bool pickupAnimTriggered;

        //vertical heights
        private float currentVerticalCarryHeight;
        private float targetVerticalCarryHeight;

        //aiming
        private float aimAngle;

        //throwable
        private float throwableAngle;
        private Vector3 armPos;
        private johnMovingStates movingState;
        private float elapsedStartingToMoveTime;

        //charging and releasing
        private eHoldState holdingState;
        private float elapsedThrowChargeTime;
        private const float throwCoolDownTime = 1.5f;
        private float elapsedThrowCoolDownTime;

        //momentum
        private Vector3 positionLastFrame;

        private enum johnMovingStates { notMoving, startingToMove, moving};

        private EntityComponentInteractionController.eInteractStyle initialInteractStyle;

        //aiming
        private int aimParameterNameHash;

        //anim driven
        private eIKStyle animDrivingIKStatus;
        private float currentAnimdrivenIKWeight;

        //wobble
        private float generalTimer;
        private const float GeneralWobblePeriod = 2.3f;

        //tether wobble
        private float tetherTimer;
        private const float tetherWobbleBuildPeriod = 1.0f;
        private EntityComponentTethered entityComponentTethered;

        public BipedSkeletonDefinition.eBone CarryOnBone
        {
            get
            {
                if (!UseAnimationDrivenInteraction)
                    return carryOnBone;
                return animationDriver.animDrivenAttachBone;
            }
        }

        public float TimeToReachOut => !animationDriver ? timeToReachOut : animationDriver.timeToReachOut;
        public float TimeToPickUp => !animationDriver ? timeToPickUp : animationDriver.timeToPickUp;
        public float TimeToPutDown => !animationDriver ? timeToPutDown : animationDriver.timeToPutDown;

        public float TimeToGetUpAfterPuttingDown =>
            !animationDriver ? timeToGetUpAfterPuttingDown : animationDriver.timeToGetUpAfterPuttingDown;

        public override bool ItemCanShareControlWithOthers => linkToInventoryItem != null;

        private bool WeAreClientsMainInteraction()
        {
            if (linkToInventoryItem && interactionController.IsItemInteractionUsingInputInProgress)
                return false;
            return true;
        }
        public override bool ItemVisualsActive => IsInUse && WeAreClientsMainInteraction();

        public override bool IsUsingIK => pickUpPose != null && !UseAnimationDrivenInteraction;

        private bool UseAnimationDrivenInteraction
        {
            get
            {
                if (!interactionController || !interactionController.characterCanUseAnimationDrivenPickups)
                    return false;
                if (initialInteractStyle != EntityComponentInteractionController.eInteractStyle.Grab)
                    return false;
                return animationDriver && animationDriver.style == InteractionDataAnimationDriver.eStyle.UseAnimationDrivenInteraction;
            }
        }
        private bool UseIKPoseForAnimation()
        {
            return IsIKActive() && pickUpPose && !UseAnimationDrivenInteraction;
        }

        private bool ClientIsSwimming()
        {
            if (currentClient && currentClient == AppManagerSomerville.Helper_PlayerEntity &&
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.fluidSwimmer != null &&
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.fluidSwimmer.IsSwimming)
                return true;
            return false;
        }
        public BipedSkeletonDefinition.eBone PositionRelativeToBone
        {
            get
            {
                if (optionalPositionRelativeToBoneWhenSwimming != BipedSkeletonDefinition.eBone.Root && ClientIsSwimming())
                    return optionalPositionRelativeToBoneWhenSwimming;
                if (leftHandedIKPreferred && optionalPositionRelativeToBoneLeftHanded != BipedSkeletonDefinition.eBone.Root)
                    return optionalPositionRelativeToBoneLeftHanded;
                return optionalPositionRelativeToBone;
            }
        }

        public override bool IsActionAllowed(PlayerStatus.ePlayerAction action)
        {
            if (!base.IsActionAllowed(action))
                return false;


            //extra restrictions
            if (action == PlayerStatus.ePlayerAction.MoveAround)
            {
                if (playerRestrictions.HasFlag(eCarryRestrictions.StopOnPickup))
                {
                    if (currentState == eState.ReachingForItem || currentState == eState.TouchingItemInSitu || currentState == eState.PickingUpItem)
                        return false;
                }
                if (playerRestrictions.HasFlag(eCarryRestrictions.StopOnPutDown))
                {
                    if (currentState == eState.PuttingDownItem)
                        return false;
                }

                //throwables - you can't move while charging a throw unless you are in 2d and aiming up/down
                if (throwable && currentClient && currentClient.IsIn2dMode())
                {
                    var stateDrivenCharacterBase = currentClient.GetComponentInChildren<StateDrivenCharacterBase>();
                    if (stateDrivenCharacterBase)
                    {
                        Vector2 aim = Vector2.zero;
                        interactionController.GetUserInputAim2D(ref aim);
                        bool upDown = aim.y > stateDrivenCharacterBase.throwingDeadZoneSize;
                        bool downDown = aim.y < -stateDrivenCharacterBase.throwingDownDeadZoneSize;
                        bool trying_to_move = Mathf.Abs(aim.x) > stateDrivenCharacterBase.movingWhileAimingDeadZoneSize;
                        bool standing_still = stateDrivenCharacterBase.speedMode == StateDrivenCharacterBase.eSpeedIntend.eIdle;
                        
                        bool directional_aim = standing_still && (upDown || downDown) && !trying_to_move;
                        bool charging_throw = standing_still && holdingState == eHoldState.GettingReadyToRelease;
                        
                        if (directional_aim || charging_throw)
                            return false;
                    }
                }
            }

            if (action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside ||
                action == PlayerStatus.ePlayerAction.RunWhenOutside)
            {
                if (playerRestrictions.HasFlag(eCarryRestrictions.WalkWhenCarrying))
                    return false;
            }
            return true;
        }

        public override bool CanClientInteract(EntityBase client, bool ignoreInputRequirements)
        {
            if (base.CanClientInteract(client, ignoreInputRequirements))
            {
                if (client)
                {
                    var stateDrivenCharacterBase = client.GetComponentInChildren<StateDrivenCharacterBase>();
                    if (stateDrivenCharacterBase)
                    {
                        if (stateDrivenCharacterBase.CurrentHighLevelAction ==
                            StateDrivenCharacterBase.eHighLevelAction.ClimbingLadder)
                        {
                            if (playerRestrictions.HasFlag(eCarryRestrictions.PreventsClimbingLadder))
                                return false;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        public override bool IsAvailableForUse()
        {
            if (canPlaceItemOnTop && canPlaceItemOnTop.IsInUse)
                return false;
            return currentState == eState.Idle;
        }

        public override bool IsInUse => currentState != eState.Idle || currentClient;

        public override void OnAttachedToPlacementGoal()
        {
            SetPhysicsComponents(false);
        }

        public override void OnReleaseFromPlacementGoal()
        {
            SetPhysicsComponents(true);
        }

        protected void SetPhysicsComponents(bool active)
        {
            if (disableCollidersDuringInteraction)
            {
                foreach (var c in colliders)
                {
                    if (c)
                        c.enabled = active;
                }
            }

            if (active && goalOwned && goalOwned.locksItemInPlace)
                return;
            
            if (disableRigidBodyDuringInteraction)
            {
                foreach (var rigidbody in rigidbodies)
                {
                    if (rigidbody)
                    {
                        var isKinematic = !active;
                        if (rigidbody.isKinematic != isKinematic)
                            rigidbody.isKinematic = isKinematic;
                    }
                }
            }
        }
        
        public override bool IsUserInContactWithItem()
        {
            return IsInUse && (currentState == eState.TouchingItemInSitu || currentState == eState.CarryingItem);
        }

        public override bool ItemFullyInUse => IsInUse && currentState == eState.CarryingItem;

        public Vector3 TargetCarryOffset
        {
            get
            {
                var carryOffset = carryOnOffset;
                if (carryOffsetTransform)
                {
                    carryOffset = carryOffsetTransform.localPosition;
                }
                if (leftHandedIKPreferred)
                    carryOffset.x = -carryOffset.x;
                if (optionalPositionRelativeToBoneWhenSwimming != BipedSkeletonDefinition.eBone.Root && ClientIsSwimming())
                    return carryOnOffsetWhenSwimming;
                return carryOffset;
            }
        }



        public Quaternion TargetCarryRotation
        {
            get
            {
                var rotationOffset = Quaternion.AngleAxis(sideFacingPlayer * -90, Vector3.up);
                
                if (carryOffsetTransform)
                {
                    return rotationOffset * carryOffsetTransform.localRotation;
                }

                return rotationOffset * Quaternion.Euler(carryOnEuler);
            }
        }

        private bool IsThrowing(Vector2 user_input_aim_2d, float deadZone)
        {
            var charged_enough = elapsedThrowChargeTime >= throwable.throwTime;
            var trying_to_aim = user_input_aim_2d.y > deadZone || user_input_aim_2d.y < -deadZone;
            if (charged_enough || trying_to_aim)
                return true;
            if (user_input_aim_2d != Vector2.zero && movingState != johnMovingStates.moving)
                return true;
            return false;
        }

        public override void OnStart()
        {
            base.OnStart();

            poses = new List<IKPoseBase>();
            poses.Add(pickUpPose);
            if (pickUpPose90)
            {
                poses.Add(pickUpPose90);
                poses.Add(pickUpPose180);
                poses.Add(pickUpPose270);
            }
            else if(allowGrabFromAnySide && pickUpPose &&UnityUtils.IsObjectInScene(pickUpPose.gameObject))
            {
                for (int i = 1; i < 4; i++)
                {
                    var rotated = Instantiate(pickUpPose, pickUpPose.transform);
                    var sideRotation = Quaternion.AngleAxis(i * 90, Vector3.up);
                    rotated.transform.localPosition = Vector3.zero;
                    rotated.transform.localRotation = sideRotation;
                    
                    poses.Add(rotated);
                }
            }

            if (aimable && aimable.setAnimatorAimVariable)
            {
                aimParameterNameHash = Animator.StringToHash(aimable.animatorAnimVariableName);
            }
            
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            if (animationDriver && interactionController)
            {
                animationDriver.OnExit(interactionController.GetAnimator(),
                    InteractionDataAnimationDriver.eExitStyle.LetGo);
            }
        }

        private Vector3 CalcTetherWobbleOffset()
        {
            if (tetherTimer > 0.0f)
            {
                float ampl = Utils.Oscillate(stateTimer, 0.25f) * 0.02f;
                if (tetherTimer < tetherWobbleBuildPeriod)
                    ampl *= tetherTimer / tetherWobbleBuildPeriod;
                var oscillate = Utils.UpAndDown(generalTimer, GeneralWobblePeriod);
                return new Vector3(0, ampl * oscillate, 0);
            }

            return Vector3.zero;
        }
        private void OnUpdateTetherWobble(float elapsed)
        {
            generalTimer += elapsed;
            
            bool tethered = false;
            if (entityComponentTethered && entityComponentTethered.CharacterInPullingState)
            {
                tethered = true;
            }

            tetherTimer = Utils.ApproachPerFrame(tetherTimer, tethered ? 1.0f : 0.0f, elapsed, elapsed * 4);

            CurrentWobbleOffset = CalcTetherWobbleOffset();
        }

        public override void OnUpdate(float elapsed)
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady || elapsed <= 0f)
                return;

            base.OnUpdate(elapsed);
            
            OnUpdateTetherWobble(elapsed);
            
            UpdateState(elapsed);

            if (entityComponentIKManager)
            {
                if (!WeAreClientsMainInteraction()) return;
                if (UseIKPoseForAnimation())
                {
                    var bipedIKPose = pickUpPose;
                    Quaternion rotation = transform.rotation;
                    if (pickUpPoseLeftHanded && leftHandedIKPreferred)
                    {
                        bipedIKPose = pickUpPoseLeftHanded;
                    }
                    else if (sideFacingPlayer < poses.Count && poses[sideFacingPlayer])
                    {
                        bipedIKPose = poses[sideFacingPlayer];
                    }
                    else
                    {
                        rotation = Quaternion.AngleAxis(sideFacingPlayer * 90, Vector3.up) * transform.rotation;
                    }

                    bipedIKPose.SetData(entityComponentIKManager.bipedIKManager, transform.position, rotation,
                        currentIKWeight);
                }
            }
        }

        private void UpdateAnimationDriver(bool sendStart, InteractionDataAnimationDriver.eExitStyle exitStyle,
            float value)
        {
            if (!animationDriver)
                return;

            if (!UseAnimationDrivenInteraction)
                return;

            var animator = interactionController.GetAnimator();
            if (!animator)
                return;

            if (sendStart)
                animationDriver.OnStart(animator);
            bool isUpdating = exitStyle == InteractionDataAnimationDriver.eExitStyle.None;
            if (!isUpdating)
            {
                animationDriver.OnExit(animator, exitStyle);
            }

            animationDriver.OnUpdate(animator, value, isUpdating);
        }

        private void UpdateCrouchCheck(float targetY)
        {
            if (forcePlayerCrouchWhenPickingUp == 0.0f || UseAnimationDrivenInteraction)
                return;

            if (targetY - (currentClient.WorldPosition.y + 1.0f) < -0.5f)
            {
                interactionController.RequestCrouch(forcePlayerCrouchWhenPickingUp);
            }
        }

        private void UpdateState(float elapsed)
        {
            currentIKWeight = 0.0f;
            eState nextState = eState.None;
            float ikWeight;
            if (currentClient == null)
                currentAnimdrivenIKWeight = 0.0f;
            else
            {
                if (entityComponentIKManager &&
                    entityComponentIKManager.bipedSkeletonInstance != null &&
                    entityComponentIKManager.bipedSkeletonInstance.definition &&
                    SomervilleUtils.AnimatorGetFloat(interactionController.GetAnimator(),
                        entityComponentIKManager.bipedSkeletonInstance.definition
                            .AnimDrivenIKParameter_RightHandWeight, out ikWeight))
                {
                    if (ikWeight > currentAnimdrivenIKWeight)
                        animDrivingIKStatus = eIKStyle.ComingOn;
                    if (ikWeight < currentAnimdrivenIKWeight)
                        animDrivingIKStatus = eIKStyle.GoingOff;
                    currentAnimdrivenIKWeight = ikWeight;
                }
            }

            switch (currentState)
            {
                case eState.Idle:
                    {
                        if (!tetherCheckDone)
                        {
                            tetherCheckDone = true;
                            tetherToObject = GetComponentInChildren<TetherToObject>();
                        }

                        if (throwable)
                        {
                            if (throwable.poi)
                            {
                                if (throwable.poi.gameObject.activeSelf)
                                    throwable.poi.gameObject.SetActive(false);
                            }

                            if (elapsedThrowCoolDownTime < throwCoolDownTime)
                            {
                                elapsedThrowCoolDownTime += elapsed;
                                //don't allow a restart while cooling down
                                currentClient = null;
                            }
                            else
                            {
                                elapsedThrowCoolDownTime = throwCoolDownTime;
                            }
                        }

                        //only want to get going if we enter this act with a client
                        if (currentClient)
                        {
                            initialInteractStyle = interactionController.WantsToInteractWith(this, false);

                            startLocation = transform.position;
                            startRotation = transform.rotation;

                            SetPhysicsComponents(false);

                            pickupAnimTriggered = false;
                            //we need to find what side of the carried item we are standing
                            if (allowGrabFromAnySide)
                            {
                                sideFacingPlayer = Utils.CalcInteractionSide(currentClient.WorldPosition, transform);
                            }
                            else
                            {
                                sideFacingPlayer = 0;
                            }

                            if (tetherToObject)
                            {
                                SomervilleUtils.SetEntityAnchor(currentClient, tetherToObject);
                                anchorHasBeenSet = true;
                            }

                            leftHandedIKPreferred = pickUpPoseLeftHanded && interactionController.UseLeftHandedIKPose(transform.position);


                            aimAngle = 0.0f;
                            throwableAngle = 0.0f;
                            UpdateAnimationDriver(true, InteractionDataAnimationDriver.eExitStyle.None, 0.0f);

                            nextState = eState.ReachingForItem;


                            if (entityComponentIKManager)
                            {
                                entityComponentIKManager.SetAimTransform(transform);
                            }
                        }
                        else
                        {
                            if (tetherToObject)
                                tetherToObject.SetTetherActive(!goalOwned || !goalOwned.locksItemInPlace);
                        }
                    }
                    break;
                case eState.ReachingForItem:
                case eState.TouchingItemInSitu:
                case eState.PickingUpItem:
                case eState.CarryingItem:
                case eState.PuttingDownItem:
                case eState.GettingUpWithoutItem:
                case eState.ThrownItem:
                    break;
            }

            switch (currentState)
            {
                case eState.Idle:
                    break;
                case eState.ReachingForItem:
                    float reachingOutTimeNormalised = Mathf.Clamp(stateTimer / TimeToReachOut, 0.0f, 1.0f);
                    currentIKWeight = reachingOutTimeNormalised;


                    //up / down style support
                    if (usePickupAnim)
                    {
                        if (!pickupAnimTriggered && !ClientIsSwimming())
                        {
                            SomervilleUtils.AnimatorSetTrigger(interactionController.GetAnimator(), animPickupTriggerName);
                            pickupAnimTriggered = true;
                            var animator = interactionController.GetAnimator();
                            if (animator != null && !string.IsNullOrEmpty(heightFloatParamName) && SomervilleUtils.AnimatorHasParameter(interactionController.GetAnimator(), heightFloatParamName))
                            {
                                animator.SetFloat(heightFloatParamName, transform.position.y - currentClient.WorldPosition.y);
                            }
                        }
                    }
                    else
                    {
                        UpdateCrouchCheck(transform.position.y); //update once when we start reaching down - this will hide any feet coming up!

                        UpdateOurPosition(elapsed, reachingOutTimeNormalised);
                    }

                    if (animationDriver && animationDriver.useIdealPickUpOffset)
                    {
                        //temp conversion to world offset
                        var idealOffset = currentClient.WorldRotation * animationDriver.idealPickupOffset + currentClient.WorldPosition;
                        
                        float tVal = reachingOutTimeNormalised;
                        if (animationDriver.lerpPositionOnReachOutCurve.length > 1)
                            tVal = animationDriver.lerpPositionOnReachOutCurve.Evaluate(reachingOutTimeNormalised);
                        transform.position = Vector3.Lerp(startLocation, idealOffset, tVal);
                    }
                    if (stateTimer >= TimeToReachOut)
                    {
                        if (initialInteractStyle != EntityComponentInteractionController.eInteractStyle.Grab ||
                            inputStyle == eUserInputStyle.ChargeOnly)
                        {
                            nextState = eState.TouchingItemInSitu;
                        }
                        else
                        {
                            if (goalOwned)
                            {
                                goalOwned.OnUse(goalUser, false);
                                goalOwned = null;
                            }

                            UpdateAttachment(true);
                            UpdateInventory(true);
                            nextState = eState.PickingUpItem;
                        }
                    }

                    break;
                case eState.TouchingItemInSitu:
                    currentIKWeight = 1.0f;
                    UpdateCrouchCheck(transform.position.y); //persist the ungrouching

                    if (!HasRequiredInput(currentClient, false))
                    {
                        UpdateAnimationDriver(false, InteractionDataAnimationDriver.eExitStyle.LetGo, 0.0f);
                        ReleaseItemFromCharacter();
                        nextState = eState.Finish;
                    }

                    break;
                case eState.PickingUpItem:
                    {
                        currentIKWeight = 1.0f;
                        if (usePickupAnim && !pickupAnimTriggered && !ClientIsSwimming())
                        {
                            SomervilleUtils.AnimatorSetTrigger(interactionController.GetAnimator(), animPickupTriggerName);
                            pickupAnimTriggered = true;
                        }
                        float moveTimeNormalised = TimeToPickUp == 0f ? 1f : Mathf.Min(1f, stateTimer / TimeToPickUp);
                        moveTimeNormalised = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, moveTimeNormalised);

                        UpdateAnimationDriver(false, InteractionDataAnimationDriver.eExitStyle.None, moveTimeNormalised);
                        UpdateOurPosition(elapsed, moveTimeNormalised);
                        if (stateTimer >= TimeToPickUp)
                        {
                            entityComponentTethered = currentClient.GetEntityComponent<EntityComponentTethered>();
                            nextState = eState.CarryingItem;
                        }

                        break;
                    }
                case eState.CarryingItem:
                    {
                        Vector2 user_input_aim_2d = Vector2.zero;
                        if (currentClient.IsIn2dMode())
                            interactionController.GetUserInputAim2D(ref user_input_aim_2d);

                        if (restrictions)
                        {
                            restrictions.UpdatePathRestrictions(interactionController);
                        }

                        if (playerRestrictions.HasFlag(eCarryRestrictions.ItemIsHeavy))
                            interactionController.SetSpeedLimitHeavyItemInUse();

                        currentIKWeight = 1.0f;
                        if (aimable)
                        {
                            float requestedAngle = aimable.centreAngle;
                            if (user_input_aim_2d.y > 0)
                            {
                                requestedAngle += Utils.RangeToRange(user_input_aim_2d.y, 0, aimable.maxInput, 0.0f,
                                    aimable.maxAngle);
                            }
                            else if (user_input_aim_2d.y < 0)
                            {
                                requestedAngle += Utils.RangeToRange(user_input_aim_2d.y, aimable.minInput, 0, aimable.minAngle,
                                    0);
                            }

                            bool returningToCentre = Mathf.Abs(aimAngle - aimable.centreAngle) > Mathf.Abs(requestedAngle - aimable.centreAngle);
                            float upRate = returningToCentre ? aimable._aimBackToCentreRate : aimable._aimUpRate;
                            float downRate = returningToCentre ? aimable._aimBackToCentreRate : aimable._aimDownRate;
                            aimAngle = Utils.ApproachPerFrame(aimAngle, requestedAngle, upRate * elapsed, downRate * elapsed);

                            if (aimable.setAnimatorAimVariable)
                            {
                                var animator = interactionController.GetAnimator();
                                if (animator)
                                {
                                    bool up = aimAngle > aimable.centreAngle;
                                    float max = up ? aimable.maxAngle : aimable.minAngle;
                                var range = up? Utils.RangeToRange(aimAngle, aimable.centreAngle, max, 0.0f, 1.0f) : Utils.RangeToRange(aimAngle, max, aimable.centreAngle, 1f, 0.0f);
                                var normalised = Brivatia.Ease.GetValue(aimable._aimEase, range) * max;
                                if (SomervilleUtils.AnimatorHasParameter(animator, aimable.animatorAnimVariableName))
                                {
                                    animator.SetFloat(aimParameterNameHash, normalised);
                                }
                                }
                            }
                        }

                        if (throwable)
                        {
                            if (currentClient)
                            {
                                var stateDrivenCharacterBase = currentClient.GetComponentInChildren<StateDrivenCharacterBase>();
                                if (stateDrivenCharacterBase)
                                {
                                    interactionController.GetUserInputAim2D(ref user_input_aim_2d);

                                    var ourForward = currentClient.PositionTracker.transform.forward.x;
                                    var weAreAimingInOppositeDirectionToDirectionFacing = (ourForward > 0 && user_input_aim_2d.x < 0) || (ourForward < 0 && user_input_aim_2d.x > 0);

                                    if (stateDrivenCharacterBase.speedMode == StateDrivenCharacterBase.eSpeedIntend.eIdle)
                                    {
                                        movingState = johnMovingStates.notMoving;
                                        elapsedStartingToMoveTime = 0.0f;
                                    }

                                    if (movingState == johnMovingStates.notMoving)
                                    {
                                        if (weAreAimingInOppositeDirectionToDirectionFacing || user_input_aim_2d != Vector2.zero)
                                        {
                                            movingState = johnMovingStates.startingToMove;
                                        }
                                    }
                                }
                            }

                            if (movingState == johnMovingStates.startingToMove)
                            {
                                if (elapsedStartingToMoveTime < throwable.throwTime)
                                {
                                    elapsedStartingToMoveTime += Time.deltaTime;
                                }
                                else
                                {
                                    elapsedStartingToMoveTime = 0.0f;
                                    movingState = johnMovingStates.moving;
                                }
                            }
                        }

                        //deal with moving up and down
                        if (carryStyle)
                        {
                            targetVerticalCarryHeight = user_input_aim_2d.y * carryStyle.verticalCarryRange * 0.5f;
                            currentVerticalCarryHeight = Utils.ApproachPerFrame(currentVerticalCarryHeight,
                                targetVerticalCarryHeight, elapsed * carryStyle.verticalCarryRateUp,
                                elapsed * carryStyle.verticalCarryRateDown);
                        }

                        UpdateOurPosition(elapsed);

                        nextState = UpdateHoldingState(elapsed);

                        if (anchorHasBeenSet && interactionController.tetheredComponent != null && canPullFreeFromAnchor &&
                            interactionController.tetheredComponent.PullingTimer > afterPullingTime)
                        {
                            interactionController.tetheredComponent.BreakAnchor();
                            anchorHasBeenSet = false;
                        }

                        positionLastFrame = currentClient.WorldPosition;
                    }
                    break;
                case eState.PuttingDownItem:

                    var normalisedTime = 0.0f;
                    if (usePickupAnim)
                    {
                        SomervilleUtils.AnimatorResetTrigger(interactionController.GetAnimator(), animPickupTriggerName);
                        pickupAnimTriggered = false;
                    }
                    if (UseAnimationDrivenInteraction)
                    {
                        normalisedTime = currentAnimdrivenIKWeight;
                        if (normalisedTime > 0.5f && animDrivingIKStatus == eIKStyle.GoingOff)
                            normalisedTime = 1.0f;
                    }
                    else
                    {
                        normalisedTime = TimeToPutDown == 0.0f ? 1.0f : Mathf.Min(1.0f, stateTimer / TimeToPutDown);

                        //combine the animator with our putting down
                        normalisedTime = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, normalisedTime);

                        UpdateAnimationDriver(false, InteractionDataAnimationDriver.eExitStyle.None, 1.0f - normalisedTime);
                    }

                    currentIKWeight = 1.0f;

                    UpdateCrouchCheck(putDownPosition.y); //start ungrouching once item is put down

                    Vector3 checkpoint = putDownPosition;
                    if (goalOwned)
                    {
                        putDownPosition = goalOwned.transform.position;
                        targetRotation = goalOwned.CalcPlacementRotation(goalUser);
                        ApplyTargetRotationRestriction(ref targetRotation);
                        if (goalUser.attachmentPoint)
                        {
                            putDownPosition -= goalOwned.transform.rotation * (goalUser.attachmentPoint.position - goalUser.transform.position);
                        }
                        checkpoint = putDownPosition;
                    }
                    else if (FindFloor(ref checkpoint, ref targetRotation) && targetPutDownOrientation)
                    {
                        targetRotation = targetRotation * currentClient.WorldRotation *
                                         targetPutDownOrientation.localRotation;
                    }

                    //climb and vault fix... arm ends in place - don't let item pop.
                    if (!animatorOverridesTransform || currentState != eState.CarryingItem)
                    {
                        transform.position = Vector3.Lerp(startLocation, checkpoint, normalisedTime);
                        transform.rotation = Quaternion.Lerp(startRotation, targetRotation, normalisedTime);
                    }

                    if (UseAnimationDrivenInteraction)
                    {
                        entityComponentIKManager.bipedIKManager.SetPositionalRotationalIK(
                            BipedIKLerp.eIKPart.RightHand, 1.0f, transform.position, transform.rotation, gameObject);
                    }

                    if (!goalOwned)
                        UpdateOurPosition(elapsed);
                    if (normalisedTime == 1.0f)
                    {
                        UpdateAttachment(false);

                        if (goalOwned)
                            goalOwned.OnUse(goalUser, wantsToUse: true);

                        ReleaseItemFromCharacter();
                        nextState = eState.GettingUpWithoutItem;
                    }

                    break;
                case eState.GettingUpWithoutItem:
                    if (stateTimer >= TimeToGetUpAfterPuttingDown)
                    {
                        nextState = eState.Finish;
                    }

                    break;
                case eState.ThrownItem:
                    UpdateAnimationDriver(false, InteractionDataAnimationDriver.eExitStyle.Throw, 0.0f);
                    ReleaseItemFromCharacter();
                    nextState = eState.Finish;
                    break;
                case eState.Finish:
                    UpdateInventory(false);
                    currentClient = null; //indicates item is free for use
                    //clear stuff
                    entityComponentTethered = null;
                    if (disableInteractionAfterUse)
                    {
                        isDisabled = true;
                    }

                    if (destroyItemWhenDropped)
                    {
                        Destroy(gameObject);
                    }

                    nextState = eState.Idle;
                    break;
            }

            if (nextState != eState.None)
            {
                currentState = nextState;
                stateTimer = 0.0f;
            }
            else
                stateTimer += elapsed;
        }

        private void GetCarryLocation(bool local, out Vector3 position, out Quaternion rotation)
        {
            if (carryOffsetTransform)
            {
                position = carryOffsetTransform.localPosition;
                rotation = carryOffsetTransform.localRotation;
            }
            else
            {
                position = Vector3.zero;
                rotation = Quaternion.identity;
            }

            if (!local)
            {
                position = transform.rotation * position + OurPosition;
                rotation = transform.rotation * rotation;
            }
        }

        private void UpdateOurPosition(float elapsed, float anim = 1.0f)
        {
            if (UseAnimationDrivenInteraction)
            {
                if (isAttached && !animatorOverridesTransform)
                {
                    Vector3 position;
                    Quaternion rotation;
                    GetCarryLocation(true, out position, out rotation);

                    transform.localRotation = Quaternion.Inverse(rotation);
                    transform.localPosition = transform.localRotation * -position;
                    
                    if (HelperEditorSettings.ShowInteractionDebug && carryOffsetTransform)
                    {
                        DebugManager.singleton.gizmoFlatForwardArrow.OnDraw(carryOffsetTransform.position, carryOffsetTransform.rotation);
                    }
                }
                else if (animationDriver.useAnimDrivenIKWeights)
                {
                    if (entityComponentIKManager && entityComponentIKManager.bipedIKManager)
                    {
                        float weight = currentAnimdrivenIKWeight;
                        if (weight > 0.0f)
                        {
                            Vector3 position;
                            Quaternion rotation;
                            GetCarryLocation(false, out position, out rotation);

                            entityComponentIKManager.bipedIKManager.SetPositionalRotationalIK(
                                BipedIKLerp.eIKPart.RightHand, weight, position, rotation, gameObject);
                            if (HelperEditorSettings.ShowInteractionDebug)
                            {
                                var bone = 
                                    entityComponentIKManager.bipedSkeletonInstance.GetBone(BipedSkeletonDefinition
                                        .eBone.RightHand);
                               if (bone)
                               {
                                   DebugManager.DrawArrow(bone.transform.position, position, Color.red);
                                   var desired = position - bone.transform.position;
                                   DebugManager.DrawCross((weight * desired) + bone.transform.position, 0.1f, Color.red);
                                   DebugManager.singleton.gizmoFlatForwardArrow.OnDraw(position, rotation);
                               }
                            }
                               
                        }
                    }
                }

                return;
            }
           

            if (currentState == eState.PickingUpItem)
            {
                CalcCarryPositionDetails(out var position, out var rotation);
                transform.position = Vector3.Lerp(startLocation, position, anim);
                transform.rotation = Quaternion.Lerp(startRotation, rotation, anim);
            }

            if (currentState == eState.CarryingItem && !animatorOverridesTransform)
            {
                CalcCarryPositionDetails(out var position, out var rotation);
                transform.position = Vector3.MoveTowards(transform.position, position, elapsed * 8.0f);
                transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, elapsed*360.0f*8.0f);
            }
        }

        private void UpdateInventory(bool add)
        {
            if (linkToInventoryItem && interactionController.HasInventory)
            {
                if (add)
                {
                    interactionController.Inventory.AddItem(linkToInventoryItem.itemID);
                }
                else
                {
                    interactionController.Inventory.TryRemoveItem(linkToInventoryItem.itemID);

                    if (interactionController.IntendedInteraction == this)
                    {
                        interactionController.StopIntent(this);
                    }
                }
            }
        }

        private bool IsOwnedInventoryItem()
        {
            return linkToInventoryItem &&
                   (!interactionController.HasInventory || interactionController.Inventory.IsItemOwned(linkToInventoryItem));
        }
        private eState UpdateHoldingState(float elapsed)
        {
            bool ownsItem = linkToInventoryItem && IsOwnedInventoryItem();
            if (linkToInventoryItem && !ownsItem)
            {
                holdingState = eHoldState.Releasing;
            }

            if (interactionController.IsUnderAIControl && !ownsItem && interactionController.IntendedInteraction != this)
            {
                holdingState = eHoldState.Releasing;
            }

            //wanting to stop?
            if (interactionController.ForcedStopIntendedInteraction == this)
            {
                holdingState = eHoldState.Releasing;
            }

            if (IsDisabled || interactionController.DoWeIgnoreThisInteraction(this))
                holdingState = eHoldState.Releasing;

            switch (holdingState)
            {
                case eHoldState.None:
                    if (HasRequiredInput(currentClient, false))
                        holdingState = eHoldState.Squeezing;
                    else
                        holdingState = eHoldState.HoldingNormally;
                    break;
                case eHoldState.Squeezing:
                    if (!HasRequiredInput(currentClient, false))
                        holdingState = eHoldState.HoldingNormally;
                    break;
                case eHoldState.HoldingNormally:
                {
                    bool inClimbZone = ShapeManager.IsInside("3d_mantelling_zone", currentClient.WorldPosition) ||
                                       ShapeManager.IsInside("3d_vaulting_zone", currentClient.WorldPosition) ||
                                       ShapeManager.IsInside("allow_mantel", currentClient.WorldPosition) ||
                                       ShapeManager.IsInside("allow_vault", currentClient.WorldPosition);
                    if (DebugManager.IsDebugRuntimeMenuActive)
                        inClimbZone = true;
                    if (HasRequiredInput(currentClient, true) && !IsOwnedInventoryItem() && !inClimbZone)
                        holdingState = eHoldState.GettingReadyToRelease;
                    break;
                }
                case eHoldState.GettingReadyToRelease:
                    if (throwable)
                    {
                        if (elapsedThrowChargeTime < throwable.throwTime)
                        {
                            elapsedThrowChargeTime += elapsed;
                        }
                        else
                        {
                            elapsedThrowChargeTime = throwable.throwTime;
                            holdingState = eHoldState.Releasing;
                        }
                    }

                    if (!HasRequiredInput(currentClient, false))
                        holdingState = eHoldState.Releasing;
                    break;
                case eHoldState.Releasing:
                {
                    if (TryThrowingItem(elapsed))
                    {
                        elapsedThrowChargeTime = 0.0f;
                        holdingState = eHoldState.None;
                        return eState.ThrownItem;
                    }
                    
                    elapsedThrowChargeTime = 0.0f;
                    holdingState = eHoldState.None;

                    //put down state
                    startLocation = transform.position;
                    startRotation = transform.rotation;
                    targetRotation = Quaternion.AngleAxis(transform.eulerAngles.y, Vector3.up);


                    if (putDownStyle == ePutDownStyle.PlaceItemDownWorldRelative)
                        putDownPosition = targetPutDownOffsetFromRoot + currentClient.WorldPosition;
                    else
                        putDownPosition = currentClient.PositionTracker.rotation * targetPutDownOffsetFromRoot +
                                      currentClient.WorldPosition;

                    bool placementGoalFound = CheckForPlacementGoal(ref putDownPosition, ref targetRotation, false);
                    if (putDownStyle == ePutDownStyle.LetGoOfItemMidAir && !placementGoalFound)
                    {
                        UpdateAttachment(false);
                        
                        if (goalOwned)
                            goalOwned.OnUse(goalUser, wantsToUse: true);
                        
                        ReleaseItemFromCharacter();
                        ApplyMomentum(elapsed);
                        UpdateAnimationDriver(false, InteractionDataAnimationDriver.eExitStyle.LetGo, 1.0f);
                        return eState.Finish;
                    }

                    ApplyTargetRotationRestriction(ref targetRotation);
                    UpdateAnimationDriver(false, InteractionDataAnimationDriver.eExitStyle.PlaceDown, 1.0f);
                    if (targetPutDownOrientation)
                    {
                        targetRotation = currentClient.WorldRotation * targetPutDownOrientation.localRotation;
                    }

                    return eState.PuttingDownItem;
                }
            }

            return eState.None;
        }

        bool TryThrowingItem(float elapsed)
        {
            if (throwable && throwable.throwRigidBody)
            {
                if (currentClient && currentClient.IsIn2dMode())
                {
                    if (throwable.throwingMode2DEnabled)
                    {
                        Vector2 user_input_aim_2d = Vector2.zero;
                        interactionController.GetUserInputAim2D(ref user_input_aim_2d);
                        var stateDrivenCharacterBase = currentClient.GetComponentInChildren<StateDrivenCharacterBase>();
                        if (!IsThrowing(user_input_aim_2d, stateDrivenCharacterBase.throwingDeadZoneSize))
                        {
                            return false;
                        }


                        var aimDirection = throwable.GetAimType(user_input_aim_2d.y, stateDrivenCharacterBase.throwingUpDeadZoneSize, -stateDrivenCharacterBase.throwingDownDeadZoneSize);
                        ExecuteThrow(aimDirection, elapsed);
                        return true;
                    }
                }
                else if (throwable.throwingMode3DEnabled)
                {
                    UpdateAttachment(false);
                    SetPhysicsComponents(true);

                    //how long has user charging time for?
                    if (elapsedThrowChargeTime < throwable.throwTime)
                        return false;

                    ExecuteThrow(InteractionDataThrowable.eAimDirection.Forward, elapsed);
                    return true;
                }
            }

            return false;
        }
        
        void ExecuteThrow(InteractionDataThrowable.eAimDirection aimDirection, float elapsed)
        {
            UpdateAttachment(false);
            SetPhysicsComponents(true);
            elapsedThrowCoolDownTime = 0f;

            Vector3 throwDirection = currentClient.PositionTracker.transform.rotation *
                                     throwable.GetLocalThrowDirection(aimDirection);
            if (interactionController.IsDoing180())
                throwDirection = new Vector3(-throwDirection.x, throwDirection.y, -throwDirection.z);
            
            Vector3 force = throwDirection * throwable.throwForce;
            throwable.throwRigidBody.AddForce(force, ForceMode.Impulse);
            if (throwable.useTorque)
            {
                var aP = currentClient.PositionTracker;
                var torqueDir = (aP.transform.rotation * throwable.torqueAxis).normalized;
                throwable.throwRigidBody.AddTorque(torqueDir * throwable.torqueForce, throwable.torqueForceMode);
            }
        }

        private void ApplyMomentum(float elapsed)
        {
            if (elapsed > 0.0f && momentumScaleOnRelease != 0.0f)
            {
                var worldVelocity = momentumScaleOnRelease* (currentClient.WorldPosition - positionLastFrame) / elapsed;
                foreach (var rb in rigidbodies)
                {
                    rb.AddForce(worldVelocity, ForceMode.Impulse);
                }
            }
        }
        private void ReleaseItemFromCharacter()
        {
            if (anchorHasBeenSet)
            {
                SomervilleUtils.SetEntityAnchor(currentClient, null);
                anchorHasBeenSet = false;
            }
            if (!goalOwned)
            {
                SetPhysicsComponents(true);
            }

            if (entityComponentIKManager)
            {
                entityComponentIKManager.SetAimTransform(null);
            }
        }
        private void ApplyTargetRotationRestriction(ref Quaternion rotation)
        {
            if (restrictFacingYaw)
            {
                var eulerAngles = rotation.eulerAngles;
                float yaw = eulerAngles.y;
                yaw = Utils.NormaliseDegrees180(yaw);
                yaw = Mathf.Clamp(yaw, validFacingYawRange.x, validFacingYawRange.y);
                rotation = Quaternion.AngleAxis(yaw, Vector3.up);
            }
        }
        public void UpdateAttachment(bool want_attached)
        {
            if (want_attached != isAttached)
            {
                if (want_attached)
                {
                    originalParent = transform.parent;
                    if (interactionController)
                    {
                        var parent = interactionController.GetCarryParent(CarryOnBone);
                        if (parent)
                        {
                            transform.SetParent(parent.transform);
                        }
                    }
                }
                else
                {
                    transform.SetParent(originalParent);
                }

                isAttached = want_attached;
            }
        }

        public virtual void CalcCarryPositionDetails(out Vector3 position, out Quaternion rotation)
        {
            if (interactionController.HasOverrideCarryPosition(out var overridePosition, out var overrideRotation))
            {
                position = overrideRotation * TargetCarryOffset + overridePosition;
                rotation = overrideRotation * TargetCarryRotation;
                return;
            }

            Vector3 result = currentClient.WorldRotation * TargetCarryOffset + currentClient.WorldPosition;
            Quaternion carryRotation = currentClient.WorldRotation * TargetCarryRotation;
            if (CarryOnBone != BipedSkeletonDefinition.eBone.Root && PositionRelativeToBone == BipedSkeletonDefinition.eBone.Root)
            {
                GameObject bone = interactionController.GetBone(CarryOnBone);
                if (bone)
                {
                    result = bone.transform.rotation * TargetCarryOffset + bone.transform.position;
                }
            }
            
            Vector3 aimOffset = Vector3.zero;
            if (PositionRelativeToBone != BipedSkeletonDefinition.eBone.Root)
            {
                Vector3 targetCarryOffset = TargetCarryOffset;
                Vector3 worldPosition = currentClient.WorldPosition;
                Quaternion worldRotation = currentClient.WorldRotation;
                if (PositionRelativeToBone != BipedSkeletonDefinition.eBone.Root && interactionController.HasSkeleton)
                {
                    interactionController.GetBonePreIK(PositionRelativeToBone, ref worldPosition, ref worldRotation);
                }

                var yawOffset =
                    Quaternion.AngleAxis(interactionController.GetAnimationFacingYaw(), Vector3.up);
                var weAreMainPlayer = WeAreClientsMainInteraction();
                var stateDrivenCharacterBase = currentClient.GetComponentInChildren<StateDrivenCharacterBase>();
                var rotationalAim = Quaternion.identity;

                if (aimable)
                {
                    if (weAreMainPlayer)
                    {
                        rotationalAim = Quaternion.AngleAxis(-aimAngle, Vector3.right);

                        //rotate to track target
                        if (interactionController.HasAimTarget)
                        {
                            var trackTargetRotation =
                                Quaternion.Inverse(yawOffset) * Quaternion.FromToRotation(Vector3.forward,
                                    interactionController.AimTargetPosition - worldPosition);

                            rotationalAim = Quaternion.Slerp(rotationalAim, trackTargetRotation,
                                interactionController.AimTargetAmount);
                        }

                        aimOffset = yawOffset * rotationalAim * (Vector3.forward * aimable.aimRadius);
                        if (aimable.overrideCarryOffset)
                        {
                            targetCarryOffset = aimable.optionalCarryOffset;
                        }

                        if (HelperEditorSettings.DebugShowAim || aimable.showDebug)
                        {
                            var debugOffset = yawOffset * targetCarryOffset + worldPosition;
                            DebugManager.DrawArrow(debugOffset, debugOffset + aimOffset, Color.blue);
                        }
                    }
                }
                else if (throwable && stateDrivenCharacterBase)
                {
                    var torsoOffset =
                        worldPosition +
                        Vector3.up * 0.5f;
                    Vector2 user_input_aim_2d = Vector2.zero;
                    interactionController.GetUserInputAim2D(ref user_input_aim_2d);

                    var lookingToThrow = stateDrivenCharacterBase && throwable.updateArmPositionWithAim;

                    var chargingThrow = lookingToThrow && holdingState == eHoldState.GettingReadyToRelease &&
                                        (elapsedThrowChargeTime > throwable.throwTime / 2.0f);
                    var lookingToTheSide = lookingToThrow &&
                                           (currentClient.IsIn2dMode() &&
                                            ((user_input_aim_2d.y > stateDrivenCharacterBase.throwingDeadZoneSize) ||
                                             (user_input_aim_2d.y < -stateDrivenCharacterBase.throwingDownDeadZoneSize)));
                    var aimDirection =
                        throwable.GetAimType(user_input_aim_2d.y, stateDrivenCharacterBase.throwingUpDeadZoneSize, -stateDrivenCharacterBase.throwingDownDeadZoneSize);
                    if (chargingThrow || lookingToTheSide)
                    {
                        if (lookingToTheSide && throwable.poi)
                        {
                            var localThrowDirection = currentClient.PositionTracker.transform.rotation *
                                                      throwable.GetLocalThrowDirection(aimDirection);
                            throwable.poi.transform.position = torsoOffset + localThrowDirection;
                            throwable.poi.gameObject.SetActive(true);
                        }

                        if (throwable.updateArmPositionWithAim)
                        {
                            armPos = chargingThrow
                                ? throwable.GetThrowOffset(aimDirection)
                                : throwable.GetAimOffset(aimDirection);
                            aimOffset = yawOffset * armPos;
                        }

                        if (throwable.updateArmRotationWithAim)
                        {
                            rotationalAim = chargingThrow
                                ? throwable.GetThrowRotation(aimDirection)
                                : throwable.GetAimRotation(aimDirection);
                        }

                        //show origin
                        if (throwable.showDebug)
                        {
                            var atAimPos = yawOffset * targetCarryOffset + worldPosition;
                            DebugManager.DrawArrow(atAimPos,  atAimPos + aimOffset, Color.blue);
                        }

                    }
                    else if (throwable.poi)
                    {
                        throwable.poi.transform.position = torsoOffset;
                        throwable.poi.gameObject.SetActive(false);
                    }
                }

                result = yawOffset * targetCarryOffset + worldPosition;
                
                result += aimOffset;
                
                carryRotation = yawOffset * TargetCarryRotation * rotationalAim;
                
            }
           
            result += new Vector3(0f, currentVerticalCarryHeight, 0f);

            position = result;
            rotation = carryRotation;
        }

        private bool FindFloor(ref Vector3 position, ref Quaternion rotation)
        {
            if (Physics.Raycast(position, Vector3.down, out var hit, 2.0f,
                AppManagerSomerville.singleton.gameSettings.defaultGroundLayerMask.value))
            {
                position = hit.point;
                rotation = Quaternion.LookRotation(OurFlatForward, hit.normal);
                return true;
            }

            return false;
        }

        public override bool CanClientStopIgnoring(EntityBase client)
        {
            return !InUseBy(client);
        }
    }
}
