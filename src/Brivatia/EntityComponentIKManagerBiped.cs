/*
 * Drives a biped character's IK and animation-layer behaviour each frame. In late update it
 * records the pre-IK pose, eases an aim IK weight, runs a look-at pipeline and sets hand-holding
 * IK between two entities; then the biped IK manager solves and animator layer weights step toward
 * their stored targets. Look requests are buffered as a pending target and only swapped in at the
 * start of the look update, so the previous focus can serve as the start of an interpolation. An
 * eLookMode state machine advances a progress value whose eased form blends the focus point
 * between a rest position, the previous focus and the current target, clamped to a yaw limit, and
 * the result feeds animator parameters, head and neck bones and the LookAtIK solver.
 * OnOwnerInitialised must run before any per-frame call, because it caches layer indices and
 * weights, builds the IK chains and resets the look.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;
using UnityEngine.Serialization;
using Brivatia;
using RootMotion.FinalIK;

namespace brivatia
{
    /// <summary>
    /// Reads owningAnimator, bipedSkeletonInstance, owner and the look-sensor helpers without
    /// assigning them, so every per-frame method assumes the base initialisation inside
    /// OnOwnerInitialised has already happened.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class EntityComponentIKManagerBiped : EntityComponentIKManagerBase
    {
        #region Variables

        #region Inspector

        /// <summary>
        /// Required: OnUpdate calls into it without a null check, and aim IK is always reached
        /// through its aimIK field.
        /// </summary>
        [Header("IK Components")]
        public BipedIKManager bipedIKManager;
        /// <summary>
        /// Optional: when unassigned, OnLateUpdate skips the whole look pipeline and no head or
        /// neck transforms are cached. When assigned but disabled, focus, animator parameters and
        /// head look still update, but the solver weight and target are not written.
        /// </summary>
        public LookAtIK lookAtIK;

        /// <summary>
        /// if we are not looking at anything we want to look somewhere in the unity world rather than continue as 
        /// we were and this fixes it to a position
        /// </summary>
        [FormerlySerializedAs("lookAtTargetObject")]
        public GameObject lookRestPositionObject;

        //LookAtIK requires a hard-coded and ordered list of bones. this allows to set that list in editor
        public List<BipedSkeletonDefinition.eBone> lookIKBoneHierarchy;

        /// <summary>
        /// Shared 0..1 progress value: it counts up in StartingToLook and LookFromOneToAnother,
        /// counts down in RelaxingLook, and is reset to 0 whenever a between-targets transition
        /// starts.
        /// </summary>
        private float lookProgress = 0f;
        /// <summary>
        /// Raw look amount written by the state machine each frame: 0 when not looking, 1 while
        /// looking or switching targets, and equal to lookProgress while starting or relaxing.
        /// </summary>
        private float currentLookAmount = 0f;

        // A soft spring smoothed version of the lookup amount used when we release the look,
        // to continue some look even after we have stopped looking for a little while
        private float smoothedCurrentLookAmount = 0f;
        /// <summary>
        /// SmoothDamp velocity state shared by every look mode, so a mode change carries the
        /// spring's momentum instead of restarting it.
        /// </summary>
        private float smoothedCurrentLookVelocity = 0f;
        
        /// <summary>
        /// Last applied head and neck local rotations; UpdateHeadLook moves them at most 10 degrees
        /// per call toward the new pose and re-syncs them from the animated pose whenever look is
        /// off.
        /// </summary>
        Quaternion prevHeadDirection = Quaternion.identity;
        Quaternion prevNeckDirection = Quaternion.identity;

        private Vector3 currentLookFocusPosition; // the current look focus either look target or rest position
        /// <summary>
        /// Target's world position, refreshed only while a target object exists, so after release
        /// it keeps the last point as the end of the relaxation blend.
        /// </summary>
        private Vector3 lookTargetPosition;
        /// <summary>
        /// Start point for the between-targets slerp, captured from the current focus when the
        /// target object changes and tracked to the focus every frame while not looking.
        /// </summary>
        private Vector3 previousLookTargetPosition;

        /// <summary>
        /// Current state; changed by UpdateLookStateMachine and also forced to RelaxingLook when
        /// the yaw clamp is exceeded.
        /// </summary>
        private eLookMode lookMode = eLookMode.NotLooking;

        /// <summary>
        /// Object looked at before the last change; Looking only starts a between-targets
        /// transition when this is non-null and differs from the new target.
        /// </summary>
        GameObject previousLookTargetObject = null;
        GameObject lookTargetObject = null;

        /// <summary>
        /// Cleared to null at the end of every UpdateLookTarget, so a look must be requested every
        /// frame to be held; one frame without a request releases the target.
        /// </summary>
        GameObject pendingLookTargetObject = null;
        /// <summary>
        /// Amount supplied with the last request; it resets to 1 on a frame with no target, so a
        /// later request without an explicit amount looks fully.
        /// </summary>
        private float pendingLookAmount = 1f;
        /// <summary>
        /// Latched from pendingLookAmount only while a target exists; it caps the solver weight
        /// through Mathf.Min in UpdateLookIKSolver, including while relaxing after release.
        /// </summary>
        private float requestedLookAmount = 1f;

        /// <summary>
        /// True only for the frame in which lookTargetObject changed; the state machine reads it to
        /// start between-targets transitions.
        /// </summary>
        bool changedLookTargetObjectThisFrame = false;

        /// <summary>
        /// Weight the aim IK solver is moved toward in UpdateAim.
        /// </summary>
        private float desiredAim;

        /// <summary>
        /// One target weight per animator layer, indexed by layer index and seeded with the weights
        /// present at initialisation; OnLateUpdate moves the real weights toward these values.
        /// </summary>
        private List<float> layerTargets = new List<float>();
        /// <summary>
        /// Rate passed to the layer stepping as elapsed * speed; at an elapsed of 0.016 the step
        /// value is 0.064.
        /// </summary>
        private float layerWeightSpeed = 4f;
        /// <summary>
        /// Indices of layers named in ignoredLayers; their weights are never moved by the per-frame
        /// layer loop.
        /// </summary>
        private List<int> ignoreLayerIndices = new List<int>();

        [Header("Add layer names here that shouldn't be touched by the IK Manager")]
        public List<string> ignoredLayers;

        [Header("Layer name for animation look ats")]
        public string lookAtLayerName;

        /// <summary>
        /// -1 when no layer matches or when the animator lacks either POI parameter; callers
        /// require a value above 0, so layer 0 is never driven as a look layer.
        /// </summary>
        private int lookAtLayerIndex;
        public string lookAtHeadLayerName;
        /// <summary>
        /// Same rules as lookAtLayerIndex; it is only written when lookAtLayerIndex is also valid.
        /// </summary>
        private int lookAtHeadLayerIndex = -1;

        /// <summary>
        /// May be null; IsIKDisabled checks it before asking whether a timeline wants IK off.
        /// </summary>
        private EntityComponentTimelineUser timelineUser;

        // POI parameters for animation ---
        public string poiYawParamName = "poi_facing_yaw";
        /// <summary>
        /// Animator float receiving the smoothed pitch, in normalised units where straight up is
        /// 0.5.
        /// </summary>
        public string poiPitchParamName = "poi_facing_pitch";
        /// <summary>
        /// smoothTime given to Mathf.SmoothDamp when easing the yaw and pitch sent to the animator.
        /// </summary>
        public float poiParamDampTime = 0.2f;
        /// <summary>
        /// SmoothDamp velocity state for pitch and yaw; UpdateLookAnimLookAim overwrites them
        /// directly with measured rates.
        /// </summary>
        public float velocityPitch;
        public float velocityYaw;
        //
        private StateDrivenCharacterBase stateDrivenCharacterBase;

        [Header("KF Arm override Layers")]
        public string leftArmOverrideLayerName = "left_arm_override";
        /// <summary>
        /// Filled from Animator.GetLayerIndex in initialisation, which gives -1 when the named
        /// layer does not exist.
        /// </summary>
        public int leftArmOverrideLayerIndex = -1;
        public string rightArmOverrideLayerName = "right_arm_override";
        public int rightArmOverrideLayerIndex = -1;

        [Header("KF Handholding override Layers")]
        public string handHoldingLayerName = "hand_holding";
        /// <summary>
        /// Only used when above 0; it is found by name in the initialisation layer scan.
        /// </summary>
        private int handHoldingLayerIndex = -1;
        /// <summary>
        /// Hand-holding IK is only applied while the two entities' world positions are closer than
        /// this, compared as squared distances.
        /// </summary>
        public float maxDistance = 1.5f;

        /// <summary>
        /// Animator parameters that receive the follower angle (divided by 180) and distance; each
        /// is written only if that animator has the parameter.
        /// </summary>
        public string followerAngleParamName = "follower_angle";
        public string followerDistanceParamName = "follower_distance";

        /// <summary>
        /// Recomputed per hand-holding pair: the angle is in degrees and the distance is in world
        /// units between entity positions.
        /// </summary>
        float followerAngle = 0f;
        float followerDistance = 0f;

        /// <summary>
        /// Slot 0 is the partner linked to this entity's left hand, slot 1 the partner linked to
        /// its right hand; the arrays are not cross-checked, so both entities must set matching
        /// slots.
        /// </summary>
        EntityBase[] handHoldingTargetsLR = new EntityBase[2];

        /// <summary>
        /// Cached only when lookAtIK is assigned; UpdateHeadLook does nothing while either is null.
        /// </summary>
        private Transform headTransform = null;
        private Transform neckTransform = null;
        private float slerpTime = 0f;
        
        /// <summary>
        /// Midpoint of the two pre-IK hand bones raised by 0.05; if either bone lookup fails it
        /// keeps the previous frame's value.
        /// </summary>
        Vector3 currentHandHoldPosition = Vector3.zero;
        
        /// <summary>
        /// Optional; when set, its local rotation is applied on top of the entity's world rotation
        /// for the matching hand target.
        /// </summary>
        [Header("Hand Holding Orientations")]
        public Transform leftHandRotationOffset = null;
        public Transform rightHandRotationOffset = null;
        
        /// <summary>
        /// When true, every evaluated* property below uses the override values copied from a POI
        /// instead of the inspector settings.
        /// </summary>
        public bool overrideLookActivationPeriods { get; set; } = false;
        public float overrideLookActivatePeriod {get; set;}
        public EaseTypes overrideLookActivateEase {get; set;}
        public float overrideLookBetweenPeriod {get; set;}
        public EaseTypes overrideLookBetweenEase {get; set;}
        public float overrideLookDeactivatePeriod {get; set;}
        public EaseTypes overrideLookDeactivateEase {get; set;}
        
        /// <summary>
        /// Read as a divisor in the state machine, so a zero period would produce an infinite or
        /// NaN progress step.
        /// </summary>
        public float evaluatedLookActivatePeriod => overrideLookActivationPeriods ? overrideLookActivatePeriod : lookActivatePeriod;
        public float evaluatedLookBetweenPeriod => overrideLookActivationPeriods ? overrideLookBetweenPeriod : lookBetweenPeriod;
        public float evaluatedLookDeactivatePeriod => overrideLookActivationPeriods ? overrideLookDeactivatePeriod : lookDeactivatePeriod;
        public EaseTypes evaluatedLookActivateEase => overrideLookActivationPeriods ? overrideLookActivateEase : lookActivateEase;
        public EaseTypes evaluatedLookBetweenEase => overrideLookActivationPeriods ? overrideLookBetweenEase : lookBetweenEase;
        public EaseTypes evaluatedLookDeactivateEase => overrideLookActivationPeriods ? overrideLookDeactivateEase : lookDeactivateEase;
        /// <summary>
        /// Relaxing uses the deactivate ease, between-targets uses the between ease, and every
        /// other mode, including NotLooking, uses the activate ease. The chosen ease shapes both
        /// the focus interpolation and the look amount.
        /// </summary>
        public EaseTypes currentEvaluatedEase =>
            lookMode switch
            {
                eLookMode.RelaxingLook => evaluatedLookDeactivateEase,
                eLookMode.LookFromOneToAnother => evaluatedLookBetweenEase,
                _ => evaluatedLookActivateEase
            };
        
        /// <summary>
        /// Normalised look angles: yaw is degrees divided by 180 (-1..1) and pitch is asin divided
        /// by pi (-0.5..0.5), smoothed before being sent to the animator.
        /// </summary>
        public float currentLookYaw { get; set; } = 0f;
        public float currentLookPitch { get; set; } = 0f;

        /// <summary>
        /// False when no StateDrivenCharacterBase was found; when true, UpdateTargetPosition snaps
        /// the look back to the rest position.
        /// </summary>
        private bool isCharacterDoing180 => stateDrivenCharacterBase && stateDrivenCharacterBase.IsPendingRootMotionYaw;
        
        /// <summary>
        /// Input axes read in UpdateAim as the x and z of a stick vector.
        /// </summary>
        public InputControllerSomerville.eControlType horizontalControl = InputControllerSomerville.eControlType.SecondaryHorizontal;
        public InputControllerSomerville.eControlType verticalControl = InputControllerSomerville.eControlType.SecondaryVertical;

        [Header("Aim Controls")]
        public float aimOnOffRate = 1f;
        public string parameterAimInputX = "aim_input_x";
        public string parameterAimInputY = "aim_input_y";

        [Header("Look Details")]
        public BipedSkeletonDefinition.eBone lookSensorBonePosition = BipedSkeletonDefinition.eBone.Head;

        // If we satrt to look at something then we take this many seconds
        //  to track towards the upcoming look target
        public float lookActivatePeriod = 1.0f;
        /// <summary>
        /// Ease applied while starting to look, and in every mode that is neither relaxing nor
        /// between targets.
        /// </summary>
        public EaseTypes lookActivateEase = EaseTypes.OutCubic;

        // When we switch quickly between one look target and another, this is
        // the time to move form one to another
        public float lookBetweenPeriod = 0.5f;
        /// <summary>
        /// Ease applied to the between-targets slerp while lookMode is LookFromOneToAnother.
        /// </summary>
        public EaseTypes lookBetweenEase = EaseTypes.InOutCubic;

        // When the lookTarget object becomes null we start to relax look target to the
        // lookRestPositionObject, this controls how fast we do that
        public float lookDeactivatePeriod = 0.25f;
        /// <summary>
        /// Ease applied while relaxing back toward the rest position.
        /// </summary>
        public EaseTypes lookDeactivateEase = EaseTypes.OutCubic;

        /// <summary>
        /// Only used by UpdateLookAnimLookAim: the angle is added to the normalised pitch, so 30
        /// degrees adds 30/180, about 0.167.
        /// </summary>
        [InspectorNote("When looking at things, the direction the character looks naturally and the direction between the head and the focus can be offset. This angle corrects that offset - use if the character doesn't look up enough or down enough when focusing on things.")]
        [Range(-60.0f, 60.0f)]
        public float lookPitchOffsetAngle = 30.0f;

        [Header("Look - How fast player turns head between look targets")]
        [Min(0)] public float lookTurnHeadRate = 180.0f;

        // The system can be in two states either looking at something, in which case we
        // use this as the maximum look angle, or looking between something, in which
        // case we use this as the maximum angle between
        [Header("Look - If new target is within this look angle then we will lerp the look towards new target without an idle/rest inbetween")]
        [HideInInspector]
        public float maxAngleAllowedForLookFromOneToAnother = 90.0f;

        /// <summary>
        /// Yaw, measured about the character's up axis, beyond which the focus is rotated back onto
        /// this limit.
        /// </summary>
        [InspectorNote("What is the max angle that the character is allowed to turn their head left or right to look at the look target? (In degrees)")]
        [Header("Look Limits")]
        [Range(0.0f, 180.0f)]
        public float maxLookYawAngle = 110.0f;

        /// <summary>
        /// If the clamped-off excess yaw exceeds this, the look is forced into RelaxingLook; with
        /// defaults a target at 131 degrees or more releases the look.
        /// </summary>
        [InspectorNote("What is the max extra yaw angle from maxLookYawAngle to target allowed before character looks away (In degrees)")]
        [Range(0.0f, 180.0f)]
        public float maxTargetDeltaAngle = 20.0f;

        /// <summary>
        /// Cap in degrees for the code rotation added on top of the animated head and neck, scaled
        /// by each bone's weight share and the look amount.
        /// </summary>
        [InspectorNote("What is the max delta angle that code can correct on top of anim head/neck to look at the look target? (In degrees)")]
        [Header("Look Code Correction")]
        public float maxAngleCorrection = 35.0f;

        /// <summary>
        /// Share of the look correction given to the head; the neck takes the rest, so 0.5 splits
        /// it evenly.
        /// </summary>
        [Range(0.0f, 1.0f)] public float headWeight = 0.5f;
        public float slerpSpeed = 15.0f;

        /// <summary>
        /// When false, neither the aim IK weight nor the look solver weight is written here,
        /// leaving them to whatever else sets them.
        /// </summary>
        public bool characterInteractionControllerDrivenAimIK = true;
        #endregion Inspector
        #endregion Variables

        /// <summary>
        /// None is a sentinel meaning no transition this frame and is never stored as the current
        /// mode.
        /// </summary>
        private enum eLookMode
        {
            None = 0,
            NotLooking = 1,
            StartingToLook = 2,
            Looking = 3,
            RelaxingLook = 4,
            LookFromOneToAnother = 5,
        }

        #region Lifetime
        /// <summary>
        /// Run once when the owner is set up: it caches components and layer indices, builds the IK
        /// chains from the skeleton, and snaps the look to the rest position.
        /// </summary>
        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            // May be null; IsIKDisabled handles that case.
            timelineUser = _owner.GetEntityComponent<EntityComponentTimelineUser>();

            // Setup arms override layers
            leftArmOverrideLayerIndex = owningAnimator.GetLayerIndex(leftArmOverrideLayerName);
            rightArmOverrideLayerIndex = owningAnimator.GetLayerIndex(rightArmOverrideLayerName);

            // Searched below the parent, so this component needs a parent transform; the result
            // may be null, which isCharacterDoing180 tolerates.
            stateDrivenCharacterBase = transform.parent.GetComponentInChildren<StateDrivenCharacterBase>();

            // cache all layers from the animator
            layerTargets.Clear();
            ignoreLayerIndices.Clear();

            lookAtLayerIndex = -1;
            for (int i = 0; i < owningAnimator.layerCount; i++)
            {
                // Seeded with the current weight so the per-frame stepping does not move any layer
                // until someone sets a new target.
                layerTargets.Add(owningAnimator.GetLayerWeight(i));
                string layerName = owningAnimator.GetLayerName(i);
                if (ignoredLayers.Contains(layerName))
                {
                    ignoreLayerIndices.Add(i);
                }

                if (lookAtLayerName == layerName)
                {
                    lookAtLayerIndex = i;
                }

                if (lookAtHeadLayerName == layerName)
                {
                    lookAtHeadLayerIndex = i;
                }

                if (handHoldingLayerName == layerName)
                {
                    handHoldingLayerIndex = i;
                }
            }

            // If either POI parameter is missing, both look layers are disabled so the parameters
            // are never written or blended in.
            if (!SomervilleUtils.AnimatorHasParameter(owningAnimator, poiYawParamName) ||
                !SomervilleUtils.AnimatorHasParameter(owningAnimator, poiPitchParamName))
            {
                lookAtLayerIndex = -1;
                lookAtHeadLayerIndex = -1;
            }

            // after skeleton is established we can modify actual scene transforms, this is done in the base class
            if (bipedSkeletonInstance)
            {
                // build biped ik manager from the bone defintion
                if (bipedIKManager)
                {
                    // The biped IK manager's chains are rebuilt from this skeleton instance's
                    // bones.
                    bipedIKManager.RebuildFromBoneDefinition(bipedSkeletonInstance);
                }

                // set look ik chain from bone definition
                if (lookAtIK)
                {
                    // The head and neck are cached for UpdateHeadLook whenever a LookAtIK exists,
                    // even a disabled one.
                    headTransform = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Head).transform;
                    neckTransform = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Neck).transform;
                }

                if (lookAtIK && lookAtIK.enabled)
                {
                    // Default spine chain is neck then Spine3; a non-empty lookIKBoneHierarchy
                    // replaces it in its listed order.
                    Transform[] bones = new Transform[2];
                    bones[0] = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Neck).transform;
                    bones[1] = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Spine3).transform;
    
                    if (lookIKBoneHierarchy.Count > 0)
                    {
                        bones = new Transform[lookIKBoneHierarchy.Count];
                        for (int i = 0; i < lookIKBoneHierarchy.Count; i++)
                        {
                            bones[i] = bipedSkeletonInstance.GetBone(lookIKBoneHierarchy[i]).transform;
                        }
                    }
    
                    // The chain is set with the spine bones, the head bone, no eye bones (null)
                    // and the skeleton root.
                    lookAtIK.solver.SetChain(bones,
                        bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Head).transform,
                        null,
                        bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Root).transform);
                }
            }

            // The head bone becomes MyLookAtMeTransform, the point exposed for being looked at.
            GameObject lookAtMeGameObject = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Head);
            if (lookAtMeGameObject)
            {
                MyLookAtMeTransform = lookAtMeGameObject.transform;
            }

            // Starts with previous, target and focus positions all at the rest point, so the first
            // blends do not sweep from the world origin.
            ResetLookAt();
        }

        /// <summary>
        /// Either the global debug flag or a timeline user asking for it is enough to return true.
        /// </summary>
        public bool IsIKDisabled()
        {
            bool ret = false;
            if (HelperEditorSettings.DebugDisableAllIK)
            {
                ret = true;
            }

            if (timelineUser && timelineUser.WantsIKDisabled())
            {
                ret = true;
            }

            return ret;
        }
        #endregion Lifetime

        #region Update & LateUpdate
        /// <summary>
        /// Only the biped IK manager is stepped here; look, aim and hand holding all run in late
        /// update after animation.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            bool ikDisabled = IsIKDisabled();

            // Update bipedIKManager
            bipedIKManager.OnUpdate(elapsed, bipedSkeletonInstance, ikDisabled);
        }

        /// <summary>
        /// Order matters: the pre-IK pose is recorded first, then aim, look and hand-hold targets
        /// are set, then the biped manager solves, then layer weights are stepped for the next
        /// frame.
        /// </summary>
        public override void OnLateUpdate(float elapsed)
        {
            base.OnLateUpdate(elapsed);

            bool ikDisabled = IsIKDisabled();
            
            // Records the current skeleton state, after blending
            // Importantly BEFORE IK setup
            bipedSkeletonInstance.RecordPreIKSkeletonData();


            // Aim runs before look so both targets are in place before the biped manager solves.
            UpdateAim(elapsed, ikDisabled);

            if (lookAtIK)
            {
                UpdateLook(elapsed);
            }

            // Hand holding reads pre-IK hand bones, so it must follow the pre-IK recording above.
            DoUpdateHandHoldingIK(elapsed);

            // update the biped ik manager AFTER aim/look are done
            if ((bipedIKManager != null) && bipedIKManager.IsEnabled)
            {
                // Solved after aim, look and hand targets are set; OnClear follows so targets set
                // this frame are not reused next frame.
                bipedIKManager.OnLateUpdate(elapsed, bipedSkeletonInstance, ikDisabled);
                bipedIKManager.OnClear();
            }

            // need to progress layers in update here
            for (int i = 0; i < layerTargets.Count; i++)
            {
                // Ignored layers are skipped, leaving their weights to other code.
                if (!ignoreLayerIndices.Contains(i))
                {
                    float target = layerTargets[i];
                    float speedUp = layerWeightSpeed;
                    float speedDown = layerWeightSpeed;

                    float curr = owningAnimator.GetLayerWeight(i);
                    // Both speeds are layerWeightSpeed, so rising and falling weights move at the
                    // same rate.
                    float speed = curr < target ? speedUp : speedDown;
                    // Example: a weight of 0.2 with target 1 and elapsed 0.05 gets a step value of
                    // 0.2 (0.05 * 4).
                    float newValue = Utils.ApproachPerFrame(curr, target, elapsed * speed);

                    // The animator is only written when the weight actually changes.
                    if (newValue != curr)
                    {
                        owningAnimator.SetLayerWeight(i, newValue);
                    }
                }
            }

            // Look direction
            if (HelperEditorSettings.DebugShowLook && lookAtIK)
            {
                // Debug arrows drawn from the sensor: red to the previous target, yellow to the
                // current target, green to the blended focus.
                Vector3 lookSensorPosition;
                Vector3 lookSensorForward;
                GetLookSensorTransform(out lookSensorPosition, out lookSensorForward);

                if (currentLookAmount > 0.0f)
                {
                    DebugManager.DrawArrow(lookSensorPosition, previousLookTargetPosition, Color.red);
                    DebugManager.DrawArrow(lookSensorPosition, lookTargetPosition, Color.yellow);
                    DebugManager.DrawArrow(lookSensorPosition, currentLookFocusPosition, Color.green);
                }
            }
        }


        #endregion Update & LateUpdate

        #region Aim
        /// <summary>
        /// A null transform disables aim IK; UpdateAim also recomputes enabled every frame from the
        /// transform and the disable flag.
        /// </summary>
        public void SetAimTransform(Transform transform)
        {
            bipedIKManager.aimIK.solver.transform = transform;
            if (transform != null)
            {
                bipedIKManager.aimIK.enabled = true;
            }
            else
            {
                bipedIKManager.aimIK.enabled = false;
            }
        }


        /// <summary>
        /// Only stored here; UpdateAim moves the solver weight toward it when
        /// characterInteractionControllerDrivenAimIK is true.
        /// </summary>
        public void SetDesiredAim(float aimWeight)
        {
            desiredAim = aimWeight;
        }

        /// <summary>
        /// Sets the solver's target position directly; the aim weight still comes from
        /// SetDesiredAim.
        /// </summary>
        public void SetAimTargetPosition(Vector3 aimTargetPosition)
        {
            bipedIKManager.aimIK.solver.SetIKPosition(aimTargetPosition);
        }

        /// <summary>
        /// Reports the solver's current weight, or 0 when there is no aim IK.
        /// </summary>
        public float GetCurrentAim()
        {
            AimIK ik = bipedIKManager.aimIK;

            if (ik)
            {
                return ik.GetIKSolver().IKPositionWeight;
            }

            return 0f;
        }

        /// <summary>
        /// Each frame it enables aim IK only when IK is not disabled and a solver transform is set,
        /// then eases the weight toward desiredAim.
        /// </summary>
        private void UpdateAim(float elapsed, bool disableIK)
        {
            AimIK adjustedAimIK = bipedIKManager.aimIK;
            if (adjustedAimIK == null)
            {
                return;
            }

            // The Unity object's bool conversion treats a destroyed or missing transform as false.
            adjustedAimIK.enabled = !disableIK && adjustedAimIK.solver.transform;

            float horizontalAnim = 0;
            float verticalAnim = 0;

            // Reads the configured input axes from the current input controller into a stick
            // vector.
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                horizontalControl, out horizontalAnim);
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                verticalControl, out verticalAnim);

            Vector3 adjustedAimPosition = new Vector3(horizontalAnim, 0, verticalAnim);
            // The stick vector is rotated into the owner's local frame by the inverse of its world
            // rotation.
            adjustedAimPosition = Quaternion.Inverse(owner.WorldRotation) * adjustedAimPosition;

            // This is done in code, but expose through an inspector setting as it is one of the most focused on desired changes wanted
            if (characterInteractionControllerDrivenAimIK)
            {
                // Example: with aimOnOffRate 1 and elapsed 0.1 the step value is 0.1 toward
                // desiredAim.
                adjustedAimIK.solver.IKPositionWeight =
                    Utils.ApproachPerFrame(adjustedAimIK.solver.IKPositionWeight,
                        desiredAim,
                        elapsed * aimOnOffRate);
            }
        }
        #endregion Aim

        #region Layers
        /// <summary>
        /// Out-of-range indices are ignored without error. With snap, the animator is also written
        /// immediately, and since the target matches, the per-frame stepping leaves it there.
        /// </summary>
        public void SetLayerWeight(int layer, float weight, bool snap = false)
        {
            if (layer < 0 || (layer >= layerTargets.Count))
            {
                return;
            }

            if (snap)
            {
                owningAnimator.SetLayerWeight(layer, weight);
            }

            layerTargets[layer] = weight;

            return;
        }

        /// <summary>
        /// Returns the animator's actual weight, not the stored target; a bad index logs an error
        /// and returns 0.
        /// </summary>
        public float GetLayerWeight(int layer)
        {
            if (layer < 0 || (layer >= layerTargets.Count))
            {
                DebugManager.PostError($"SetAnimationLayerWeight has bad layer index {layer} of {layerTargets.Count}", true);

                return 0f;
            }

            return owningAnimator.GetLayerWeight(layer);
        }
        #endregion Layers

        #region Looking At Things
        /// <summary>
        /// Puts the target, previous and focus positions all on the rest point so every slerp
        /// collapses there; does nothing without a rest object.
        /// </summary>
        public void ResetLookAt()
        {
            if (lookRestPositionObject)
            {
                lookTargetPosition = lookRestPositionObject.transform.position;
                previousLookTargetPosition = lookTargetPosition;
                currentLookFocusPosition = lookTargetPosition;
            }
        }

        /// <summary>
        /// Full-strength request; the amount defaults to 1.
        /// </summary>
        public void RequestLookAtTarget(GameObject targetObject)
        {
            RequestLookAtTarget(targetObject, 1.0f);
        }

        /// <summary>
        /// Must be called every frame to keep looking, because the pending target is cleared after
        /// each look update.
        /// </summary>
        public void RequestLookAtTarget(GameObject targetObject, float amount)
        {
            pendingLookTargetObject = targetObject;
            pendingLookAmount = amount;
            // we don't change look target immediately because we need to record previous one to interpolate from
            // when we change look target
        }

        private void UpdateLookTarget()
        {
            changedLookTargetObjectThisFrame = false;

            // Special support for forcing look targets
            if (ForceOverrideLookTargetObject)
            {
                // A forced override replaces whatever was requested this frame.
                pendingLookTargetObject = ForceOverrideLookTargetObject;
            }

            // A change is detected against the previous frame's target, including a change to or
            // from null.
            if (pendingLookTargetObject != lookTargetObject)
            {
                previousLookTargetObject = lookTargetObject;
                changedLookTargetObjectThisFrame = true;
                // The new blend starts from where the character is actually looking, so switching
                // mid-transition does not jump.
                previousLookTargetPosition = currentLookFocusPosition; // start the slerp from the current focus position
            }

            lookTargetObject = pendingLookTargetObject;

            // by setting pendingLookAmount after pendingLookTargetObject, we force the pendingLookAmount to stay even after pendingLookTargetObject is set to null
            if (lookTargetObject)
            {
                // The amount is latched only while a target exists, so after release the last
                // amount keeps capping the solver weight while relaxing.
                requestedLookAmount = pendingLookAmount;
            }
            else
            {
                pendingLookAmount = 1.0f;
            }

            // Cleared so the next frame's request, or the lack of one, decides the target.
            pendingLookTargetObject = null;
        }

        /// <summary>
        /// Copies the target's position each frame so moving targets are tracked.
        /// </summary>
        private void UpdateTargetPosition()
        {
            if (lookTargetObject)
            {
                lookTargetPosition = lookTargetObject.transform.position;
            }

            // so if we turn 180 degrees we want to ignore any look targets and
            // return to the look rest position looking that way allows a smooth turn-around
            if (isCharacterDoing180)
            {
                // While turning around, the look snaps to the rest position every frame, so no
                // target pull remains during the turn.
                ResetLookAt();
            }
        }

        /// <summary>
        /// Computes at most one transition per frame into newLookMode, letting later checks in a
        /// case override earlier ones, and updates the raw and spring-smoothed look amounts.
        /// </summary>
        private void UpdateLookStateMachine(float elapsed)
        {
            eLookMode newLookMode = eLookMode.None;
            switch (lookMode)
            {
                // Idle: the previous position tracks the focus so a later between-targets blend
                // starts from here, and the yaw and pitch are zeroed.
                case eLookMode.NotLooking:

                    if (lookTargetObject != null)
                    {
                        newLookMode = eLookMode.StartingToLook;
                    }

                    previousLookTargetPosition = currentLookFocusPosition;
                    currentLookAmount = 0.0f;
                    currentLookPitch = 0f;
                    currentLookYaw = 0f;

                    // Passed as SmoothDamp's smoothTime.
                    const float halfLife = 0.07f;
                    smoothedCurrentLookAmount = Mathf.SmoothDamp(smoothedCurrentLookAmount, 0f,
                        ref smoothedCurrentLookVelocity, halfLife);
                    break;

                case eLookMode.StartingToLook:

                    // Example: with a 1 second activate period and elapsed 0.02, progress rises
                    // 0.02 per frame and completes after 50 frames.
                    lookProgress = Mathf.Clamp01(lookProgress + elapsed / evaluatedLookActivatePeriod);
                    currentLookAmount = lookProgress;

                    if (lookTargetObject == null)
                    {
                        newLookMode = eLookMode.RelaxingLook;
                    }
                    else if (changedLookTargetObjectThisFrame)
                    {
                        newLookMode = eLookMode.LookFromOneToAnother;
                        lookProgress = 0.0f;
                    }

                    // Reaching full progress wins over the transitions above, so even a released
                    // target ends this frame in Looking.
                    if (lookProgress >= 1.0f)
                    {
                        newLookMode = eLookMode.Looking;
                    }

                    smoothedCurrentLookAmount = Mathf.SmoothDamp(smoothedCurrentLookAmount, currentLookAmount,
                        ref smoothedCurrentLookVelocity, 0.1f);
                    break;

                case eLookMode.Looking:

                    if (lookTargetObject == null)
                    {
                        newLookMode = eLookMode.RelaxingLook;
                    }
                    else if (changedLookTargetObjectThisFrame &&
                             previousLookTargetObject &&
                             (lookTargetObject != previousLookTargetObject))
                    {
                        newLookMode = eLookMode.LookFromOneToAnother;
                        lookProgress = 0.0f;
                    }

                    // Held at full strength; the spring follows with a short 0.05 smoothTime.
                    currentLookAmount = 1.0f;

                    smoothedCurrentLookAmount = Mathf.SmoothDamp(smoothedCurrentLookAmount, currentLookAmount,
                        ref smoothedCurrentLookVelocity, .05f);

                    break;

                case eLookMode.LookFromOneToAnother:

                    // Progress here drives the between-targets slerp in
                    // UpdateCurrentLookFocusPosition rather than the look amount.
                    lookProgress = Mathf.Clamp01(lookProgress + elapsed / evaluatedLookBetweenPeriod);

                    if (lookTargetObject == null)
                    {
                        newLookMode = eLookMode.RelaxingLook;
                        // Freezing the target at the current focus lets the relaxation start from
                        // where the head points now.
                        lookTargetPosition = currentLookFocusPosition;
                    }
                    else if (changedLookTargetObjectThisFrame)
                    {
                        // A new target mid-transition restarts the between blend from progress 0.
                        newLookMode = eLookMode.LookFromOneToAnother;
                        lookProgress = 0.0f;
                    }

                    if (lookProgress >= 1.0f)
                    {
                        newLookMode = eLookMode.Looking;
                    }

                    // The look amount stays full during switches; only the focus point moves.
                    currentLookAmount = 1f;

                    smoothedCurrentLookAmount = Mathf.SmoothDamp(smoothedCurrentLookAmount, currentLookAmount,
                        ref smoothedCurrentLookVelocity, .05f);

                    break;

                case eLookMode.RelaxingLook:

                    // Example: with a 0.25 second deactivate period, progress at 1 and elapsed
                    // 0.05, it drops to 0.8.
                    lookProgress = Mathf.Clamp01(lookProgress - elapsed / evaluatedLookDeactivatePeriod);

                    if (lookTargetObject)
                    {
                        newLookMode = eLookMode.StartingToLook;
                    }

                    // Reaching zero overrides a restart, so a target that appears on that same
                    // frame is picked up from NotLooking on the next frame.
                    if (lookProgress <= 0.0f)
                    {
                        newLookMode = eLookMode.NotLooking;
                    }

                    currentLookAmount = lookProgress;

                    smoothedCurrentLookAmount = Mathf.SmoothDamp(smoothedCurrentLookAmount, 0f,
                ref smoothedCurrentLookVelocity, .05f);

                    break;
            }

            // Only a real transition changes the mode.
            if (newLookMode != eLookMode.None)
            {
                lookMode = newLookMode;
            }
        }


        /// <summary>
        /// Rotates the animated neck and head toward the focus on top of the animation, splitting
        /// the correction by headWeight, capping each bone's angle and limiting per-frame change to
        /// 10 degrees.
        /// </summary>
        private void UpdateHeadLook(float elapsed)
        {
            if ((headTransform != null) && (neckTransform != null))
            {
                float headLookAmount = smoothedCurrentLookAmount;
                // Below 0.01 the correction is skipped and the stored rotations follow the
                // animation instead.
                if (headLookAmount > 0.01f)
                {
                    // Compute direction to look at target before IK
                    Vector3 lookDir = currentLookFocusPosition - headTransform.position;
                    // World-space rotation that turns the head's current forward onto the
                    // direction to the focus.
                    Quaternion lookRot = Quaternion.FromToRotation(headTransform.forward, lookDir);

                    // Example: headWeight 0.5, amount 1 and a 60 degree lookRot give a 30 degree
                    // head slerp, capped at 35 * 0.5 = 17.5 degrees.
                    Quaternion diffToIKHeadRotation =
                        Quaternion.Slerp(Quaternion.identity, lookRot, headWeight * headLookAmount);
                    diffToIKHeadRotation = Quaternion.RotateTowards(
                        Quaternion.identity,
                        diffToIKHeadRotation,
                        maxAngleCorrection * Mathf.Clamp01(headWeight) * headLookAmount
                    );

                    // The neck takes the remaining fraction, 1 - headWeight * amount; in the same
                    // example that is 30 degrees, also capped at 17.5.
                    Quaternion diffToIKNeckRotation = Quaternion.Slerp(Quaternion.identity, lookRot,
                        (1 - (headWeight * headLookAmount)));
                    diffToIKNeckRotation = Quaternion.RotateTowards(
                        Quaternion.identity,
                        diffToIKNeckRotation,
                        maxAngleCorrection * Mathf.Clamp01(1 - headWeight) * headLookAmount
                    );

                    // The neck delta is applied in world space, then expressed relative to the
                    // neck's parent so it can be written as a local rotation.
                    Quaternion ikNeckRotation = diffToIKNeckRotation * neckTransform.rotation;
                    Quaternion diffToAnimNeckRotation =
                        Quaternion.Inverse(neckTransform.parent.rotation) * ikNeckRotation;
                    // The head's local rotation is found relative to the new neck rotation, so the
                    // head is not rotated again by the neck's correction.
                    Quaternion diffToAnimHeadRotation =
                        Quaternion.Inverse(ikNeckRotation) * diffToIKHeadRotation * headTransform.rotation;

                    // Each call moves the stored local rotations at most 10 degrees toward the new
                    // pose, limiting snaps.
                    prevHeadDirection = Quaternion.RotateTowards(prevHeadDirection, diffToAnimHeadRotation, 10.0f);
                    prevNeckDirection = Quaternion.RotateTowards(prevNeckDirection, diffToAnimNeckRotation, 10.0f);

                    neckTransform.localRotation = prevNeckDirection;
                    headTransform.localRotation = prevHeadDirection;
                }
                else
                {
                    // no look - don't update
                    prevNeckDirection = neckTransform.localRotation;
                    prevHeadDirection = headTransform.localRotation;
                }
            }
        }

        /// <summary>
        /// Builds this frame's focus point: a between-targets blend, a yaw clamp around the
        /// character, then a blend from the rest position by the eased look amount. It derives
        /// normalised yaw and pitch for the animator.
        /// </summary>
        private void UpdateCurrentLookFocusPosition(float elapsed)
        {
            // Only between-targets mode uses progress here; every other mode aims fully at the
            // current target.
            float evaluatedLookAmount =
                lookMode == eLookMode.LookFromOneToAnother
                    ? lookProgress
                    : 1.0f;

            float easeValue = Ease.GetValue(currentEvaluatedEase, evaluatedLookAmount);
            // Unclamped spherical interpolation of the two position vectors, taken about the world
            // origin.
            Vector3 nextTargetPosition =
                Vector3.SlerpUnclamped(previousLookTargetPosition, lookTargetPosition, easeValue);

            // Clamp look to maximum angle
            Vector3 lookSensorPosition;
            Vector3 lookSensorForward;
            GetLookSensorTransform(out lookSensorPosition, out lookSensorForward);

            Transform ownerPositionTracker = OwnerPositionTracker;

            // create a transform of the sensor but only pick up the rotation on the up axis
            // (wouldn't it be nice to have a 2D quaternion)
            lookSensorPosition.x = ownerPositionTracker.position.x;
            lookSensorPosition.z = ownerPositionTracker.position.z;

            Vector3 direction = nextTargetPosition - lookSensorPosition;
            Vector3 localPosition = ownerPositionTracker.InverseTransformDirection(direction);

            // Yaw in degrees of the flattened local direction from the character's forward,
            // positive toward its right.
            float yaw = Vector3.SignedAngle(Vector3.forward,
                new Vector3(localPosition.x, 0, localPosition.z), Vector3.up);

            // Example: maxLookYawAngle 110 and yaw 130 give an excess of 20, so the point is
            // rotated back 20 degrees to sit at 110.
            float excessiveYaw = Mathf.Max(Mathf.Abs(yaw) - maxLookYawAngle, 0f);
            if (excessiveYaw > 0f)
            {
                localPosition = Quaternion.AngleAxis(excessiveYaw * -Mathf.Sign(yaw), Vector3.up) * localPosition;
            }

            direction = ownerPositionTracker.TransformDirection(localPosition);

            nextTargetPosition = lookSensorPosition + direction;

            // The mode is forced directly without touching lookProgress, so relaxation continues
            // from the current progress value.
            if (excessiveYaw > maxTargetDeltaAngle)
                lookMode = eLookMode.RelaxingLook;

            // The eased look amount blends between rest and target; it needs
            // lookRestPositionObject to be set.
            float evaluatedCurrentLookAmount =
                Ease.GetValue(currentEvaluatedEase, currentLookAmount);

            currentLookFocusPosition = Vector3.SlerpUnclamped(lookRestPositionObject.transform.position,
                nextTargetPosition,
                evaluatedCurrentLookAmount);

            // Calculate the Yaw and Pitch of the direction and send it to the animators
            float pitch = 0.0f;
            float lookYaw = 0.0f;

            // With no look, yaw and pitch targets stay 0 and the smoothed values ease back to
            // centre.
            if (evaluatedCurrentLookAmount > 0.0f)
            {
                direction = currentLookFocusPosition - lookSensorPosition;
                direction = ownerPositionTracker.InverseTransformDirection(direction);

                float magnitude = direction.magnitude;
                if (magnitude > 0.0f)
                {
                    if (direction.y != 0.0f)
                    {
                        // Asin of the vertical ratio divided by pi: straight up gives 0.5 and
                        // level gives 0.
                        pitch = Mathf.Asin(Mathf.Clamp(direction.y / magnitude, -1.0f, 1.0f)) / Mathf.PI;
                    }

                    direction.y = 0f;
                    // The flattened direction's signed angle divided by 180: a target directly
                    // right gives 0.5.
                    lookYaw = Vector3.SignedAngle(Vector3.forward, direction, Vector3.up) / 180.0f;
                }
            }

            // Both values are smoothed with the shared velocity fields and poiParamDampTime before
            // reaching the animator.
            currentLookPitch = Mathf.SmoothDamp(currentLookPitch, pitch, ref velocityPitch, poiParamDampTime);
            currentLookYaw = Mathf.SmoothDamp(currentLookYaw, lookYaw, ref velocityYaw, poiParamDampTime);

            // Indices must be above 0, so the base layer and missing layers (-1) are skipped; snap
            // writes the weight immediately.
            if (lookAtLayerIndex > 0)
            {
                SetLayerWeight(lookAtLayerIndex, smoothedCurrentLookAmount, true);

                if (lookAtHeadLayerIndex > 0)
                {
                    SetLayerWeight(lookAtHeadLayerIndex, smoothedCurrentLookAmount, true);
                }

                owningAnimator.SetFloat(poiYawParamName, currentLookYaw);
                owningAnimator.SetFloat(poiPitchParamName, currentLookPitch);
            }
        }

        // Only used for characters that can't handle look aim IK - eg horses
        private void UpdateLookAnimLookAim()
        {
            // Steers yaw incrementally by adding the angle between the sensor bone's current
            // forward and the target direction, then guards against wrap-around flips and velocity
            // spikes.
            if (currentLookAmount > 0.0f)
            {
                Vector3 lookSensorPosition;
                Vector3 lookSensorForward;
                GetLookSensorTransform(out lookSensorPosition, out lookSensorForward);

                Vector3 lookSensorForwardFull = bipedSkeletonInstance.GetBone(lookSensorBonePosition, true).transform.forward;
                Vector3 toTarget = currentLookFocusPosition - lookSensorPosition;

                Vector3 localDirection = OwnerPositionTracker.InverseTransformDirection(toTarget);
                Vector3 localLookSensorForward =
                    OwnerPositionTracker.InverseTransformDirection(lookSensorForwardFull);

                // Reset the per As the look system does yaw and pitch, we only need yaw between two people, but correct it afterwards.
                Vector3 localLookSensorForwardFull = localLookSensorForward.normalized;

                float localDirectionY = localDirection.y;
                localDirection = localDirection.normalized;
                Vector3 planarLocalDirection = Vector3.ProjectOnPlane(localDirection, Vector3.up);

                Vector3 currentLookLocalDirection = planarLocalDirection.normalized;
                localLookSensorForward = Vector3.ProjectOnPlane(localLookSensorForwardFull, Vector3.up);

                // Signed angle on the horizontal plane from the bone's facing to the target, in
                // degrees.
                float previousLookYawDiff =
                    Vector3.SignedAngle(localLookSensorForward.normalized, currentLookLocalDirection, Vector3.up);

                float newYaw = currentLookYaw;
                if (currentLookLocalDirection.magnitude > 0.1f)
                {
                    // The difference is added in normalised units; nearly vertical targets (planar
                    // length at most 0.1) leave yaw unchanged.
                    newYaw = currentLookYaw + (previousLookYawDiff / 180.0f);
                }

                // Pitch is asin of the normalised vertical component divided by pi, plus
                // lookPitchOffsetAngle in the same units.
                float newPitch = Mathf.Asin(localDirection.y) / Mathf.PI +
                                 lookPitchOffsetAngle * Mathf.Deg2Rad / Mathf.PI;

                if ((Mathf.Abs(localDirectionY) < 0.1f) && (currentLookLocalDirection.magnitude < 0.1f))
                {
                    newPitch = currentLookPitch; // don't take pitch nan from zero vector
                }

                // A sign change landing beyond ±0.85 (153 degrees) is rejected and the previous
                // yaw kept, so a target passing behind does not swing the value across the ±1
                // wrap.
                if ((newYaw * currentLookYaw) < 0.0)
                {
                    if ((newYaw < -0.85f || 0.85f < newYaw))
                    {
                        newYaw = currentLookYaw;
                    }
                }

                if ((newPitch * currentLookPitch) < 0.0)
                {
                    if ((newPitch < -0.85f || 0.85f < newPitch))
                    {
                        newPitch = currentLookPitch;
                    }
                }

                // If the implied pitch rate differs from the stored velocity by more than 12 units
                // per second, the change is damped over a 1 second smoothTime; otherwise the raw
                // rate is stored.
                if (Mathf.Abs((newPitch - currentLookPitch) / Time.deltaTime - velocityPitch) > 12f)
                {
                    newPitch = Mathf.SmoothDamp(currentLookPitch, newPitch, ref velocityPitch, 1f);
                }
                else
                {
                    velocityPitch = (newPitch - currentLookPitch) / Time.deltaTime;
                }

                // Yaw uses the absolute rate for the same 12 units per second check, so the stored
                // yaw velocity is never negative in the undamped branch.
                if (Mathf.Abs(Mathf.Abs((newYaw - currentLookYaw) / Time.deltaTime) - velocityYaw) > 12f)
                {
                    newYaw = Mathf.SmoothDamp(currentLookYaw, newYaw, ref velocityYaw, 1f);
                }
                else
                {
                    velocityYaw = Mathf.Abs((newYaw - currentLookYaw) / Time.deltaTime);
                }

                currentLookYaw = newYaw;
                currentLookPitch = newPitch;
            }

            // Uses the raw look amount, snapped, as this variant's layer weight.
            if (lookAtLayerIndex > 0)
            {
                SetLayerWeight(lookAtLayerIndex, currentLookAmount, true);
            }
        }

        /// <summary>
        /// Weight example: with the linear part at Mathf.Min(1, 0.5) = 0.5, the solver gets the
        /// current ease applied to 0.5, so the requested amount caps the look.
        /// </summary>
        private void UpdateLookIKSolver()
        {
            float evaluatedLookAmount = Ease.GetValue(currentEvaluatedEase, Mathf.Min(currentLookAmount, requestedLookAmount));
            if (characterInteractionControllerDrivenAimIK)
            {
                lookAtIK.solver.SetIKPositionWeight(evaluatedLookAmount);
            }

            // Both the solver's target transform and its IK position are moved to the focus, but
            // only while looking and when a target transform exists.
            if ((currentLookAmount > 0.0f) && lookAtIK.solver.target)
            {
                lookAtIK.solver.target.position = currentLookFocusPosition;
                lookAtIK.solver.SetIKPosition(currentLookFocusPosition);
            }
        }

        /// <summary>
        /// Pitch is in degrees via atan2 of height over horizontal distance; yaw is the signed
        /// angle from the tracker's forward on the horizontal plane.
        /// </summary>
        private void CalcTargetLookYawAndPitch(Vector3 lookAtTarget, out float yaw, out float pitch)
        {
            Vector3 lookSensorPosition;
            Vector3 lookSensorForward;
            GetLookSensorTransform(out lookSensorPosition, out lookSensorForward);

            Vector3 direction = lookAtTarget - lookSensorPosition;
            float magnitudeXZ = new Vector2(direction.x, direction.z).magnitude;

            pitch = Mathf.Atan2(direction.y, magnitudeXZ) * Mathf.Rad2Deg;

            Vector3 forward = OwnerPositionTracker.forward;

            lookSensorForward.y = 0;
            direction.y = 0;
            yaw = Vector3.SignedAngle(forward, direction, Vector3.up);
        }

        /// <summary>
        /// Order matters: the target is swapped, its position read, the state advanced, the focus
        /// computed from the new state, and only then are head and solver driven from the focus.
        /// </summary>
        private void UpdateLook(float elapsed)
        {
            UpdateLookTarget();
            UpdateTargetPosition();
            UpdateLookStateMachine(elapsed);
            UpdateCurrentLookFocusPosition(elapsed);
            UpdateHeadLook(elapsed);

            // Are we using the solver or animations for look?
            if (lookAtIK.enabled)
            {
                UpdateLookIKSolver();
            }
        }

        /// <summary>
        /// Without a lookAt component the sensor is the configured skeleton bone, with the owner
        /// tracker's forward as its facing.
        /// </summary>
        public override void GetLookSensorTransform(out Vector3 position, out Vector3 forward)
        {
            // get the position and forward for finding the distance to and the forward vector of the thing we can be looked at by
            // we don't have a POIBase component as that's only in physical mode
            if (lookAt == null)
            {
                GameObject bone = bipedSkeletonInstance.GetBone(lookSensorBonePosition, true);
                position = bone.transform.position;
                forward = owner.PositionTracker.forward;
            }
            else
            {
                base.GetLookSensorTransform(out position, out forward);
            }
        }

        /// <summary>
        /// Without a lookAt component this becomes a look request; the POI's timing overrides are
        /// copied or switched off and stay in effect until the next call.
        /// </summary>
        public override void SetFromLookTargetPOI(POIBase lookTargetPOI, float lookTargetAmount)
        {
            if (lookAt == null)
            {
                RequestLookAtTarget(lookTargetPOI.gameObject, lookTargetAmount);

                if (lookTargetPOI.overrideLookActivationPeriods)
                {
                    overrideLookActivationPeriods = true;
                    overrideLookActivatePeriod = lookTargetPOI.lookActivatePeriod;
                    overrideLookActivateEase = lookTargetPOI.lookActivateEase;

                    overrideLookBetweenPeriod = lookTargetPOI.lookBetweenPeriod;
                    overrideLookBetweenEase = lookTargetPOI.lookBetweenEase;

                    overrideLookDeactivatePeriod = lookTargetPOI.lookDeactivatePeriod;
                    overrideLookDeactivateEase = lookTargetPOI.lookDeactivateEase;
                }
                else
                {
                    overrideLookActivationPeriods = false;
                }
            }
            else
            {
                base.SetFromLookTargetPOI(lookTargetPOI, lookTargetAmount);
            }
        }
        #endregion Looking At Things

        #region Hand Holding

        /// <summary>
        /// The index must be 0 or 1, and a null target matches an empty slot.
        /// </summary>
        public bool IsHoldingMyHand(int index, EntityBase target)
        {
            return (handHoldingTargetsLR[index] == target);
        }

        /// <summary>
        /// Empties both slots; the hand-hold layer then eases to 0 in the next
        /// DoUpdateHandHoldingIK.
        /// </summary>
        public void ClearHandHolding()
        {
            SetHandHolding(0, null);
            SetHandHolding(1, null);
        }

        /// <summary>
        /// Sets one side only; the partner must set its own matching slot for IK to run.
        /// </summary>
        public void SetHandHolding(int handIndex, EntityBase target)
        {
            handHoldingTargetsLR[handIndex] = target;
        }

        /// <summary>
        /// For one pair, places both hand IK targets at the midpoint of their pre-IK hands and
        /// pushes the follower angle and distance to both animators. The first entity uses its left
        /// hand and the second its right.
        /// </summary>
        void DoSetHandHoldingAnimDataForBothEntities(EntityBase entityLH, EntityBase entityRH)
        {
            if ((entityLH == null) || (entityRH == null))
            {
                return;
            }

            // Offset from the right-hand entity to the left-hand entity, used for the follower
            // distance and angle.
            Vector3 distance = entityLH.WorldPosition - entityRH.WorldPosition;

            followerDistance = distance.magnitude;
            // Degrees between that offset and the right-hand entity's right axis, measured about
            // world up.
            followerAngle = Vector3.SignedAngle(distance, entityRH.transform.right, Vector3.up);

            EntityComponentIKManagerBiped ikLH = entityLH.GetEntityComponent<EntityComponentIKManagerBiped>();
            EntityComponentIKManagerBiped ikRH = entityRH.GetEntityComponent<EntityComponentIKManagerBiped>();
            if (ikLH && ikRH)
            {
                float maxDistanceSquare = (maxDistance * maxDistance);


                // Calc midway between hands
                distance = entityLH.WorldPosition - entityRH.WorldPosition;

                // Beyond maxDistance no hand IK is set this frame, though the follower parameters
                // are still written below.
                if (distance.sqrMagnitude < maxDistanceSquare)
                {
                    Vector3 leftHandBonePosition = Vector3.zero;
                    Vector3 rightHandBonePosition = Vector3.zero;

                    // Both pre-IK hand positions must be found; otherwise the previous hold
                    // position is reused.
                    if (ikLH.bipedSkeletonInstance.GetBonePreIK(BipedSkeletonDefinition.eBone.LeftHand, ref leftHandBonePosition) &&
                        ikRH.bipedSkeletonInstance.GetBonePreIK(BipedSkeletonDefinition.eBone.RightHand, ref rightHandBonePosition))
                    {
                        distance = leftHandBonePosition - rightHandBonePosition;
                        currentHandHoldPosition = (leftHandBonePosition + rightHandBonePosition) / 2.0f;
                        currentHandHoldPosition.y += 0.05f;
                    }

                    // Full weight; a softer hold would need a value below 1 here.
                    float targetWeight = 1.0f;

                    Quaternion rotationLH = leftHandRotationOffset
                        ? entityLH.WorldRotation * leftHandRotationOffset.transform.localRotation
                        : entityLH.WorldRotation;

                    // Small per-hand offsets in the entity's frame keep the two hands from sharing
                    // one point.
                    Vector3 offsetLH = entityLH.WorldRotation * new Vector3(-0.02f, -0.02f, 0);
                    ikLH.bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.LeftHand,
                        targetWeight,
                        currentHandHoldPosition + offsetLH,
                        rotationLH,
                        entityLH.gameObject);

                    // The hand-holding layer target rises to full weight, stepped by the per-frame
                    // layer loop rather than snapped.
                    if (ikLH.handHoldingLayerIndex > 0)
                    {
                        ikLH.SetLayerWeight(ikLH.handHoldingLayerIndex, targetWeight);
                    }

                    Quaternion rotationRH = rightHandRotationOffset
                        ? entityRH.WorldRotation * rightHandRotationOffset.transform.localRotation
                        : entityRH.WorldRotation;

                    Vector3 offsetRH = entityRH.WorldRotation * new Vector3(0.02f, 0f, 0f);
                    ikRH.bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.RightHand,
                        targetWeight,
                        currentHandHoldPosition + offsetRH,
                        rotationRH,
                        entityRH.gameObject);

                    if (ikRH.handHoldingLayerIndex > 0)
                    {
                        ikRH.SetLayerWeight(ikRH.handHoldingLayerIndex, targetWeight);
                    }
                }

                // Each parameter is written only if the animator has it, and both animators
                // receive the same values.
                if (SomervilleUtils.AnimatorGetFloat(ikLH.owningAnimator, followerAngleParamName,
                        out float unused))
                {
                    ikLH.owningAnimator.SetFloat(followerAngleParamName, followerAngle / 180.0f);
                }

                if (SomervilleUtils.AnimatorGetFloat(ikLH.owningAnimator, followerDistanceParamName,
                        out float unused2))
                {
                    ikLH.owningAnimator.SetFloat(followerDistanceParamName, followerDistance);
                }


                if (SomervilleUtils.AnimatorGetFloat(ikRH.owningAnimator, followerAngleParamName,
                        out float unused3))
                {
                    ikRH.owningAnimator.SetFloat(followerAngleParamName, followerAngle / 180.0f);
                }

                if (SomervilleUtils.AnimatorGetFloat(ikRH.owningAnimator, followerDistanceParamName,
                        out float unused4))
                {
                    ikRH.owningAnimator.SetFloat(followerDistanceParamName, followerDistance);
                }
            }
        }

        /// <summary>
        /// Only the entity whose right-hand partner holds it back with its left hand drives the
        /// pair, so each pair is computed once per frame by that entity.
        /// </summary>
        void DoUpdateHandHoldingIK(float elapsed)
        {
            int entityIndex = 1;
            EntityBase entity = handHoldingTargetsLR[entityIndex];
            if (entity)
            {
                EntityComponentIKManagerBiped entity_IK =
                    entity.GetEntityComponent<EntityComponentIKManagerBiped>();
                if (entity_IK && entity_IK.IsHoldingMyHand(0, owner))
                {
                    DoSetHandHoldingAnimDataForBothEntities(entity, owner);
                }
            }

            // With both slots empty, the hand-hold layer target returns to 0 and eases out through
            // the per-frame layer loop.
            if ((handHoldingTargetsLR[0] == null) && (handHoldingTargetsLR[1] == null))
            {
                if (handHoldingLayerIndex > 0)
                {
                    SetLayerWeight(handHoldingLayerIndex, 0.0f);
                }
            }
        }
        #endregion Hand Holding

        #region Debug
        /// <summary>
        /// Produces text only while actively looking in some way, showing the mode in green and the
        /// target's name or a dash.
        /// </summary>
        public override bool GetDebug(out string text)
        {
            text = "";

            if (lookMode != eLookMode.None && lookMode != eLookMode.NotLooking)
            {
                text += $"[{UnityUtils.AddRichTextColourTag(lookMode.ToString(), Color.green)} {(lookTargetObject ? lookTargetObject.name : "-")}]";
                return true;
            }

            return false;
        }
        #endregion Debug
    }
}
