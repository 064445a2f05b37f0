/*
 * Lets a character grab an object, drag it along the ground and steer an aim pivot, through a
 * state machine stepped once per OnUpdate. Idle moves to ReachingForItem once a client is
 * assigned; there the IK weight ramps up before DraggingItem. A 180 turn detours through Doing180
 * back to reaching. Losing the required input ends through PuttingDownItem, or straight through
 * Finish while reaching, which restores physics and clears the client. After each step OnUpdate
 * feeds the chosen IK pose from the pose parent. Stick yaw moves and turns the object, and stick
 * pitch drives aimValue, which is also the transmitter value.
 */
using System.Collections.Generic;
using Obi;
using UnityEngine;

namespace brivatia
{
public class CharacterItemDragAndAim : CharacterItemInteractionBase {
    enum eState {
        None,
        Idle,
        ReachingForItem,
        DraggingItem,
        Doing180,
        PuttingDownItem,
        Finish,
        
    }

    eState currentState = eState.Idle;

    [Header("Current Drag Yaw")]
    public float currentDragYaw;
    
    [Header("When are we facing the reverse direction?")]
    public float reverseRelativeYaw = -90f;
    
    [Header("Set IKPoses here")]
    public IKPoseBase dragPose;
    public IKPoseBase reverseDragPose;

    public Transform poseTransformParent;

    BipedSkeletonDefinition.eBone dragBone = BipedSkeletonDefinition.eBone.Root;

    public float timeToReachOut = 0.05f;
    
    public float dragAcceleration = 1f;
    public float dragDeceleration = 2f;
    
    public float maxDragSpeed = 1f;
    
    public float rotationRate = 360f;

    public float maxDragLeanAngleToApply = 5f;
    public float leanRate = 5f;
    public float leanRateBackToRest = 45f;
    
    [Header("To restrict drag for left/right use 180")]
    public float snapDragAngle;
    public float snapDragOffsetAngle;
    
    [Header("Any colliders/rigidbodies need turning off when we pick item up?")]
    public bool disableCollidersDuringInteraction = true;
    public bool disableRigidBodyDuringInteraction = true;
    
    public bool disable180DuringDrag = true;
    
    [Header("To apply some rotation whilst being dragged set these")]
    public Transform dragLeanRotationParent;
    
    Transform originalParent;
    
    [Header("Rotation")]
    public Transform aimPivot;

    public bool drawRotation;
    public Vector3 startForward = Vector3.forward;
    public Vector3 endForward = Vector3.up;
    
    List<IKPoseBase> posesNESW = new List<IKPoseBase>();

    public float rotationSpeed = 1f;

    [Range(0f,1f)]
    public float stickDeadZone = 0.2f;
    
    public bool setCharactersYawFromDrag = true;

    RestrictToPath restrictToPath;
    
