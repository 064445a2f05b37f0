/*
 * Runs a per-update state machine that takes an item from Idle through reaching, pick up, carrying
 * and put down to Finish, then back to Idle. UpdateState advances at most one state per update and
 * measures each phase with stateTimer, which resets on every change. On pick up the item is
 * parented to a bone of the client's skeleton; on put down it is blended to a spot in front of the
 * client or onto a placement goal, then reparented to the parent recorded in OnStart. Physics
 * components are switched off at grab time and restored at Finish. The carried entity's mover and
 * navigation are suspended meanwhile.
 */
using System;
using System.Linq;
using Brivatia;
using Obi;
using UnityEngine;
using static brivatia.Utils;
namespace brivatia
{
    /// <summary>
    ///   This class makes a client reach out for, pick up, carry and put down an animated entity.
    ///   The item is attached to the character's carry bone while it is carried.
    /// </summary>
    public class CharacterItemInteractionAnimatedEntityCarry : CharacterItemInteractionBase
    {
        /// <summary>
        /// None is never stored in currentState; UpdateState uses it to mean "stay in the current
        /// state". The cycle runs Idle, ReachingForItem, PickingUpItem, CarryingItem,
        /// PuttingDownItem, Finish, then Idle again.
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
        /// Starting in Idle lets IsAvailableForUse report true until a client is assigned.
        /// </summary>
        private eState currentState = eState.Idle;
        
        public string eventTriggerStartPickup = "start_pickup";
        
        public string eventTriggerEndPickup = "stop_pickup";

        [Header("This is the entity that will be carried")]
        public EntityAnimated entityThatGetsCarried;

        /// <summary>
        /// When set, this mover is enabled only while the state is Idle or Finish, and only if
        /// entityThatGetsCarried is also set.
        /// </summary>
        public EntityComponentSimpleMover entitySimpleMover;

        public bool useIkForPickup;

        [Header("Can we grab this from any side?")]
        public bool allowGrabFromAnySide;

        /// Where should the item be attached
        [Header("Carrying attachment")]
        public BipedSkeletonDefinition.eBone carryOnBone;

        /// <summary>
        /// Compared against 0. Any other value stops CalcCarryPositionDetails from matching the
        /// carry bone.
        /// </summary>
        public BipedSkeletonDefinition.eBone optionalPositionRelativeToBone;
        
        [Header("Specify the position and rotation offset to carry bone")]
        public Vector3 carryOnOffset;

        public Vector3 carryOnEuler;
        
        [Header("Or use a transform to set carry offset")]
        public Transform carryOffsetTransform;

        /// <summary>
        /// Captured in OnStart and restored when the item is put down.
        /// </summary>
        private GameObject originalParent;

        /// <summary>
        /// Lets UpdateAttachment ignore repeated requests for the state it is already in.
        /// </summary>
        private bool is_attached;

        [Header("Is the player rooted to the spot during reach/touch/pickup stages")]
        public bool disableMovementDuringPickup = true;

        [Header("Set this to prevent player picking up item unless player moves after grabbing item")]
        public bool maintainReachOutTouchTillMovementDetected = true;

        [Header("Where is the item placed when putting item down")]
        public Vector3 targetPutDownOffsetFromRoot = new Vector3(0f, 0f, 0.45f);

        [Header("Does this item get aimed with up/down input - like a torch?")]
        public bool useAimIK;

        [Header("Can we move the item up and down as we carry it")]
        public float verticalCarryRange = 0.5f;

        public float aimRadius = 0.25f;

        public float aimRange = 170f;

        /// <summary>
        /// The TetherToObject lookup happens once, on the first Idle update. The result is kept
        /// even when no tether is found.
        /// </summary>
        private bool tetherCheckDone;

        private TetherToObject tetherToObject;

        /// <summary>
        /// Ensures the client's anchor is cleared only once, at Finish, and only if it was set at
        /// grab time.
        /// </summary>
        private bool anchorHasBeenSet;

