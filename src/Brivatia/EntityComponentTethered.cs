/*
 * Keeps a character within a radius of an anchor object and drives the pulling behaviour when they
 * push against it. Each OnUpdate first refreshes the anchor from a TetherToObject if one is held.
 * UpdateAnchored then compares the flat distance and the angles between input, facing and anchor,
 * drags the owner back toward the rim, eases a brake that limits speed, and raises or clears
 * CharacterInPullingState. UpdateState turns that flag into a NotTethered, Tethered, DropRelease
 * cycle that saves and later restores a carried item's bone and offset. Finally
 * UpdateAnimationLayer eases an animator layer weight toward the value UpdateAnchored chose.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    // Used for pulling things behind in DoOurPart
    public class EntityComponentTethered : EntityComponent
    {
        /// <summary>
        /// Looked up among the owner's children in OnOwnerInitialised when left empty; while it is
        /// null OnUpdate returns at once, so neither the tether nor the anim layer is updated.
        /// </summary>
        [Header("State Driven Character References")]
        public StateDrivenCharacterBase stateDrivenCharacterBase = null;

        protected Animator animator;
        protected EntityComponentInteractionController interactionController;

        /// <summary>
        /// Simple carry interaction picked up on entering Tethered; tetheredInteractionItemModified
        /// records whether its bone and offset have been saved and still need restoring.
        /// </summary>
        protected CharacterItemInteractionSimpleCarry tetheredInteractionItem;
        protected bool tetheredInteractionItemModified;
        protected GameObject anchor;

        /// <summary>
        /// While set, its DisableTether, ItemAnchor and CurrentTetherDistance overwrite
        /// anchorEnabled, anchor and anchorRadius every frame, so values passed to the GameObject
        /// SetAnchor overload are replaced.
        /// </summary>
        protected TetherToObject UsingTetherToObject { get; set; }

        protected bool anchorEnabled { get; set; }
        protected float anchorRadius { get; set; }

        /// <summary>
        /// Anchor position moved to the owner's height, and the horizontal vector from owner to
        /// anchor; both keep their last values once the anchor is gone.
        /// </summary>
        protected Vector3 AnchorOnFloorPosition { get; set; }
        protected Vector3 AnchorDirectionFlat { get; set; }
        /// <summary>
        /// Last flat camera aligned input; the Valid flag stays true after the stick is released
        /// until the forward speed drops to zero, so a coasting character still counts as steering.
        /// </summary>
        protected Vector3 IntendedDirectionFlat { get; set; }
        protected bool IntendedDirectionFlatValid { get; set; }

        protected bool IntendedDirectionValid;

        /// <summary>
        /// Seconds spent continuously in the pulling state; with MinimumPullPeriod at zero the
        /// state ends on the first frame no pull is wanted.
        /// </summary>
        float pullingTimer = 0.0f;
        const float MinimumPullPeriod = 0.000f; // in seconds
        public float PullingTimer { get { return pullingTimer; } }
        public bool CharacterInPullingState { get; protected set; }

        // how many second has the tether been pulling agaisnt the player
        private float PushPlayerTimer { get; set; }

        [Header("Animator layer")]
        public string animLayerName;   // set in inspector and we find it here

        // we want to animate a layer based on pulling against the tether. needs some simple spring like effect
        private float animLayerWantedWeight;
        /// <summary>
        /// The x damp time is used while the weight rises toward the wanted value and y while it
        /// falls, through Mathf.SmoothDamp in UpdateAnimationLayer.
        /// </summary>
        [Header("Animator layer damp time - x blending on, y blending off")]
        public Vector2 animLayerDampTime = new Vector2(0.2f, 0.1f);
        private float animLayerWeightVelocity;
        private float animLayerWeight;

        [Header("Animator triggers")]
        public string pullingTriggerName = "trigger_pulling";
        public string exitTriggerName = "interaction_trigger_exit";


        /// <summary>
        /// Any value above zero caps the character's speed through SetSpeedLimit in UpdateAnchored.
        /// </summary>
        private float CurrentTetherBrakeFactor; // how much to brake the player when pulling tether

        private float stateTimer; // how long in current state

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            if (stateDrivenCharacterBase == null)
            {
                stateDrivenCharacterBase = _owner.GetComponentInChildren<StateDrivenCharacterBase>();
            }

            interactionController = _owner.GetComponentInChildren<EntityComponentInteractionController>();
            animator = _owner.GetComponentInChildren<Animator>();

            // Layer index is only looked up when a name is given; otherwise it stays at -1 and
            // UpdateAnimationLayer leaves the animator alone.
            if (!string.IsNullOrEmpty(animLayerName) && animator)
            {
                animLayerIndex = SomervilleUtils.AnimatorGetLayerIndex(animator, animLayerName);
            }
        }

        public override void OnReset()
        {
            base.OnReset();

            // Only the enabled flag and tether object are cleared here; anchor and anchorRadius
            // keep their values until SetAnchor or BreakAnchor changes them.
            anchorEnabled = false;
            UsingTetherToObject = null;
        }

        private int animLayerIndex = -1;


        // we can use a tether to object class to cache the info out, so we can disable it in the world but still
        private void UpdatePotentialTetherLimit()
        {
            if (UsingTetherToObject)
            {
                anchorEnabled = !UsingTetherToObject.DisableTether;
                anchor = UsingTetherToObject.ItemAnchor;
                anchorRadius = UsingTetherToObject.CurrentTetherDistance;
            }

            if (anchor)
            {
                // Flattening to the owner's height makes every later distance check horizontal;
                // e.g. owner at (0,0,0) and anchor at (3,2,4) give floor point (3,0,4) and flat
                // direction (3,0,4) of length 5.
                Vector3 anchorPos = anchor.transform.position;
                anchorPos.y = OwnerPositionTracker.position.y;

                Vector3 anchorDirection = (anchor.transform.position - OwnerPositionTracker.transform.position);
                Vector3 anchorDirectionFlat = new Vector3(anchorDirection.x, 0.0f, anchorDirection.z);

                AnchorOnFloorPosition = anchorPos;
                AnchorDirectionFlat = anchorDirectionFlat;
            }
        }

        private void UpdateAnchored(float elapsed)
        {
            // Reset each frame so the pull and the anim layer only stay on while the checks below
            // pass in this frame.
            bool wantedAnchorMove = false;
            animLayerWantedWeight = 0.0f;

            UpdatePotentialTetherLimit();

            float wantedBrake = 0.0f;
            bool playerTryingToMoveForward = false;

            if (anchorEnabled && anchor)
            {
                Vector3 anchorDirection = AnchorDirectionFlat;
                Vector3 anchorDirectionNorm = anchorDirection.normalized;

                // Index 0 of the input history is read as the current frame's input.
                PlayerCharacterInputState inputHistory = stateDrivenCharacterBase.GetHistoricInput(0);
                IntendedDirectionValid = inputHistory.HasMovementInput();

                if (HelperEditorSettings.ShowTetherDebugInfo)
                {
                    DebugManager.DrawArrow(AnchorOnFloorPosition, AnchorOnFloorPosition - anchorDirectionNorm, Color.red, 0f, true);
                }

                // Fresh input replaces the stored direction; with no input the old direction is
                // kept until the character has stopped.
                if (IntendedDirectionValid)
                {
                    IntendedDirectionFlat = new Vector3(inputHistory.cameraFloorAligned3dMovementX,
                                                        0.0f,
                                                        inputHistory.cameraFloorAligned3dMovementZ);
                    IntendedDirectionFlatValid = true;
                }
                else if (IntendedDirectionFlatValid && stateDrivenCharacterBase.currentForwardSpeed <= 0.0f)
                {
                    // no input so hold it static, but if its stopped moving then cancel it
                    // NOTE: we dont really have a way to deal with braking here when push the other way... but should be a minor thing
                    IntendedDirectionFlatValid = false;
                }


                if (IntendedDirectionFlatValid)  // character is trying to move with stick
                {
                    // Nothing below is tested while the owner is still inside the radius, so no
                    // pull or brake applies there.
                    if (anchorDirection.magnitude >= anchorRadius)
                    {
                        float absAngle = Vector3.SignedAngle(IntendedDirectionFlat, anchorDirectionNorm, Vector3.up);

                        // anim layer 
                        float characterRotSignedAngle = Vector3.SignedAngle(OwnerPositionTracker.forward, anchorDirectionNorm, Vector3.up);
                        // Both angles above 90 degrees means the character faces and steers away
                        // from the anchor; e.g. anchor straight ahead gives about 0 and no pull,
                        // anchor directly behind gives about 180 and a pull.
                        if (Mathf.Abs(characterRotSignedAngle) > 90.0f && Mathf.Abs(absAngle) > 90.0f)
                        {
                            wantedAnchorMove = true;
                            animLayerWantedWeight = 1.0f;
                        }

                        // Set when the input direction differs from the facing by more than 5
                        // degrees; later it keeps the speed influence at 0.1 or more under brake.
                        if (Vector3.Angle(IntendedDirectionFlat, OwnerPositionTracker.forward) > 5.0f)
                        {
                            playerTryingToMoveForward = true;
                        }
                    }

                    if (wantedAnchorMove)
                    {
                        PushPlayerTimer += elapsed;

                        // With anchorRadius 2 the inner point sits 1.9 from the anchor and the
                        // target 2.05, both on the owner's side along the flat anchor direction,
                        // so the owner is held just outside the rim.
                        float tetherRadius = anchorRadius - 0.1f;
                        float tetherTarget = anchorRadius + 0.05f;



                        Vector3 targetPos = anchorDirectionNorm * -(tetherTarget) + AnchorOnFloorPosition;
                        Vector3 tetherPos = (anchorDirectionNorm * -(tetherRadius) + AnchorOnFloorPosition - OwnerPositionTracker.position).normalized;

                        float characterRotSignedAngle = Vector3.SignedAngle(OwnerPositionTracker.forward, -tetherPos, Vector3.up);
                        // Only when facing within 90 degrees of the line running from the inner
                        // point out through the owner is the owner braked and moved; the brake
                        // input is 1 when facing straight along that line and 0.01 at 90 degrees.
                        if (Mathf.Abs(characterRotSignedAngle) < 90.0f)
                        {
                            wantedBrake = Utils.RangeToRange(Mathf.Abs(characterRotSignedAngle), 0, 90, 1, 0.01f);

                            Vector3 posToMove = targetPos - OwnerPositionTracker.position;
                            // Pulled toward the target at 4 units per second; e.g. elapsed 0.02
                            // gives a 0.08 step, and when the target is closer than that the owner
                            // is placed on it directly.
                            float moveSpeed = 4.0f;
                            float moveDist = elapsed * moveSpeed;
                            if (posToMove.magnitude > moveDist)
                            {
                                Vector3 newPos = posToMove.normalized * moveDist + OwnerPositionTracker.position;
                                owner.MoveToNewPosition(newPos);
                            }
                            else
                            {
                                owner.MoveToNewPosition(targetPos);
                            }
                        }
                    }

                }

                if (HelperEditorSettings.ShowTetherDebugInfo)
                {
                     DebugManager.DrawArrow(OwnerPositionTracker.position, anchorDirectionNorm + OwnerPositionTracker.position, wantedAnchorMove ? Color.red : Color.green);
                }
            }

            // if the player is pulling the wrong way then FIGHT!!!
            CurrentTetherBrakeFactor = Utils.ApproachPerFrame(CurrentTetherBrakeFactor, wantedBrake, elapsed * BrakeChangeSpeed);

            // The brake factor is eased toward wantedBrake with a step of elapsed *
            // BrakeChangeSpeed, e.g. 0.08 at 0.02 seconds, so it builds and fades over about a
            // quarter second; the speed influence runs from 2 at no brake to 0 at 0.66.
            if (CurrentTetherBrakeFactor > 0.0f)
            {
                float disableMovementAbovethis = 0.66f;
                float influenceStrength = Utils.RangeToRange(CurrentTetherBrakeFactor, 0, disableMovementAbovethis, 2, 0.0f);
                if (playerTryingToMoveForward)
                {
                    influenceStrength = Mathf.Max(influenceStrength, 0.1f);   // dont let the brakes lock the player from "trying to move" they need to be aware of the brakes though
                }
                // NOTE; for a static frame as this needs to be canceled
                stateDrivenCharacterBase.SetSpeedLimit(true, influenceStrength);
            }

            // PushPlayerTimer thus holds the consecutive seconds of wanted pull and drops to zero
            // on any other frame.
            if (!wantedAnchorMove)
            {
                PushPlayerTimer = 0.0f;
            }


            // DEBUG AREA
            if (HelperEditorSettings.ShowTetherDebugInfo)
            {
                Color color = (anchorEnabled && anchor) ? Color.red : Color.blue;
                DebugManager.DrawCircle(Vector3.up, AnchorOnFloorPosition, anchorRadius, 20, color);
            }


            // The flag is raised the first frame a pull is wanted and, while held, pullingTimer
            // counts up.
            if (wantedAnchorMove && !CharacterInPullingState)
            {
                CharacterInPullingState = true;
            }

            if (CharacterInPullingState)
            {
                if (!wantedAnchorMove && PullingTimer >= MinimumPullPeriod)
                {
                    CharacterInPullingState = false;
                    pullingTimer = 0.0f;
                }
                else
                {
                    pullingTimer += elapsed;
                }
            }

            // UpdateState runs after the flag is settled so its transitions follow this frame's
            // pull.
            UpdateState(elapsed);
        }

        public void UpdateAnimationLayer()
        {
            bool enableTetherAnimation = !HelperEditorSettings.DebugDisableTetherAnimation;

            // An index above zero skips both the unset -1 value and the base layer; with the debug
            // setting on, the weight is forced to 0 instead of damped.
            if (animLayerIndex > 0 && animator)
            {
                float damp = animLayerWantedWeight > animLayerWeight ? animLayerDampTime.x : animLayerDampTime.y;
                animLayerWeight = enableTetherAnimation ? Mathf.SmoothDamp(animLayerWeight, animLayerWantedWeight, ref animLayerWeightVelocity, damp) : 0.0f;
                animator.SetLayerWeight(animLayerIndex, animLayerWeight);
            }
        }


        /// <summary>
        /// Does nothing unless the anchor is enabled; resetting the trigger before setting it
        /// re-fires it on the IK manager's animator, which is read here rather than the cached one.
        /// </summary>
        public void BreakAnchor()
        {
            if (anchorEnabled)
            {
                Animator animator = stateDrivenCharacterBase.ikManager.owningAnimator;
                if (animator != null)
                {
                    SomervilleUtils.AnimatorResetTrigger(animator, "trigger_anchor_release");
                    SomervilleUtils.AnimatorSetTrigger(animator, "trigger_anchor_release");
                }

                UsingTetherToObject = null;
                anchorEnabled = false;
                anchor = null;
                anchorRadius = 0.0f;
                CharacterInPullingState = false;
            }
        }

        /// <summary>
        /// anchorEnabled is only false until the next UpdatePotentialTetherLimit, which sets it
        /// from the tether's DisableTether.
        /// </summary>
        public void SetAnchor(TetherToObject _tetherToObject)
        {
            anchorEnabled = false;
            UsingTetherToObject = _tetherToObject;
        }

        public void SetAnchor(bool active, GameObject _anchor, float radius = 0.0f)
        {
            anchorEnabled = active;
            anchor = _anchor;
            anchorRadius = radius;
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            if (stateDrivenCharacterBase == null)
            {
                return;
            }

            UpdateAnchored(elapsed);

            UpdateAnimationLayer();
        }

        const float BrakeChangeSpeed = 4.0f;
        private const float DisableWalkingAboveThis = 0.66f;   // 0 to 1 range that if this dot product of change is above this then we will disable walking in that direction

        private eState currentState = eState.NotTethered;

        private Vector3 LastValidInput;

        /// <summary>
        /// Runs once per OnUpdate after UpdateAnchored and applies at most one transition per call,
        /// so a full cycle takes at least three frames.
        /// </summary>
        public void UpdateState(float elapsed)
        {
            eState wantedState = eState.None;

            // input state
            switch (currentState)
            {
                case eState.NotTethered:
                    if (CharacterInPullingState)
                        wantedState = eState.Tethered;
                    break;
                case eState.Tethered:
                    if (!CharacterInPullingState)
                        wantedState = eState.DropRelease;
                    break;
                // DropRelease lasts one frame: the next call always moves to NotTethered, and
                // entering NotTethered restores the item.
                case eState.DropRelease:
                    wantedState = eState.NotTethered;
                    break;
            }

            switch (wantedState)
            {
                // None means no transition this frame, so only stateTimer advances and
                // currentState is left unchanged.
                case eState.None:
                    stateTimer += elapsed;

                    break;
                case eState.NotTethered:
                    ModifyInteration(true);
                    break;
                case eState.Tethered:
                    // The item is searched for before the save so ModifyInteration acts on the
                    // interaction current at the moment of tethering.
                    FindTetherInteraction();
                    ModifyInteration(false);
                    break;
                default:
                    break;

            }



            if (wantedState != eState.None) // only report change/logic on a new state
            {
                currentState = wantedState;
                stateTimer = 0;
            }
        }

        /// <summary>
        /// An empty interaction list keeps the previous item; otherwise the last entry decides,
        /// giving null when it is not a simple carry.
        /// </summary>
        private void FindTetherInteraction()
        {
            if (interactionController)
            {
                List<CharacterItemInteractionBase> interactions = interactionController.GetAllCurrentInteractions();

                // there might be more than one... but jsut always keep or find the last one
                for (int i = 0; i < interactions.Count; i++)
                {
                    CharacterItemInteractionSimpleCarry it = (interactions[i] as CharacterItemInteractionSimpleCarry);
                    tetheredInteractionItem = it;
                }
            }
        }

        private BipedSkeletonDefinition.eBone saveBone;
        private Vector3 saveOffset;

        private void ModifyInteration(bool release)
        {
            if (!tetheredInteractionItem)
            {
                return;
            }
            else if (!release)
            {
                // Saved only once per tether, so repeated entries do not overwrite the values that
                // will be restored.
                if (!tetheredInteractionItemModified)
                {
                    tetheredInteractionItemModified = true;
                    saveBone = tetheredInteractionItem.optionalPositionRelativeToBone;
                    saveOffset = tetheredInteractionItem.carryOnOffset;
                }
            }
            else if (tetheredInteractionItemModified)
            {
                // Restores the saved bone and offset once and clears the flag so a later release
                // does nothing.
                tetheredInteractionItemModified = false;
                tetheredInteractionItem.optionalPositionRelativeToBone = saveBone;
                tetheredInteractionItem.carryOnOffset = saveOffset;
            }
        }

        public override bool GetDebug(out string text)
        {
            // Text is only produced for Tethered and DropRelease, the states where a pull is or
            // just was active.
            if (currentState != eState.None && currentState != eState.NotTethered)
            {
                text = string.Format("Tether: {0} {1}s {2}", currentState.ToString(), pullingTimer, tetheredInteractionItem ? tetheredInteractionItem.name : "");
                return true;
            }
            else
            {
                text = "";
                return false;
            }
        }

        /// <summary>
        /// None is not a resting state; UpdateState uses it to mean that no change is wanted.
        /// </summary>
        public enum eState
        {
            None = 0,
            NotTethered = 1,
            Tethered = 2,
            DropRelease = 3,
        }
    }
}
