/*
 * Moves an item through reach, pick-up, carry and put-down for one character client, using a
 * per-frame state machine in UpdateState that OnUpdate runs before it feeds an IK pose with
 * currentIKWeight. Idle waits for a client, then captures the item's start pose and facing side
 * and turns its physics off. PickingUpItem eases the item toward the point from
 * CalcCarryPositionDetails and parents it to a skeleton bone. CarryingItem follows that point
 * until input starts PuttingDownItem, which eases the item to a spot ahead of the character or to
 * a placement goal. Finish restores physics and releases the client. OnStart must build poses
 * before OnUpdate indexes it.
 */
using System;
using System.Collections.Generic;

namespace brivatia
{
    using UnityEngine;

    public class CharacterItemInteractionEntityCarry : CharacterItemInteractionBase
    {
        /// <summary>
        /// None is never a live state; UpdateState uses it only to mean that no transition happens
        /// this frame.
        /// </summary>
        private enum eState
        {
            None,
            Idle,
            ReachingForItem,
            PickingUpItem,
            CarryingItem,
            PuttingDownItem,
            Finish
        }

        /// <summary>
        /// Read only by IsActionAllowed, and it only blocks movement during ReachingForItem and
        /// PickingUpItem, not while carrying or putting down.
        /// </summary>
        [Header("Is the player rooted to the spot during reach/touch/pickup stages")]
        public bool disableMovementDuringPickup = true;
        [Header("Set this to prevent player picking up item unless player moves after grabbing item")]
        public bool maintainReachOutTouchTillMovementDetected = true;

        [HeaderAttribute("This is the entity that will be carried")]
        public EntityAnimated entityThatGetsCarried;
        /// <summary>
        /// UpdateCarriedState turns this off in every state except Idle and Finish.
        /// </summary>
        public EntityComponentSimpleMover entitySimpleMover;

        public bool useIkForPickup = false;

        /// <summary>
        /// A float on the carried entity's animator, set to 1 while carrying and to 0 otherwise; an
        /// empty name skips it.
        /// </summary>
        public string beingHeldAnimVar = "being_held";
        public string eventTriggerStartPickup = "start_pickup";
        /// <summary>
        /// Fired on the client's animator when carrying switches to putting down.
        /// </summary>
        public string eventTriggerEndPickup = "stop_pickup";

        [Header("IK Pose when picking up or putting down item")]
        public IKPoseBase pickUpPose;
        [Header("For single handed carrying - you may want to use the other hand - define left handed use here")]
        public IKPoseBase pickUpPoseLeftHanded;
        /// <summary>
        /// If pickUpPose90 is set, it and the 180 and 270 slots fill poses indices 1 to 3 and no
        /// clones are made; the side index then picks among them.
        /// </summary>
        [Header("Optional pickup from other side")]
        public IKPoseBase pickUpPose90;
        public IKPoseBase pickUpPose180;
        public IKPoseBase pickUpPose270;

        [Header("Can we grab this from any side?")]
        public bool allowGrabFromAnySide = false;

        [Header("Parenting item to Root will ensure no nasty IK feedback")]
        public BipedSkeletonDefinition.eBone carryOnBone = BipedSkeletonDefinition.eBone.Root;
        /// <summary>
        /// When this is not Root, the carry position comes from this bone's position and the
        /// character's animation yaw instead.
        /// </summary>
        public BipedSkeletonDefinition.eBone optionalPositionRelativeToBone = BipedSkeletonDefinition.eBone.Root;

        [Header("Where is the item placed when putting item down")]
        public Vector3 targetPutDownOffsetFromRoot = new Vector3(0.0f, 0.0f, 0.45f);

        /// <summary>
        /// These are all relative to the player root by default
        /// </summary>
        [Header("Specify the position and rotation of how item is carried")]
        public Vector3 carryOnOffset;
        public Vector3 carryOnEuler;

        [Header("Or use a transform to set carry offset")]
        public Transform carryOffsetTransform;

        [Header("Can we move the item up and down as we carry it")]
        public float verticalCarryRange = 0.5f;