        /// <summary>
        /// The start pose is captured at grab time and again when put down begins. It is the blend
        /// origin for the put-down movement.
        /// </summary>
        private Vector3 startLocation;
        private Quaternion startRotation;
        private Quaternion targetRotation;
        [Header("How quickly we can pick up/put down item")]
        public float timeToReachOut = 0.2f;
        
        public float timeToPickUp = 0.4f;
        
        public float timeToPutDown = 0.4f;

        [Header("Should the player crouch when picking up this item from the floor?")]
        public float forcePlayerCrouchWhenPickingUp = 0f;

        [Header("Make character restricted to walk when carrying item?")]
        public bool forcePlayerToWalkWhenInteracting = true;

        [Header("Should this item always face a certain direction?")]
        public bool restrictFacingYaw;

        [Header("Range needs to be in form -180 to +180")]
        public Vector2 validFacingYawRange = new Vector2(-45f, 45f);
        
        [Header("Any colliders/rigidbodies need turning off when we pick item up?")]
        public bool disableCollidersDuringInteraction = true;

        public bool disableRigidBodyDuringInteraction = true;

        public PlacementGoal preventUseWhenOurPlacementGoalIsUsed;
        
        private MasterChildStateDriver animClipOverrides;

        /// <summary>
        /// Seconds spent in the current state. Reset to 0 on every transition.
        /// </summary>
        private float stateTimer;

        /// <summary>
        /// Reset to 0 every update. It ramps from 0 to 1 while reaching and is held at 1 while
        /// putting down.
        /// </summary>
        private float currentIKWeight;

        /// <summary>
        /// Multiplied by -90 degrees of yaw in TargetCarryRotation; for example, 1 gives -90 and 2
        /// gives -180. It stays 0 unless allowGrabFromAnySide is set.
        /// </summary>
        private int sideFacingPlayer;
        /// <summary>
        /// Null when there is no client; otherwise the first Animator found under the client.
        /// </summary>
        private Animator OwningAnimator => !currentClient ? null : currentClient.GetComponentInChildren<Animator>();

        private Vector3 putDownPosition;
        
       #region HELPER_FUNCTIONS
        
        public override void DoValidate()
        {
            base.DoValidate();
        }