    /// <summary>
    /// Running is blocked for the whole interaction, whatever the state.
    /// </summary>
    public override bool IsActionAllowed(PlayerStatus.ePlayerAction action) {
        if (action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside || action == PlayerStatus.ePlayerAction.RunWhenOutside) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Ramps from 0 to 1 over the first second of continuous dragging; for example, timeDragging
    /// 0.25 gives 0.25, and anything from 1 second on gives 1.
    /// </summary>
    float TimeHeldScaler() {
        float holdScaler = 1f;
        if (timeDragging >= holdScaler) {
            return 1f;
        }
        return timeDragging / holdScaler;
    }
    
    bool is_attached;

    public override bool IsAvailableForUse() {
        return currentState == eState.Idle;
    }

    /// <summary>
    /// Counts as in use while in any non-idle state, and also while a client is assigned in Idle
    /// before the next update moves it on.
    /// </summary>
    public override bool IsInUse => currentState != eState.Idle || currentClient;

    EntityComponentIKManagerBiped IKManager() {
        if (!currentClient) {
            return null;
        }
        return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
    }

    /// <summary>
    /// Passing false disables colliders and makes rigidbodies kinematic, each only when its flag is
    /// set; true reverses both.
    /// </summary>
    protected void SetPhysicsComponents(bool active) {
        if (disableCollidersDuringInteraction) {
            foreach (Collider c in colliders) {
                c.enabled = active;
            }
        }
        if (disableRigidBodyDuringInteraction) {
            foreach (Rigidbody r in rigidbodies) {
                r.isKinematic = !active;
            }
        }
    }
    
    public override bool IsIKActive() {
        // UpdateState resets the weight to 0 every frame and raises it only in the reaching,
        // dragging and putting-down states, so IK is inactive in Idle, Doing180 and Finish.
        return IsInUse && currentIKWeight > 0f;
    }

    public override float GetTransmitterData() {
        return aimValue;
    }

    public override void DoValidate() {
        base.DoValidate();

        List<IKPoseBase> allPoses = new List<IKPoseBase>();
        
        IKToolPreviewable.HelperTryAddPose(allPoses, dragPose);
        IKToolPreviewable.HelperTryAddPose(allPoses, reverseDragPose);
        
        IKToolPreviewable.MakePreviewable(gameObject, allPoses.ToArray(), null);
    }
    
    public override void OnStart() {
        base.OnStart();
        // Index 0 is always dragPose; originalGrabSideIndex chooses from this list.
        posesNESW = new List<IKPoseBase>();
        
        posesNESW.Add(dragPose);
        restrictToPath = GetComponent<RestrictToPath>();
    }

    Quaternion OriginalGrabRotation {
        // Gives identity when a pose exists at originalGrabSideIndex, otherwise the yaw rotation
        // stored in originalGrabRotation.
        get {
            if (posesNESW[originalGrabSideIndex] != null) {
                return Quaternion.identity;
            }

            return originalGrabRotation;
        }
    }
    public override void OnUpdate(float elapsed) {
        base.OnUpdate(elapsed);
        
        // The state runs first so that currentPose and currentIKWeight are up to date before the
        // pose is fed.
        UpdateState(elapsed);

        if (entityComponentIKManager && IsIKActive() && currentPose) {
            Transform useTransform = poseTransformParent ? poseTransformParent : transform;

            Vector3 useSourcePos = useTransform.position;
            Quaternion useSourceRot = useTransform.rotation;

            // The grab rotation is pre-applied only for a nonzero grab yaw; at 0 the source
            // rotation passes through unchanged.
            if (originalGrabYaw != 0f) {
                useSourceRot = OriginalGrabRotation * useSourceRot;
            }
            
            currentPose.SetData(entityComponentIKManager.bipedIKManager, useSourcePos, useSourceRot, 1f);
        }
    }

    public override bool Is180Allowed => disable180DuringDrag == false;
    
    int originalGrabSideIndex;
    float originalGrabYaw;
    Quaternion originalGrabRotation;

    /// <summary>
    /// Seconds spent in the current state, zeroed on each transition.
    /// </summary>
    float stateTimer;
    float currentIKWeight;

    float currentDragSpeed;
    float secondaryRotationYaw;
    float _secondaryRotationSpeedVelocity;
    float timeDragging;
    /// <summary>
    /// Pitch blend in 0..1 between startForward and endForward, also reported by
    /// GetTransmitterData.
    /// </summary>
    float aimValue;
    bool hasPrimaryInput;
    float primaryYaw;

    IKPoseBase currentPose;

    float GetDragYaw(float yaw) {
        // The snap is done in world terms: the object's yaw plus snapDragOffsetAngle is added
        // before Utils.Snap and removed after, so the allowed directions stay fixed relative to
        // the object rather than to the raw input.
        if (snapDragAngle != 0f) {
            float localYaw = transform.eulerAngles.y + snapDragOffsetAngle;
            return Utils.Snap((yaw + localYaw), snapDragAngle) - localYaw;
        }

        return yaw;
    }
    void UpdateState(float elapsed) {

        currentIKWeight = 0f;
        
        eState nextState = eState.None;

        // The pose defaults to dragPose each frame and is then overridden by the side pose or the
        // reverse pose.
        currentPose = dragPose;
        if (originalGrabSideIndex != 0 && posesNESW[originalGrabSideIndex]) {
            currentPose = posesNESW[originalGrabSideIndex];
        }
        Quaternion dragLeanRotation = Quaternion.identity;
        float leanRateToUse = leanRateBackToRest;

        if (currentClient) {
            hasPrimaryInput = interactionController.GetUserInputPrimaryRotationAngle(ref primaryYaw);
            
            float relativeYaw = Vector3.SignedAngle(transform.forward, currentClient.PositionTracker.forward, Vector3.up);
            relativeYaw = GetDragYaw(relativeYaw);

            if (reverseDragPose) {
                // Picks the reverse pose when the client's yaw relative to the object is within 90
                // degrees of reverseRelativeYaw; for example, with -90, a relative yaw of -150 (60
                // away) selects it, while 10 (100 away) does not.
                if (Mathf.Abs(Mathf.DeltaAngle(relativeYaw, reverseRelativeYaw)) < 90) {
                    currentPose = reverseDragPose;
                }
            }
        }
        
        originalGrabRotation = Quaternion.AngleAxis(originalGrabYaw, Vector3.up);

        switch (currentState) {
            case eState.Idle:
                if (currentClient != null) {
                    
                    // Grabbing resets the grab yaw, turns off physics and starts the drag heading
                    // at the object's current yaw, so dragging begins from its present facing.
                    originalGrabYaw = 0;
                    originalGrabRotation = Quaternion.AngleAxis(originalGrabYaw, Vector3.up);
                    
                    SetPhysicsComponents(false);
                    currentDragSpeed = 0f;
                    
                    currentDragYaw = transform.rotation.eulerAngles.y; 

                    timeDragging = 0f;
                    
                    nextState = eState.ReachingForItem;
                }
                break;
            
            case eState.ReachingForItem:
                // The weight grows with time in the state; with timeToReachOut 0.05, a stateTimer
                // of 0.025 gives 0.5.
                currentIKWeight = Mathf.Clamp(stateTimer / timeToReachOut, 0f, 1f);
                if (HasRequiredInput(currentClient) == false) {
                    nextState = eState.Finish;
                } else if (stateTimer >= timeToReachOut) {
                    secondaryRotationYaw = transform.eulerAngles.y;
                    _secondaryRotationSpeedVelocity = 0;
                    nextState = eState.DraggingItem;
                }
                break;
            
            case eState.DraggingItem:
                if (interactionController.IsDoing180()) {
                    nextState = eState.Doing180;
                } else {
                    nextState = UpdateDragItem(elapsed, ref dragLeanRotation, ref leanRateToUse);
                }
                    
                break;
            
            case eState.Doing180:
                // Once the turn ends, the state goes back to reaching, which replays the IK ramp
                // before dragging resumes.
                if (interactionController.IsDoing180() == false) {
                    nextState = eState.ReachingForItem;
                }
                break;
            
            case eState.PuttingDownItem:
                // Lasts a single frame at full weight, detaches, then hands over to Finish.
                currentIKWeight = 1f;
                UpdateAttachment(false);
                
                nextState = eState.Finish;
                break;
            
            case eState.Finish:
                // Physics is restored before the client is cleared; Idle then waits for a new
                // client.
                SetPhysicsComponents(true);
                
                currentClient = null;
                nextState = eState.Idle;
                break;
        }
        
        // None means "stay in this state". A transition zeroes stateTimer, so the new state starts
        // counting from the next frame.
        if (nextState != eState.None) {
            currentState = nextState;
            stateTimer = 0f;
        } else {
            stateTimer += elapsed;
        }

        if (currentState == eState.ReachingForItem || currentState == eState.DraggingItem) {
            // Drag time builds only while there is stick input or AI control, and any gap resets
            // it.
            if (hasPrimaryInput || interactionController.IsUnderAIControl) {
                timeDragging += elapsed;
            } else {
                timeDragging = 0f;
            }
        }

        if (dragLeanRotationParent) {
            // The lean eases toward this frame's target: the drag lean at leanRate while moving,
            // otherwise identity at leanRateBackToRest.
            dragLeanRotationParent.localRotation = Quaternion.RotateTowards(dragLeanRotationParent.localRotation, dragLeanRotation, elapsed * leanRateToUse);
        }
    }
    
    public void UpdateAttachment(bool want_attached) {
        // is_attached makes repeated calls with the same value do nothing. Attaching remembers the
        // current parent and keeps the world pose under the dragBone; detaching restores that
        // parent.
        if (want_attached != is_attached) {
            if (want_attached) {
                originalParent = transform.parent;
                
                EntityComponentIKManagerBiped ecikmb = IKManager();
                if (ecikmb) {
                    GameObject to = ecikmb.bipedSkeletonInstance.GetBone(dragBone,false);
                    if (to) {
                        transform.SetParent(to.transform, true);
                    }
                }
            } else {
                transform.SetParent(originalParent);
            }

            is_attached = want_attached;
        }
    }

    eState UpdateDragItem(float elapsed, ref Quaternion drag_lean_rotation, ref float lean_rate) {
        eState nextState = eState.None;
        currentIKWeight = 1f;
        float desired_drag_speed = 0f;
        // With stickDeadZone 0.2 this is 0.8*45+45 = 81 degrees, so the yaw and pitch sectors
        // overlap. For example, primaryYaw 45 is 45 from both 90 and 0, so it counts as both. With
        // a dead zone of 1 the width is 45, and an exact diagonal counts as neither because the
        // test is strict.
        float usableDeadzoneYaw = ((1 - stickDeadZone) * 45f) + 45f;
        bool hasYawInput = Mathf.Abs(Mathf.DeltaAngle(primaryYaw, 90)) < usableDeadzoneYaw ||
                           Mathf.Abs(Mathf.DeltaAngle(primaryYaw, -90)) < usableDeadzoneYaw;
        
        bool hasPitchInput = Mathf.Abs(Mathf.DeltaAngle(primaryYaw, 0)) < usableDeadzoneYaw ||
                             Mathf.Abs(Mathf.DeltaAngle(primaryYaw, 180)) < usableDeadzoneYaw;

        if (hasPrimaryInput) {
            if (hasYawInput) {
                float target_drag_yaw = GetDragYaw(primaryYaw);
                // The gap is measured before turning, and speed is requested only when the heading
                // is already within 45 degrees of the target. With rotationRate 360, a 90 degree
                // turn takes 0.25 seconds, and movement starts once about half of it is done.
                float delta_yaw = Mathf.DeltaAngle(currentDragYaw, target_drag_yaw);
                currentDragYaw = Mathf.MoveTowardsAngle(currentDragYaw, target_drag_yaw, elapsed * rotationRate);
                if (Mathf.Abs(delta_yaw) < 45f) {
                    desired_drag_speed = maxDragSpeed;
                }
            }

            if (hasPitchInput) {
                // Stick angle 0 gives +1, 180 gives -1 and 90 gives 0, so pushing one way raises
                // aimValue and the other way lowers it, at rotationSpeed per second, clamped to
                // 0..1.
                float _add = -(Mathf.Abs(primaryYaw) / 90f - 1f);
                aimValue += _add * rotationSpeed * elapsed;
                aimValue = Mathf.Clamp01(aimValue);
                aimPivot.localRotation =
                    Quaternion.Lerp(Quaternion.LookRotation(startForward), Quaternion.LookRotation(endForward), aimValue);
            }
        }

        // Speed rises at dragAcceleration and falls at dragDeceleration, both per second.
        currentDragSpeed = Mathf.MoveTowards(currentDragSpeed, desired_drag_speed, currentDragSpeed < desired_drag_speed ? elapsed * dragAcceleration : elapsed * dragDeceleration);

        if (currentDragSpeed > 0f) {
            Quaternion drag_yaw_rotation = Quaternion.AngleAxis(currentDragYaw, Vector3.up); 
            Vector3 drag_direction = drag_yaw_rotation * Vector3.forward;
            transform.position += drag_direction * (currentDragSpeed * elapsed);
            if (setCharactersYawFromDrag) {
                // The character is turned to face the drag heading only while the object is
                // actually moving.
                currentClient.PositionTracker.rotation = drag_yaw_rotation;
            }
        }

        if (currentDragSpeed > 0f) {
            // The drag heading relative to the object is passed through Utils.Snap with 90 and
            // turned a further 90 degrees, giving the axis the object tips around by
            // maxDragLeanAngleToApply.
            float lean_yaw = Utils.Snap(currentDragYaw - transform.eulerAngles.y, 90) + 90;

            Vector3 lean_axis = Quaternion.AngleAxis(lean_yaw, Vector3.up) * Vector3.forward;
            drag_lean_rotation = Quaternion.AngleAxis(maxDragLeanAngleToApply, lean_axis);
            lean_rate = leanRate;
        }

        if (restrictToPath) {
            bool changed_direction;
            bool gone_off_path;
            // Runs the path restriction after this frame's move.
            restrictToPath.DoManualUpdate(out changed_direction, out gone_off_path);
        }

        Quaternion drag_pathed_rotation = OriginalGrabRotation * currentPose.transform.rotation;
        Vector3 target_pos = currentPose.transform.position;

        // The character is pulled toward the pose's position at up to 1 unit per second, since
        // elapsed is the maximum step.
        currentClient.PositionTracker.position =
            Vector3.MoveTowards(currentClient.PositionTracker.position,
                target_pos, elapsed);

        // Releasing the required input ends the drag through PuttingDownItem.
        if (HasRequiredInput(currentClient) == false) {
            nextState = eState.PuttingDownItem;
        }

        return nextState;
    }
}
}