        [Header("Does this item get aimed with up/down input - like a torch?")]
        public bool useAimIK = false;
        public float aimRadius = 0.25f;
        public float aimRange = 170.0f;
       
        [Header("How quickly we can pick up/put down item")]
        public float timeToReachOut = 0.2f;
        public float timeToPickUp = 0.4f;
        public float timeToPutDown = 0.4f;
        
        [Header("Should the player crouch when picking up this item from the floor?")]
        public float forcePlayerCrouchWhenPickingUp = 0.0f;
        
        [Header("Make character restricted to walk when carrying item?")]
        public bool forcePlayerToWalkWhenInteracting = true;
        
        [Header("Should this item always face a certain direction?")]
        public bool restrictFacingYaw = false;
        [Header("Range needs to be in form -180 to +180")]
        public Vector2 validFacingYawRange = new Vector2(-45,45);
        
        [Header("Any colliders/rigidbodies need turning off when we pick item up?")]
        public bool disableCollidersDuringInteraction = true;
        public bool disableRigidBodyDuringInteraction = true;

        /// <summary>
        /// While this goal is in use, IsAvailableForUse refuses new interactions.
        /// </summary>
        public PlacementGoal preventUseWhenOurPlacementGoalIsUsed;

        private eState currentState = eState.Idle;
        /// <summary>
        /// Seconds spent in the current state; reset to zero on each transition.
        /// </summary>
        private float stateTimer = 0.0f;

        private Transform originalParent = null;
        /// <summary>
        /// Guards UpdateAttachment, so repeated calls with the same value do nothing.
        /// </summary>
        private bool is_attached = false;

        /// <summary>
        /// The child tether lookup happens once, on the first Idle update, and is then cached.
        /// </summary>
        private bool tetherCheckDone = false;
        private TetherToObject tetherToObject = null;
        private bool anchorHasBeenSet = false;

        private Vector3 startLocation;
        private Quaternion startRotation;
        private Quaternion targetRotation;
        /// <summary>
        /// Rebuilt every frame by UpdateState; it is a 0 to 1 ramp while reaching, 1 while putting
        /// down, and 0 in every other state.
        /// </summary>
        private float currentIKWeight = 0.0f;

        /// <summary>
        /// A side index chosen at grab time; it selects a pose in poses and rotates the carry by
        /// -90 degrees per step.
        /// </summary>
        private int sideFacingPlayer = 0;

        /// <summary>
        /// Index 0 is pickUpPose, and indices 1 to 3 hold the 90, 180 and 270 degree poses, either
        /// assigned or cloned.
        /// </summary>
        private List<IKPoseBase> poses = null;
        /// <summary>
        /// Null without a client; otherwise the client's children are searched on each access.
        /// </summary>
        private Animator OwningAnimator => currentClient == false ? null : currentClient.GetComponentInChildren<Animator>();
        
        /// <summary>
        /// Computed when put-down begins and replaced every frame by the goal position while a
        /// placement goal is owned.
        /// </summary>
        private Vector3 putDownPosition = new();
        /// <summary>
        /// Set when a client arrives; it picks the left-handed pose and mirrors the carry offset on
        /// x.
        /// </summary>
        private bool leftHandedIKPreferred = false;
        
        /// <summary>
        /// Gathers the five pose slots and registers them for preview on this object.
        /// </summary>
        public override void DoValidate()
        {
            base.DoValidate();

            List<IKPoseBase> poseList = new List<IKPoseBase>();
            IKToolPreviewable.HelperTryAddPose(poseList, pickUpPose );
            IKToolPreviewable.HelperTryAddPose(poseList, pickUpPose90 );
            IKToolPreviewable.HelperTryAddPose(poseList, pickUpPose180 );
            IKToolPreviewable.HelperTryAddPose(poseList, pickUpPose270 );
            IKToolPreviewable.HelperTryAddPose(poseList, pickUpPoseLeftHanded );
            
            IKToolPreviewable.MakePreviewable(gameObject, poseList.ToArray() );
        }