        /// <summary>
        /// The base class can veto any action first. Moving is blocked only during reach and pick
        /// up, and only with disableMovementDuringPickup. Running is refused whenever
        /// forcePlayerToWalkWhenInteracting is set, whatever the state.
        /// </summary>
        public override bool IsActionAllowed(PlayerStatus.ePlayerAction action)
        {
            if (!base.IsActionAllowed(action))
            {
                return false;
            }

            if (action == PlayerStatus.ePlayerAction.MoveAround)
            {
                if (disableMovementDuringPickup)
                {
                    if (currentState == eState.ReachingForItem || currentState == eState.PickingUpItem)
                    {
                        return false;
                    }
                }
            }

            if (action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside || action == PlayerStatus.ePlayerAction.RunWhenOutside)
            {
                if (forcePlayerToWalkWhenInteracting)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Use is offered only in Idle, and only when the linked placement goal is free or none is
        /// linked.
        /// </summary>
        public override bool IsAvailableForUse()
        {
            if (preventUseWhenOurPlacementGoalIsUsed != null && preventUseWhenOurPlacementGoalIsUsed.IsInUse)
            {
                return false;
            }
            
            return currentState == eState.Idle;
        }
        
        /// <summary>
        /// Also true in Idle once a client has been assigned, before the first update moves the
        /// state to ReachingForItem.
        /// </summary>
        public override bool IsInUse => currentState != eState.Idle || currentClient;

        private EntityComponentIKManagerBiped IKManager()
        {
            if (!currentClient)
            {
                return null;
            }
            return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
        }
        #endregion
        /// <summary>
        /// Finding a goal also disables colliders and rigidbodies, so the item cannot collide while
        /// it moves onto the goal.
        /// </summary>
        protected override bool CheckForPlacementGoal(ref Vector3 goalPosition, ref Quaternion goalRotation, bool setInUse)
        {
            bool goalFound = base.CheckForPlacementGoal(ref goalPosition, ref goalRotation, setInUse);
            if (goalFound)
            {
                SetPhysicsComponents(false);
            }
            return goalFound;
        }

        /// <summary>
        /// Colliders are toggled before the lock check, so they come back even on a locking goal.
        /// Rigidbodies stay kinematic there, which keeps the item fixed on the goal.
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

            if (active && goalOwned && goalOwned.locksItemInPlace)
            {
                return;
            }

            if (disableRigidBodyDuringInteraction)
            {
                foreach (Rigidbody rb in rigidbodies)
                {
                    rb.isKinematic = !active;
                }
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            // Requires the object to have a parent at start; with none, transform.parent is null
            // and this line throws.
            originalParent = transform.parent.gameObject;

            animClipOverrides = gameObject.GetComponentInChildren<MasterChildStateDriver>();
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            // The state machine advances once per update, after the base update.
            UpdateState(elapsed);
        }

        /// <summary>
        /// Compares the target height with a point one unit above the client. For example, with the
        /// client at y 0, a target at y 0.3 gives -0.7, which is below -0.5, so a crouch is
        /// requested; a target at y 0.8 gives -0.2, so none is.
        /// </summary>
        private void UpdateCrouchCheck(float targetY)
        {
            if (forcePlayerCrouchWhenPickingUp == 0f)
            {
                return;
            }

            if ((targetY - (currentClient.WorldPosition.y + 1f)) < -0.5f)
            {
                interactionController.RequestCrouch(forcePlayerCrouchWhenPickingUp);
            }
        }
        
        private void UpdateState(float elapsed)
        {
            // Any state that does not set the IK weight leaves it at 0 for this update.
            currentIKWeight = 0f;
            eState nextState = eState.None;
            switch (currentState)
            {
                case eState.Idle:
                    if (!tetherCheckDone)
                    {
                        tetherCheckDone = true;
                        tetherToObject = GetComponentInChildren<TetherToObject>();
                    }

                    // A client being assigned from outside is what starts the grab. The start pose
                    // is recorded and physics is switched off before reaching begins.
                    if (currentClient != null)
                    {
                        startLocation = transform.position;
                        startRotation = transform.rotation;
                        SetPhysicsComponents(false);
                        UpdateFacingClient(currentClient);
                        if (allowGrabFromAnySide)
                        {
                            // Works out which side of the item the client stands on. This side
                            // later rotates the carry pose.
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
                        
                        nextState = eState.ReachingForItem;
                    }
                    else
                    {
                        // With no client, the tether stays active unless the owning goal locks the
                        // item in place.
                        if (tetherToObject)
                        {
                            tetherToObject.SetTetherActive(!goalOwned || !goalOwned.locksItemInPlace);
                        }
                    }
               
                    break;
                case eState.ReachingForItem:
                    if (animClipOverrides != null)
                    {
                        animClipOverrides.enabled = true;
                    }
                    // Ramps linearly with time; for example, with timeToReachOut 0.2 and
                    // stateTimer 0.1, the weight is 0.5.
                    currentIKWeight = Mathf.Clamp((stateTimer / timeToReachOut), 0f, 1f);
                    UpdateCrouchCheck(transform.position.y);

                    // The timer is 0 on the first update after a transition, so reaching lasts
                    // until the accumulated elapsed time reaches timeToReachOut.
                    if (stateTimer >= timeToReachOut)
                    {
                        nextState = eState.PickingUpItem;
                    }
                    break;
                case eState.PickingUpItem:
                    // This state lasts exactly one update. The item is attached to the bone, and
                    // any goal it was resting on is released and forgotten. A later put down uses
                    // a goal only if CheckForPlacementGoal finds one again.
                    UpdateAttachment(true);
                    nextState = eState.CarryingItem;
                    if (goalOwned)
                    {
                        goalOwned.OnUse(goalUser, false);
                        goalOwned = null;
                    }
                    break;
                case eState.CarryingItem:
                    Vector3 targetCarryOffset = TargetCarryOffset;
                    Quaternion targetCarryRotation = TargetCarryRotation;
                    CalcCarryPositionDetails(out targetCarryOffset, out targetCarryRotation);
                    // Put down starts only when the client gives the required input and is not in
                    // the middle of a 180 degree turn.
                    if (HasRequiredInput(currentClient, false) && !interactionController.IsDoing180())
                    {
                        startLocation = transform.position;
                        startRotation = transform.rotation;
                        // The item is set down upright in front of the client, or on a placement
                        // goal in reach, which then replaces the position and rotation.
                        targetRotation = Quaternion.AngleAxis(transform.eulerAngles.y, Vector3.up);
                        // The offset is rotated into the client's facing. With the default offset,
                        // a client at (2,0,0) facing +X gets a put-down point of (2.45,0,0).
                        putDownPosition = (currentClient.PositionTracker.rotation * targetPutDownOffsetFromRoot) + currentClient.WorldPosition;
                        // Passing false here finds a goal without marking it in use. When a goal
                        // is found, it replaces both the position and the rotation.
                        CheckForPlacementGoal(ref putDownPosition, ref targetRotation, false);
                        ApplyTargetRotationRestriction(ref targetRotation);
                        nextState = eState.PuttingDownItem;
                    }
                    break;
                case eState.PuttingDownItem:
                    // A zero duration finishes in one step. With 0.4 seconds and 0.2 elapsed, the
                    // fraction is 0.5, which the sine ease-in-out curve keeps at 0.5.
                    float putDownLerpBalance = ((timeToPutDown == 0f) ? 1f : Mathf.Min(1f, stateTimer / timeToPutDown));
                    putDownLerpBalance = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, putDownLerpBalance);
                    currentIKWeight = 1f;
                    UpdateCrouchCheck(putDownPosition.y);
                    
                    // The goal pose is read again every update, so a goal that moves during put
                    // down is followed. The item is shifted so that its attachment point, rather
                    // than its pivot, lands on the goal.
                    if (goalOwned)
                    {
                        putDownPosition = goalOwned.transform.position;
                        targetRotation = goalOwned.CalcPlacementRotation(goalUser);
                        ApplyTargetRotationRestriction(ref targetRotation);
                        if (goalUser.attachmentPoint)
                        {
                            putDownPosition -= goalOwned.transform.rotation * (goalUser.attachmentPoint.position - goalUser.transform.position);
                        }
                    }

                    // The blend starts from the world pose captured while the item was still on
                    // the bone. Because the item is still parented, this world position is
                    // re-applied every update.
                    transform.position = Vector3.Lerp(startLocation, putDownPosition, putDownLerpBalance);
                    transform.rotation = Quaternion.Slerp(startRotation, targetRotation, putDownLerpBalance);

                    // On completion, detaching with SetParent(false) keeps the local values, so
                    // the exact world pose is set straight afterwards. Any goal is then told the
                    // item is placed.
                    if (stateTimer >= timeToPutDown)
                    {
                        UpdateAttachment(false);
                        transform.position = putDownPosition;
                        transform.rotation = targetRotation;
                        if (goalOwned)
                        {
                            goalOwned.OnUse(goalUser, true);
                        }
                        if (animClipOverrides != null)
                        {
                            animClipOverrides.enabled = false;
                        }
                        nextState = eState.Finish;
                    }
                    break;
                case eState.Finish:
                    // The anchor is cleared here, while currentClient is still set, because it is
                    // cleared on that client.
                    if (anchorHasBeenSet)
                    {
                        SomervilleUtils.SetEntityAnchor(currentClient, null);
                        anchorHasBeenSet = false;
                    }

                    // Turns back on the navigation behaviours that UpdateCarriedState switched off
                    // while carrying.
                    if (entityThatGetsCarried && entityThatGetsCarried.SpawnedStateDrivenBase.navigationInteractionBehaviours != null)
                    {
                        entityThatGetsCarried.SpawnedStateDrivenBase.navigationInteractionBehaviours.enabled = true;
                    }
                    // Restores colliders, and restores rigidbodies unless the goal locks the item.
                    SetPhysicsComponents(true);
                    // Clearing the client leaves Idle waiting for the next grab.
                    currentClient = null;
                    nextState = eState.Idle;
                    break;
            }

            // A transition discards this update's elapsed time, so the new state's timer starts
            // from 0.
            if (nextState != eState.None)
            {
                currentState = nextState;
                stateTimer = 0f;
            }
            else
            {
                stateTimer += elapsed;
            }

            // Runs after the state change, so the entity sync sees the state just entered.
            if (entityThatGetsCarried)
            {
                UpdateCarriedState(elapsed);         
            }
        }

        /// <summary>
        /// Keeps the carried entity passive while it is being handled or carried.
        /// </summary>
        private void UpdateCarriedState(float elapsed)
        {
            bool doingPickUp = (currentState == eState.ReachingForItem || currentState == eState.PickingUpItem || currentState == eState.PuttingDownItem);
            bool itemCarried = (currentState == eState.CarryingItem);

            if (entitySimpleMover)
            {
                // The mover is turned off while the item is carried or being handled.
                entitySimpleMover.FeatureEnabled = !itemCarried && !doingPickUp;
            }

            // On every carrying update: pending navigation is stopped, control is taken from the
            // entity, and the player's animator variables are copied onto it. Root motion is
            // turned off so the parent bone alone drives its position.
            if (entityThatGetsCarried.SpawnedAnimatorInstance && itemCarried)
            {
                if (entityThatGetsCarried.SpawnedStateDrivenBase.navigationInteractionBehaviours != null && entityThatGetsCarried.SpawnedStateDrivenBase.navigationInteractionBehaviours.isActiveAndEnabled)
                {
                    entityThatGetsCarried.SpawnedStateDrivenBase.navigationInteractionBehaviours.KillAllPendingCommands();
                    entityThatGetsCarried.SpawnedStateDrivenBase.navigationInteractionBehaviours.enabled = false;
                }

                entityThatGetsCarried.SpawnedStateDrivenBase.controlMode = StateDrivenCharacterBase.eControlMode.None;
                    
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.currentState.animatorVars.ApplyToAnimator(entityThatGetsCarried.SpawnedAnimatorInstance);
                entityThatGetsCarried.SpawnedAnimatorInstance.applyRootMotion = false;
            }
        }

        /// <summary>
        /// Only yaw survives; pitch and roll are dropped. For example, 300 degrees normalises to
        /// -60, and the default range clamps that to -45.
        /// </summary>
        private void ApplyTargetRotationRestriction(ref Quaternion rotation)
        {
            if (restrictFacingYaw)
            {
                float yawRotation = rotation.eulerAngles.y;
                yawRotation = Utils.NormaliseDegrees180(yawRotation);
                yawRotation = Mathf.Clamp(yawRotation, validFacingYawRange.x, validFacingYawRange.y);
                rotation = Quaternion.AngleAxis(yawRotation, Vector3.up);
            }
        }
        
        /// <summary>
        /// Contact counts only during the carrying state.
        /// </summary>
        public override bool IsUserInContactWithItem()
        {
            return (IsInUse && (currentState == eState.CarryingItem));
        }
        
        public override bool ItemFullyInUse => (IsInUse && (currentState == eState.CarryingItem));

        /// <summary>
        /// Attaching needs both an IK manager and the named bone. If either is missing, nothing is
        /// parented, but the item is still recorded as attached.
        /// </summary>
        public void UpdateAttachment(bool want_attached)
        {
            if (want_attached != is_attached)
            {
                if (want_attached)
                {
                    EntityComponentIKManagerBiped ikManager = IKManager();
                    if (ikManager)
                    {
                        GameObject boneToAttachTo = ikManager.bipedSkeletonInstance.GetBone(carryOnBone, false);
                        if (boneToAttachTo)
                        {
                            // Parents the item to the bone, then replaces its local pose with the
                            // configured carry offset and rotation.
                            transform.SetParent(boneToAttachTo.transform, true);
                            transform.localPosition = carryOnOffset;
                            transform.localRotation = Quaternion.Euler(carryOnEuler);
                        }
                    }
                }
                else
                {
                    // Keeps the local values; PuttingDownItem sets the world pose immediately
                    // after this call.
                    transform.SetParent(originalParent.transform, false);
                }
                is_attached = want_attached;
            }
        }
        
        public override void ShowPotential(EntityBase client)
        {
        }

        /// <summary>
        /// A carry offset transform, when assigned, takes precedence over carryOnOffset.
        /// </summary>
        private Vector3 TargetCarryOffset
        {
            get
            {
                Vector3 targetCarryOffset = carryOnOffset;
                if (carryOffsetTransform)
                {
                    targetCarryOffset = carryOffsetTransform.localPosition;
                }

                return targetCarryOffset;
            }
        }

        /// <summary>
        /// The side rotation is applied first, then the transform's or euler carry rotation.
        /// </summary>
        private Quaternion TargetCarryRotation
        {
            get
            {
                Quaternion rotFacingPlayer = Quaternion.AngleAxis(sideFacingPlayer * -90, Vector3.up);
                if (carryOffsetTransform)
                {
                    return rotFacingPlayer * carryOffsetTransform.localRotation;
                }
                return rotFacingPlayer * Quaternion.Euler(carryOnEuler);
            }
        }

        /// <summary>
        /// Starts from the client's own pose. When a non-Root carry bone is used with no relative
        /// bone, that bone's pose replaces it.
        /// </summary>
        public virtual void CalcCarryPositionDetails(out Vector3 position, out Quaternion rotation)
        {
            Vector3 devicePosition = currentClient.transform.position;
            Quaternion deviceRotation = currentClient.transform.rotation;

            // bind to bone
            if (carryOnBone != BipedSkeletonDefinition.eBone.Root && optionalPositionRelativeToBone == 0)
            {
                GameObject boneMatchTarget = ((interactionController.bipedSkeletonRuntimeInstance) ? interactionController.bipedSkeletonRuntimeInstance.GetBone(carryOnBone, false) : null);
                if (boneMatchTarget)
                {
                    // The offset is added in world space, not rotated by the bone.
                    devicePosition = boneMatchTarget.transform.position + carryOnOffset;
                    deviceRotation = boneMatchTarget.transform.rotation * Quaternion.Euler(carryOnEuler);
                }
            }

            Vector3 movement = Vector3.zero;

            Vector2 movementInput = Vector2.zero;
            // In 2D mode, the aim input is read into movementInput.
            if (currentClient.IsIn2dMode())
            {
                // This needs to override input. We either need to remove all dependencies on input in this code, or work out a way to pass external input into interaction controller in a non hacky way.
                interactionController.GetUserInputAim2D(ref movementInput);
            }

            if (optionalPositionRelativeToBone != 0)
            {
                float animationFacingYaw = interactionController.GetAnimationFacingYaw();
                Quaternion yawRotation = Quaternion.AngleAxis(animationFacingYaw, Vector3.up);
                GameObject boneMatchTarget2 = ((interactionController.bipedSkeletonRuntimeInstance) ? interactionController.bipedSkeletonRuntimeInstance.GetBone(optionalPositionRelativeToBone, false) : null);
                if (boneMatchTarget2)
                {
                    _ = Quaternion.identity;
                }
                else
                {
                    // Reports an error when the relative bone cannot be found on the client's
                    // skeleton.
                    DebugManager.PostError($"{interactionController.name} has no bipedSkeletonRuntimeInstance to carry {name} properly", false);
                }
            }

            Vector2 verticalCarryRange = this.verticalCarryRange * 0.5f * movementInput;

            position = devicePosition;
            rotation = deviceRotation;
        }
    }

}