        /// <summary>
        /// The base class can veto first; after that, movement is blocked only during reach and
        /// pick-up.
        /// </summary>
        public override bool IsActionAllowed(PlayerStatus.ePlayerAction action)
        {
            //if base class disagrees early out
            if(!base.IsActionAllowed(action))
                return false;

            if (action == PlayerStatus.ePlayerAction.MoveAround)
            {
                if(disableMovementDuringPickup)
                {
                    if( currentState == eState.ReachingForItem || currentState == eState.PickingUpItem )
                        return false;
                }
            }

            // Run actions are decided by the flag alone, in every state, so the character walks
            // even when idle if it is set.
            if (action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside ||
                action == PlayerStatus.ePlayerAction.RunWhenOutside)
            {
                //force player to walk whilst carrying item
                return !forcePlayerToWalkWhenInteracting;
            }
            
            return true;
        }

        //Can we *transition* into this
        public override bool IsAvailableForUse()
        {
            if (preventUseWhenOurPlacementGoalIsUsed && preventUseWhenOurPlacementGoalIsUsed.IsInUse)
                return false;
            
            return ( currentState == eState.Idle );
        }

        //Are we currently do run
        public override bool IsInUse => ( currentState != eState.Idle ) || (currentClient);
        

        /// <summary>
        /// Returns null when there is no client.
        /// </summary>
        EntityComponentIKManagerBiped IKManager()
        {
            if ( !currentClient )
                return null;
            return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
        }

        /// <summary>
        /// On a successful goal match, colliders and rigidbodies are switched off so that physics
        /// does not fight the placement.
        /// </summary>
        protected override bool CheckForPlacementGoal(ref Vector3 goalPosition, ref Quaternion goalRotation, bool setInUse)
        {
            bool result = base.CheckForPlacementGoal(ref goalPosition, ref goalRotation, setInUse);
            if (result)
                SetPhysicsComponents(false);

            return result;
        }
        
        /// <summary>
        /// Colliders and rigidbodies are toggled independently, each gated by its own flag.
        /// </summary>
        protected void SetPhysicsComponents(bool active)
        {
            if (disableCollidersDuringInteraction)
            {
                foreach (var collider in colliders)
                    collider.enabled = active;
            }

            // When re-enabling, rigidbodies stay kinematic if the owned goal locks the item in
            // place; colliders have already been switched back on above.
            if (active && goalOwned && goalOwned.locksItemInPlace)
                return;

            if (disableRigidBodyDuringInteraction)
            {
                foreach (var rigidBody in rigidbodies )
                    rigidBody.isKinematic = !active;
            }
        }
        
        /// <summary>
        /// Builds poses; OnUpdate indexes it, so this must run first.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            
            poses = new List<IKPoseBase> { pickUpPose };

            // If pickUpPose90 is set, the 180 and 270 slots are added even when empty; OnUpdate
            // treats an empty slot as missing.
            if (pickUpPose90)
            {
                poses.Add(pickUpPose90);
                poses.Add(pickUpPose180);
                poses.Add(pickUpPose270);
            }
            else if(allowGrabFromAnySide && pickUpPose && UnityUtils.IsObjectInScene(pickUpPose.gameObject))
            {
                //Clone poses for different directions..
                for( int i=1; i<4; i++)
                {
                    // Each clone is a child of the original pose at zero local position and is
                    // turned i times 90 degrees about local up, so i matches the side index.
                    var iPose = Instantiate<IKPoseBase>( pickUpPose, pickUpPose.transform );
                    var rotation = Quaternion.AngleAxis(i * 90,Vector3.up);
                    iPose.transform.localPosition = Vector3.zero;
                    iPose.transform.localRotation = rotation;
                    poses.Add(iPose);
                }
            }
        }

        public override void OnUpdate(float elapsed)
        {
            // When the game is not ready or elapsed is zero or negative, nothing advances,
            // including the base update.
            if (!AppManagerSomerville.IsGameAndMainPlayerReady || elapsed <= 0.0f)
                return;

            base.OnUpdate(elapsed);

            UpdateState(elapsed);

            // The pose gets the weight that UpdateState set earlier in this same frame.
            if (entityComponentIKManager && IsIKActive() && useIkForPickup && pickUpPose)
            {
                var targetPose = pickUpPose;
                var targetPoseRotation = transform.rotation;

                // The left-handed pose wins over any side pose.
                if (pickUpPoseLeftHanded && leftHandedIKPreferred)
                {
                    targetPose = pickUpPoseLeftHanded;
                }
                else if (sideFacingPlayer < poses.Count && poses[sideFacingPlayer])
                {
                    targetPose = poses[sideFacingPlayer];
                }
                else
                {
                    // Fallback when the side has no pose: pickUpPose is used and its target
                    // rotation is turned by side times 90 degrees about world up.
                    var rotation = Quaternion.AngleAxis(sideFacingPlayer * 90,Vector3.up);
                    targetPoseRotation = rotation * transform.rotation;
                }
                
                targetPose.SetData(entityComponentIKManager.bipedIKManager, transform.position, targetPoseRotation, currentIKWeight );
            }
        }

        /// <summary>
        /// Example: with the client at y 0, a target at y 0.3 gives 0.3 minus 1.0, which is -0.7
        /// and below -0.5, so a crouch is requested; a target at y 0.6 gives -0.4 and no crouch.
        /// </summary>
        void UpdateCrouchCheck( float targetY )
        {
            if (forcePlayerCrouchWhenPickingUp == 0.0f)
                return;
            
            if ((targetY - (currentClient.WorldPosition.y + 1.0f)) < -.5f)
            {
                interactionController.RequestCrouch(forcePlayerCrouchWhenPickingUp);
            }
        }
        
        void UpdateState(float elapsed)
        {
            // The weight is reset here so that only the states that set it drive IK.
            currentIKWeight = 0.0f;
            eState nextState = eState.None;

            switch (currentState)
            {
                case eState.Idle:

                    //find tether - once only
                    if( !tetherCheckDone )
                    {
                        tetherCheckDone = true;
                        tetherToObject = GetComponentInChildren<TetherToObject>();
                    }

                    if (currentClient != null)
                    {
                        // The start pose is fixed here and is the lerp origin for the whole
                        // pick-up.
                        startLocation = transform.position;
                        startRotation = transform.rotation;
                        
                        SetPhysicsComponents(false);
                        UpdateFacingClient(currentClient);

                        // sideFacingPlayer is reused later for pose selection and for carry
                        // rotation.
                        if (allowGrabFromAnySide)
                            sideFacingPlayer = Utils.CalcInteractionSide(currentClient.WorldPosition, transform);
                        else
                            sideFacingPlayer = 0;
                        
                        if( tetherToObject )
                        {
                            // The client stays anchored to the tether until Finish clears the
                            // anchor.
                            SomervilleUtils.SetEntityAnchor(currentClient, tetherToObject);
                            anchorHasBeenSet = true;
                        }

                        // This is only true when a left-handed pose exists and the controller
                        // prefers it for this position.
                        leftHandedIKPreferred = pickUpPoseLeftHanded && interactionController.UseLeftHandedIKPose(transform.position);
                        
                        //then reach out
                        nextState = eState.ReachingForItem;
                    }
                    else
                    {
                        if (tetherToObject)
                        {
                            // With no client, the tether is active unless an owned goal locks the
                            // item in place.
                            tetherToObject.SetTetherActive(goalOwned == false || goalOwned.locksItemInPlace == false);
                        }
                    }
                    break;
                case eState.ReachingForItem:
                    // Example: with timeToReachOut at 0.2 and stateTimer at 0.1, the weight is
                    // 0.5.
                    currentIKWeight = Mathf.Clamp(stateTimer / timeToReachOut, 0.0f, 1.0f);
                    
                    UpdateCrouchCheck(transform.position.y);
                    
                    if (stateTimer >= timeToReachOut)
                    {
                        nextState = eState.PickingUpItem;
                    }
                    break;
                case eState.PickingUpItem:
                    // Example: with timeToPickUp at 0.4 and stateTimer at 0.2, raw progress is 0.5
                    // before easing; the target is recomputed each frame, so it follows a moving
                    // character.
                    float fT = Mathf.Min(1.0f, stateTimer / timeToPickUp );
                    fT = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, fT);

                    var desiredOffset = TargetCarryOffset;
                    var desiredRotation = TargetCarryRotation;
                    CalcCarryPositionDetails(out desiredOffset, out desiredRotation);

                    transform.position = Vector3.Lerp( startLocation, desiredOffset, fT );
                    transform.rotation = Quaternion.Lerp( startRotation, desiredRotation, fT );

                    // On the final frame fT is 1, so the item reaches the carry point and is then
                    // parented without a jump.
                    if (stateTimer >= timeToPickUp)
                    {
                        UpdateAttachment(true);
                        nextState = eState.CarryingItem;
                    }
                    
                    //lose placement goal as we carry
                    if (goalOwned)
                    {
                        // This runs on the first pick-up frame; goalOwned is then null, so the
                        // goal is released only once.
                        goalOwned.OnUse(goalUser,false);
                        goalOwned = null;
                    }

                    break;
                case eState.CarryingItem:
                    var carryPosition = TargetCarryOffset;
                    var carryRotation = TargetCarryRotation;
                    CalcCarryPositionDetails( out carryPosition, out carryRotation );

                    // Units per second for position and degrees per second for rotation; at
                    // elapsed 0.02 the item moves at most 0.16 units and turns at most 57.6
                    // degrees per frame.
                    const float interactionMoveLerpSpeedSlow = 8.0f;
                    const float interactionMoveLerpSpeedSlowDegPerSec = interactionMoveLerpSpeedSlow * 360.0f;

                    transform.position = Vector3.MoveTowards(transform.position, carryPosition, elapsed * interactionMoveLerpSpeedSlow);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, carryRotation, elapsed * interactionMoveLerpSpeedSlowDegPerSec);
                    
                    // Put-down starts on input, but not while the controller is turning 180
                    // degrees.
                    if (HasRequiredInput(currentClient) && !interactionController.IsDoing180())
                    {
                        startLocation = transform.position;
                        startRotation = transform.rotation;
                        // Only the item's current yaw is kept, so it lands upright.
                        targetRotation = Quaternion.AngleAxis(transform.eulerAngles.y, Vector3.up);

                        putDownPosition = (currentClient.PositionTracker.rotation * targetPutDownOffsetFromRoot) + currentClient.WorldPosition;
                        // A matched goal may rewrite putDownPosition and targetRotation; the yaw
                        // clamp is applied after that.
                        CheckForPlacementGoal( ref putDownPosition, ref targetRotation, false );
                        ApplyTargetRotationRestriction( ref targetRotation );
                        
                        
                        //Activate end pick animation
                        if (OwningAnimator)
                        {
                            OwningAnimator.SetTrigger(eventTriggerEndPickup);
                        }
                        
                        nextState = eState.PuttingDownItem;
                    }
                    break;
                case eState.PuttingDownItem:
                    // A zero put-down time jumps straight to full progress rather than dividing by
                    // zero.
                    float fT2 = timeToPutDown == 0.0f ? 1.0f :  Mathf.Min(1.0f, stateTimer / timeToPutDown);
                    fT2 = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, fT2);
                    currentIKWeight = 1.0f;
                    
                    UpdateCrouchCheck(putDownPosition.y);
                    
                    
                    // While a goal is owned, the destination is recomputed every frame from the
                    // goal's transform.
                    if (goalOwned)
                    {
                        putDownPosition = goalOwned.transform.position;
                        targetRotation = goalOwned.CalcPlacementRotation(goalUser);
                        ApplyTargetRotationRestriction( ref targetRotation );
                    
                        if (goalUser.attachmentPoint)
                        {
                            // The attachment point's offset from the user, rotated into the goal's
                            // frame, is subtracted so that the attachment point lands on the goal.
                            putDownPosition -= goalOwned.transform.rotation * (goalUser.attachmentPoint.position - goalUser.transform.position);
                        }
                    }
                    
                    transform.position = Vector3.Lerp(startLocation, putDownPosition, fT2);
                    transform.rotation = Quaternion.Lerp(startRotation, targetRotation, fT2 );
                    
                    if (stateTimer >= timeToPutDown)
                    {
                        // The item is unparented first; only then is the goal told that it is in
                        // use.
                        UpdateAttachment(false);

                        if (goalOwned)
                        {
                            goalOwned.OnUse(goalUser,true);
                        }
                        
                        nextState = eState.Finish;
                    }
                    break;
                case eState.Finish:
                    // Only the anchor set at grab time is cleared here.
                    if (anchorHasBeenSet)
                    {
                        SomervilleUtils.SetEntityAnchor(currentClient, null);
                        anchorHasBeenSet = false;
                    }
                    // Physics returns here, and then the client is dropped, so IsInUse turns false
                    // once the state is Idle.
                    SetPhysicsComponents(true);
                    currentClient = null;
                    nextState = eState.Idle;
                    break;
            }

            //handle transition
            if (nextState != eState.None)
            {
                // Because the timer is zeroed on a transition and only adds elapsed otherwise, a
                // state's first frame sees a stateTimer of 0.
                currentState = nextState;
                stateTimer = 0.0f;
            }
            else
            {
                stateTimer += elapsed;
            }

            // This runs after the transition, so the carried entity sees this frame's new state.
            if (entityThatGetsCarried)
            {
                UpdateCarriedState(elapsed);
            }
        }

        void UpdateCarriedState(float elapsed)
        {
            bool isInPickupState = currentState == eState.ReachingForItem ||
                                   currentState == eState.PickingUpItem ||
                                   currentState == eState.PuttingDownItem;
            bool isInCarryState = currentState == eState.CarryingItem;

            // The carried entity's tracker follows the item only while carrying.
            if (isInCarryState)
            {
                entityThatGetsCarried.PositionTracker.position = transform.position;
            }

            if (entitySimpleMover)
            {
                // The mover is turned off while the item is being picked up, carried or put down.
                entitySimpleMover.FeatureEnabled = !isInCarryState && !isInPickupState;
            }

            //animate
            if (entityThatGetsCarried.SpawnedAnimatorInstance && !string.IsNullOrEmpty(beingHeldAnimVar))
            {
                entityThatGetsCarried.SpawnedAnimatorInstance.SetFloat(beingHeldAnimVar, isInCarryState? 1.0f:0.0f );
            }
        }

        /// <summary>
        /// Keeps only yaw, which drops any pitch or roll; example: with the default range, a yaw of
        /// 60 clamps to 45.
        /// </summary>
        void ApplyTargetRotationRestriction( ref Quaternion rotation )
        {
            if (restrictFacingYaw)
            {
                float yaw = rotation.eulerAngles.y;
                yaw = Utils.NormaliseDegrees180(yaw);
                yaw = Mathf.Clamp(yaw, validFacingYawRange.x, validFacingYawRange.y);

                rotation = Quaternion.AngleAxis(yaw, Vector3.up);
            }
        }

        //Is the player in contact with the item, but in way that does not impede the players normal behaviour
        public override bool IsUserInContactWithItem()
        {
            return IsInUse && currentState == eState.CarryingItem;
        }

        //Is the player using the item - e.g. they are standing on it, so it puts a block on default player interaction
        public override bool ItemFullyInUse => IsInUse && currentState == eState.CarryingItem;

        /// <summary>
        /// If there is no IK manager or bone, the item stays unparented but is_attached still
        /// flips; detaching then restores the saved parent.
        /// </summary>
        public void UpdateAttachment( bool want_attached )
        {
            if (want_attached != is_attached)
            {
                if (want_attached)
                {
                    originalParent = transform.parent;

                    var ikManager = IKManager();
                    if (ikManager)
                    {
                        GameObject bone;
                        bone = ikManager.bipedSkeletonInstance.GetBone(carryOnBone, false);
                        // Keeping world position on reparent avoids a jump at the end of pick-up.
                        if( bone )
                            transform.SetParent(bone.transform, true);
                    }
                }
                else
                {
                    transform.SetParent(originalParent);
                }

                is_attached = want_attached;
            }
        }

        public override void ShowPotential(EntityBase client)
        {
        
        }

        Vector3 TargetCarryOffset
        {
            get
            {
                var carryOffset = carryOnOffset;
                if (carryOffsetTransform)
                {
                    carryOffset = carryOffsetTransform.localPosition;
                }

                if (leftHandedIKPreferred)
                {
                    // Mirrors across the character's side axis for the left hand; example: (0.2,
                    // 1, 0.4) becomes (-0.2, 1, 0.4).
                    carryOffset.x = -carryOffset.x;
                }
                
                return carryOffset;
            }
        }

        Quaternion TargetCarryRotation
        {
            get
            {
                // Example: side 2 gives -180 degrees before the configured carry rotation is
                // applied.
                var rotation = Quaternion.AngleAxis( sideFacingPlayer * -90, Vector3.up );
                
                if (carryOffsetTransform)
                {
                    return rotation * carryOffsetTransform.localRotation;
                }
                else
                {
                    return rotation * Quaternion.Euler(carryOnEuler);
                }
            }
        }

        public virtual void CalcCarryPositionDetails(out Vector3 position, out Quaternion rotation)
        {
            // By default the offset is in client space; example: a client at the origin with
            // identity rotation and offset (0, 1, 0.4) gives world position (0, 1, 0.4).
            Vector3 offset = (currentClient.WorldRotation * TargetCarryOffset) + currentClient.WorldPosition;
            Quaternion rot = currentClient.WorldRotation * TargetCarryRotation;
            
            // Only the position moves into bone space here; rot stays based on the client.
            if (carryOnBone != BipedSkeletonDefinition.eBone.Root && optionalPositionRelativeToBone == BipedSkeletonDefinition.eBone.Root)
            {
                var boneObject = interactionController.bipedSkeletonRuntimeInstance
                    ? interactionController.bipedSkeletonRuntimeInstance.GetBone(carryOnBone)
                    : null;
                if (boneObject)
                {
                    offset = (boneObject.transform.rotation * TargetCarryOffset) + boneObject.transform.position;
                }
            }

            Vector3 aimOffset = Vector3.zero;
            Vector2 aimInput = Vector2.zero;
            // Aim input is only read in 2D mode, so otherwise the pitch and vertical shift are
            // zero.
            if (currentClient.IsIn2dMode())
                interactionController.GetUserInputAim2D(ref aimInput);

            if (optionalPositionRelativeToBone != BipedSkeletonDefinition.eBone.Root)
            {
                //align to user - fixed at pelvis so no yaw pitch or roll
                Quaternion yaw = Quaternion.AngleAxis(interactionController.GetAnimationFacingYaw(), Vector3.up);
                var boneObject = interactionController.bipedSkeletonRuntimeInstance
                    ? interactionController.bipedSkeletonRuntimeInstance.GetBone(optionalPositionRelativeToBone)
                    : null;
                if (boneObject)
                {
                    Quaternion pitch = Quaternion.identity;
                    
                    if (useAimIK)
                    {
                        // Example: aim y of 1 with aimRange 170 gives -85 degrees about the right
                        // axis, and aimOffset pushes the item aimRadius along that pitched
                        // forward.
                        pitch = Quaternion.AngleAxis(-(aimInput.y * aimRange) * 0.5f, Vector3.right);
                        aimOffset = yaw * pitch * (Vector3.forward * aimRadius);
                    }
                    // The raw carryOnOffset field is used here, so carryOffsetTransform and
                    // left-hand mirroring do not change the position in this branch; only yaw
                    // applies, so the bone's own tilt is ignored.
                    offset = yaw * carryOnOffset + boneObject.transform.position;
                    offset += aimOffset;

                    rot = (yaw * TargetCarryRotation) * pitch;
                }
            }

            if (verticalCarryRange != 0.0f)
            {
                // Example: aim y of 1 with verticalCarryRange 0.5 raises the item by 0.25.
                offset += new Vector3(0.0f, (aimInput.y * verticalCarryRange) * 0.5f, 0.0f);
            }
            
            position = offset;
            rotation = rot;
        }
    }
}
