/*
 * Drives per-limb FinalIK LimbIK solvers for a biped entity each frame. On owner initialisation it
 * binds each chain's solver to skeleton bones and starts the LimbIK components disabled. OnUpdate
 * picks leg, arm and roll-fix weights from the character's high-level action. OnLateUpdate moves
 * the hips, aligns the grounding joint, runs foot planting and stair foot rotation, merges
 * per-frame requests through CalculateOffsets and calls each enabled solver's Update itself.
 * Requests, offsets and HipsGlobalOffset last one frame, because OnLateUpdate clears them after
 * solving.
 */
using System;
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// SetupIKLimbChains maps each value to its IK target, bend-goal up-vector bone and three-bone
    /// chain; foot planting and stair rotation act only on the two leg values.
    /// </summary>
    public enum LimbChain
    {
        LeftArm,
        RightArm,
        RightLeg,
        LeftLeg
    }

    /// <summary>
    /// Inspector-configured state for one IK chain plus per-frame working values. SetupIKLimbChains
    /// fills target and bendGoal from skeleton bones. The three offsets, wantedLimbChain and
    /// setThisFrame are reset after each LateUpdate solve, while weight persists until it is set
    /// again.
    /// </summary>
    [Serializable]
    public class LimbChainData
    {
        public LimbChain limb;
        public SurfaceMaterial surfaceMaterial;
        public Transform target;
        public Transform bendGoal;
        /// <summary>
        /// World-space shift added to target.position before solving; foot planting writes its y,
        /// and CalculateOffsets may scale or replace it.
        /// </summary>
        public Vector3 positionOffset;
        public Quaternion rotationOffset;
        public Vector3 bendGoalOffset;
        public LimbChainWantedData wantedLimbChain;
        /// <summary>
        /// Key that SetBipedLimbTarget matches to find this chain.
        /// </summary>
        public BipedIKLerp.eIKPart part;
        /// <summary>
        /// Copied to limbIK.enabled each LateUpdate; when false the chain is not solved, but its
        /// per-frame data is still cleared.
        /// </summary>
        public bool enabled = true;
        /// <summary>
        /// Drives IK position weight, rotation weight and bend-goal weight together; a request's
        /// positionWeight replaces it in CalculateOffsets.
        /// </summary>
        [HideInInspector] public float weight;
        /// <summary>
        /// Raised by an overwriting SetLimbWeight so that OnUpdate's non-overwriting calls leave
        /// that weight alone until LateUpdate clears the flag.
        /// </summary>
        [HideInInspector] public bool setThisFrame;

        public LimbIK limbIK;
    }

    /// <summary>
    /// A target that a caller wants for this frame. When target or bendGoal is set, CalculateOffsets
    /// reads the live transform again; otherwise the stored position and rotation are used.
    /// </summary>
    [Serializable]
    public class LimbChainWantedData
    {
        public Transform target;
        public Transform bendGoal;

        public Vector3 targetPosition;
        public Quaternion targetRotation;
        /// <summary>
        /// A zero value means "no bend goal given", so CalculateOffsets falls back to a derived bend
        /// offset.
        /// </summary>
        public Vector3 bendGoalPosition;

        /// <summary>
        /// Scales the position and bend-goal offsets, and becomes the chain's solver weight for the
        /// frame.
        /// </summary>
        public float positionWeight = 0.0f;
        /// <summary>
        /// Values at or below 0.01 leave the rotation offset at identity.
        /// </summary>
        public float rotationWeight = 0.0f;
    }

    public class AnimIKManager : EntityComponent
    {
        private Animator owningAnimator;
        public bool usingStairs = false;
        public List<LimbChainData> limbChains;
        private BipedSkeletonRuntimeInstance bipedSkeletonInstance;
        private StateDrivenCharacterBase stateDrivenCharacterBase;

        private BipedIKLimbRollFix[] limbFixList;

        public Transform groundingGameObject;
        private Transform groundingJoint;
        private Transform hipsTransform;

        private EntityBase Owner;

        public bool overrideRightArmWeight = false;
        
        /// <summary>
        /// Layers hit by the foot-planting downward raycast.
        /// </summary>
        public LayerMask layerMask;

        /// <summary>
        /// Actions in which OnUpdate gives the legs full weight outside a timeline; any other
        /// action sets them to zero.
        /// </summary>
        private List<StateDrivenCharacterBase.eHighLevelAction> ikLegStates;
        /// <summary>
        /// Only ladder climbing gives the arms full weight.
        /// </summary>
        private List<StateDrivenCharacterBase.eHighLevelAction> ikArmStates;

        public bool enableFootPlanting = false; // Toggle FootPlanting on/off
        /// <summary>
        /// Height added above the ray hit point, so the planted foot target sits slightly above the
        /// surface.
        /// </summary>
        public float offsetFromRayHit = 0.05f;
        public bool adjustHip = true;


        /// <summary>
        /// SmoothDamp state for the hip grounding offset; each velocity must persist across frames,
        /// so every smoothed value has its own pair.
        /// </summary>
        private float yVelocityHips = 0f;
        private float smoothedOffsetHips = 0f;
        public float smoothTimeHips = 0.05f;


        private float yVelocityLeftLeg = 0f;
        private float smoothedOffsetLeftLeg = 0f;
        public float smoothTimeLeftLeg = 0.05f;

        private float yVelocityRightLeg = 0f;
        private float smoothedOffsetRightLeg = 0f;
        public float smoothTimeRightLeg = 0.05f;

       /// <summary>
       /// Blend factor for stair foot rotation while standing still; it grows by twice the frame
       /// time and resets to zero when moving.
       /// </summary>
       float timer=0f;
       
        /// <summary>
        /// One-frame world offset. It is added to the hips at the start of OnLateUpdate, half of it
        /// feeds derived bend goals, and it is zeroed after solving, so it must be set again each
        /// frame.
        /// </summary>
        public Vector3 HipsGlobalOffset { get; set; }
        /// <summary>
        /// Vertical hip shift produced by FootPlanting; OnLateUpdate applies it and then zeroes it
        /// when adjustHip is set.
        /// </summary>
        public Vector3 HipsGroundingOffset { get; set; }


        /// <summary>
        /// Must run before the updates. It caches the character, skeleton and animator, binds the
        /// chains when the skeleton has IK joints, and builds the action lists that OnUpdate
        /// checks. limbFixList is gathered from this component's own children, not the owner's.
        /// </summary>
        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            stateDrivenCharacterBase = _owner.GetComponentInChildren<StateDrivenCharacterBase>();

            bipedSkeletonInstance = _owner.GetComponentInChildren<BipedSkeletonRuntimeInstance>();

            owningAnimator = _owner.GetComponentInChildren<Animator>();
            Owner = _owner;

            if (bipedSkeletonInstance && bipedSkeletonInstance.hasIKJoints)
            {
                SetupIKLimbChains();
            }

            // OnLateUpdate later sets each LimbIK's enabled from chain.enabled and calls
            // solver.Update itself.
            foreach (LimbChainData chain in limbChains)
            {
                chain.limbIK.enabled = false;
            }

            limbFixList = GetComponentsInChildren<BipedIKLimbRollFix>();
            HipsGlobalOffset = Vector3.zero;

            ikLegStates = new List<StateDrivenCharacterBase.eHighLevelAction>();
            ikLegStates.Add(StateDrivenCharacterBase.eHighLevelAction.None);
            ikLegStates.Add(StateDrivenCharacterBase.eHighLevelAction.OnFoot);
            ikLegStates.Add(StateDrivenCharacterBase.eHighLevelAction.Crouching);
            ikLegStates.Add(StateDrivenCharacterBase.eHighLevelAction.ClimbingLadder);
            ikLegStates.Add(StateDrivenCharacterBase.eHighLevelAction.Sidling);

            ikArmStates = new List<StateDrivenCharacterBase.eHighLevelAction>();
            ikArmStates.Add(StateDrivenCharacterBase.eHighLevelAction.ClimbingLadder);
        }

        /// <summary>
        /// Points each chain's target and bendGoal at the skeleton's IK and up-vector bones. It
        /// then sets the solver chain to upper bone, middle bone and end bone, with Root as the
        /// root. The Goal bend modifier lets the bend goal position steer the bend. The goal is
        /// seeded at weight zero, and the solver is updated once with the new bones.
        /// </summary>
        private void SetupIKLimbChains()
        {
            if (bipedSkeletonInstance.hasIKJoints)
            {
                groundingJoint = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.GroundPlane).transform;
                hipsTransform = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Hips).transform;

                foreach (LimbChainData chain in limbChains)
                {
                    switch (chain.limb)
                    {
                        case LimbChain.LeftArm:
                            chain.target = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftHandIK).transform;
                            chain.bendGoal = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftElbowUpVector).transform;
                            chain.limbIK.solver.SetChain(bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftUpperArm).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftForeArm).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftHand).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Root).transform);
                            break;
                        case LimbChain.RightArm:
                            chain.target = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightHandIK).transform;
                            chain.bendGoal = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightElbowUpVector).transform;
                            chain.limbIK.solver.SetChain(bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightUpperArm).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightForeArm).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightHand).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Root).transform);
                            break;
                        case LimbChain.RightLeg:
                            chain.target = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightFootIK).transform;
                            chain.bendGoal = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightKneeUpVector).transform;
                            chain.limbIK.solver.SetChain(bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightUpperLeg).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightLowerLeg).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.RightFoot).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Root).transform);
                            break;
                        case LimbChain.LeftLeg:
                            chain.target = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftFootIK).transform;
                            chain.bendGoal = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftKneeUpVector).transform;
                            chain.limbIK.solver.SetChain(bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftUpperLeg).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftLowerLeg).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.LeftFoot).transform, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Root).transform);
                            break;
                    }

                    chain.limbIK.solver.bendModifier = IKSolverLimb.BendModifier.Goal;
                    chain.limbIK.solver.SetBendGoalPosition(chain.bendGoal.position, 0f);
                    chain.limbIK.solver.Update();
                }
            }
        }

        /// <summary>
        /// Returns true when the owning entity's timeline user has disabled the character
        /// controller or its fall. Returns false when there is no character or no such component.
        /// While it is true, leg IK weights drop to zero and foot planting computes no new offsets.
        /// </summary>
        public bool IsInTimeline()
        {
            //for example when player is in hold timeline
            if (stateDrivenCharacterBase != null)
            {
                EntityComponentTimelineUser timelineUser = stateDrivenCharacterBase.owningEntity.GetEntityComponent<EntityComponentTimelineUser>();
                if (timelineUser)
                {
                    return timelineUser.CharacterControllerFallDisabledByTimeline || timelineUser.CharacterControllerDisabledByTimeline;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the automatic weights every frame with overwrite false, so a weight a caller set
        /// with overwrite this frame is kept. Does nothing when no StateDrivenCharacterBase was
        /// found.
        /// </summary>
        public override void OnUpdate(float elapsed)
        {
            if (stateDrivenCharacterBase != null)
            {
                if(ikLegStates.Contains(stateDrivenCharacterBase.CurrentHighLevelAction) && IsInTimeline() == false)
                {
                    SetLimbWeight(LimbChain.LeftLeg, 1f, false);
                    SetLimbWeight(LimbChain.RightLeg, 1f, false);


                }
                else
                {
                    SetLimbWeight(LimbChain.LeftLeg, 0f, false);
                    SetLimbWeight(LimbChain.RightLeg, 0f, false);
                }

                // Full roll fix only outside sidling, nearly still and upright. For example,
                // forward speed 0.1 and crouch 0.2 give 1, while speed 0.3 or crouch 0.6 give 0.
                foreach (var fixRoll in limbFixList)
                {
                    foreach (var limb in fixRoll.limbs)
                    {
                        limb.fixWeight = (stateDrivenCharacterBase.CurrentHighLevelAction !=
                                         StateDrivenCharacterBase.eHighLevelAction.Sidling
                                         && stateDrivenCharacterBase.currentForwardSpeed < 0.2f
                                         && stateDrivenCharacterBase.currentCrouch < 0.5f)
                            ? 1.0f
                            : 0.0f;
                    }
                }

                if (ikArmStates.Contains(stateDrivenCharacterBase.CurrentHighLevelAction))
                {
                    SetLimbWeight(LimbChain.LeftArm, 1f, false);
                    SetLimbWeight(LimbChain.RightArm, 1f, false);
                }
                else
                {
                    SetLimbWeight(LimbChain.LeftArm, 0f, false);
                    SetLimbWeight(LimbChain.RightArm, 0f, false);
                }

                // This flag decides whether OnLateUpdate runs the stair foot rotation.
                usingStairs = ShapeManager.IsInside("stairs_zone", OwnerPositionTracker.position);
            }
        }

        /// <summary>
        /// Order matters. The hips offset and grounding joint are applied first. FootPlanting then
        /// writes leg offsets and the hip grounding offset, which is applied right after. Stair
        /// rotation writes rotation offsets, and only then are offsets merged and solvers updated.
        /// The reset at the end means every request must be renewed each frame before this runs.
        /// </summary>
        public override void OnLateUpdate(float elapsed)
        {
            if (hipsTransform != null)
            {
                hipsTransform.position += HipsGlobalOffset;
            }

            if (groundingJoint != null && groundingGameObject != null)
            {
                // Expresses groundingGameObject's rotation in the grounding joint's parent space
                // and keeps only its X euler angle, so the joint follows the object's pitch but
                // drops yaw and roll; the position is copied in world space.
                Quaternion worldRot = Quaternion.Inverse(groundingJoint.parent.rotation) * groundingGameObject.rotation;
                Vector3 euler = worldRot.eulerAngles;
                Quaternion xRot = Quaternion.Euler(new Vector3(euler[0],0,0));
                groundingJoint.localRotation = xRot;
                groundingJoint.position = groundingGameObject.position;
            }

            if (enableFootPlanting)
            {
                FootPlanting();
            }

            if (adjustHip)
            {
                if (hipsTransform != null)
                {
                    hipsTransform.position += HipsGroundingOffset;
                }
                HipsGroundingOffset = Vector3.zero;
            }
            
            if (usingStairs)
            {
                FootRotationAdjustmentForStairs();
            }

            foreach (LimbChainData chain in limbChains)
            {
                chain.limbIK.enabled = chain.enabled;

                if (chain.enabled)
                {
                    CalculateOffsets(chain);

                    // rotationOffset multiplies on the right, so it acts in the target's local
                    // frame.
                    Vector3 targetPosition = chain.target.position + chain.positionOffset;
                    Quaternion targetRotation = chain.target.rotation * chain.rotationOffset;
                    Vector3 bendPosition = chain.bendGoal.position + chain.bendGoalOffset;

                    chain.limbIK.solver.IKPosition = targetPosition;
                    chain.limbIK.solver.IKRotation = targetRotation;
                    // One weight drives position, rotation and bend goal, so a request with
                    // positionWeight 0.5 also solves rotation at 0.5, whatever its rotationWeight.
                    chain.limbIK.solver.IKPositionWeight = chain.weight;
                    chain.limbIK.solver.IKRotationWeight = chain.weight;
                    chain.limbIK.solver.SetBendGoalPosition(bendPosition, chain.weight);

                    chain.limbIK.solver.Update();
                }

                // The reset also runs for disabled chains. weight is not reset, so the last value
                // carries into the next frame unless set again.
                chain.wantedLimbChain = null;
                chain.positionOffset = Vector3.zero;
                chain.rotationOffset = Quaternion.identity;
                chain.bendGoalOffset = Vector3.zero;
                chain.setThisFrame = false;
            }

            HipsGlobalOffset = Vector3.zero;
        }

        /// <summary>
        /// Acts on the first chain whose limb matches; nothing happens if none does. With overwrite
        /// true, the weight is marked as set for this frame, and later non-overwriting calls such
        /// as OnUpdate's are ignored until OnLateUpdate clears the mark.
        /// </summary>
        public void SetLimbWeight(LimbChain chain, float weight, bool overwrite = true)
        {
            foreach (LimbChainData limbData in limbChains)
            {
                if (limbData.limb == chain)
                {
                    if (overwrite)
                    {
                        limbData.weight = weight;
                        limbData.setThisFrame = true;
                    }
                    else
                    {
                        if (!limbData.setThisFrame)
                        {
                            limbData.weight = weight;
                        }
                    }


                    break;
                }
            }
        }

        /// <summary>
        /// Merges the frame's request and stored offsets into positionOffset, rotationOffset,
        /// bendGoalOffset and weight, which OnLateUpdate then adds to the target and bend goal. A
        /// request takes precedence and replaces any offset written by foot planting or stair
        /// rotation. Without one, a weight strictly between 0.01 and 1 scales the stored offsets;
        /// otherwise they pass through unchanged.
        /// </summary>
        private void CalculateOffsets(LimbChainData limbData)
        {
            Vector3 positionOffset = new Vector3();
            Quaternion rotationOffset = Quaternion.identity;
            Vector3 bendGoalOffset = Vector3.zero;

            float weight = limbData.weight;

            if (limbData.wantedLimbChain != null)
            {
                // Transform-based requests are read again here, so the limb follows a transform
                // that moved since the request.
                if (limbData.wantedLimbChain.target != null)
                {
                    limbData.wantedLimbChain.targetPosition = limbData.wantedLimbChain.target.position;
                    limbData.wantedLimbChain.targetRotation = limbData.wantedLimbChain.target.rotation;
                }

                if (limbData.wantedLimbChain.bendGoal != null)
                {
                    limbData.wantedLimbChain.bendGoalPosition = limbData.wantedLimbChain.bendGoal.position;
                }

                // Lerping from zero by positionWeight scales the offset: a wanted position 0.2 m
                // ahead of the target with weight 0.5 gives 0.1 m.
                Vector3 wantedPositionOffset = limbData.wantedLimbChain.targetPosition - limbData.target.position;
                positionOffset = Vector3.Lerp(positionOffset, wantedPositionOffset, limbData.wantedLimbChain.positionWeight);

                // The relative rotation from the current target to the wanted rotation is blended
                // from identity by rotationWeight.
                if (limbData.wantedLimbChain.rotationWeight > 0.01f)
                {
                    Quaternion wantedRotationOffset = Quaternion.Inverse(limbData.target.rotation) * limbData.wantedLimbChain.targetRotation;
                    rotationOffset = Quaternion.Lerp(rotationOffset, wantedRotationOffset, limbData.wantedLimbChain.rotationWeight);
                }

                Vector3 wantedBendGoalOffset;

                // Bend goal priority runs in this order. First comes an offset set by
                // SetLimbGoalOffset this frame, then a non-zero wanted bend position relative to
                // the current bend goal. Otherwise the offset is derived as 30% of the position
                // offset plus half of HipsGlobalOffset. For example, a 0.2 m position offset with
                // no hips offset derives 0.06 m, which positionWeight 0.5 scales to 0.03 m.
                if (limbData.bendGoalOffset != Vector3.zero)
                {
                    wantedBendGoalOffset = limbData.bendGoalOffset;
                }
                else if (limbData.wantedLimbChain.bendGoalPosition != Vector3.zero)
                {
                    wantedBendGoalOffset = limbData.wantedLimbChain.bendGoalPosition - limbData.bendGoal.position;
                }
                else
                {
                    wantedBendGoalOffset = (wantedPositionOffset * 0.3f);
                    wantedBendGoalOffset += (HipsGlobalOffset * 0.5f);
                }

                bendGoalOffset = Vector3.Lerp(bendGoalOffset, wantedBendGoalOffset, limbData.wantedLimbChain.positionWeight);
                // The request's positionWeight replaces the chain weight; since weight is stored,
                // it stays until the next SetLimbWeight.
                weight = limbData.wantedLimbChain.positionWeight;
            }
            else if (limbData.weight > 0.01f && limbData.weight < 1.0f)
            {
                positionOffset = Vector3.Lerp(positionOffset, limbData.positionOffset, limbData.weight);
                bendGoalOffset = Vector3.Lerp(bendGoalOffset, limbData.bendGoalOffset, limbData.weight);
                rotationOffset = Quaternion.Lerp(rotationOffset, limbData.rotationOffset, limbData.weight);
            }
            else
            {
                positionOffset = limbData.positionOffset;
                rotationOffset = limbData.rotationOffset;
                bendGoalOffset = limbData.bendGoalOffset;
                weight = limbData.weight;
            }

            limbData.positionOffset = positionOffset;
            limbData.rotationOffset = rotationOffset;
            limbData.bendGoalOffset = bendGoalOffset;
            limbData.weight = weight;
        }

        /// <summary>
        /// Draws a debug cross of three axis lines, each twice scale long and centred on pos. The
        /// Vector4 values convert to Vector3, dropping w, and the lines last one frame.
        /// </summary>
        public static void DrawPoint(Vector4 pos, float scale, Color color)
        {
            Vector4 pOffset = new Vector4(scale, 0, 0, 0) + pos;
            Vector4 nOffset = new Vector4(-scale, 0, 0, 0) + pos;

            Vector4 pyOffset = new Vector4(0, scale, 0, 0) + pos;
            Vector4 nyOffset = new Vector4(0, -scale, 0, 0) + pos;

            Vector4 pzOffset = new Vector4(0, 0, scale, 0) + pos;
            Vector4 nzOffset = new Vector4(0, 0, -scale, 0) + pos;

            Debug.DrawLine(pOffset, nOffset, color);
            Debug.DrawLine(pyOffset, nyOffset, color);
            Debug.DrawLine(pzOffset, nzOffset, color);
        }

        /// <summary>
        /// Computes a vertical offset for each leg target from a ground raycast, weighted by the
        /// animator's per-foot grounded float. It then smooths each foot and the hips with
        /// SmoothDamp and writes HipsGroundingOffset for OnLateUpdate to apply. Outside a timeline
        /// the raw offsets are fresh each frame, because OnLateUpdate zeroes positionOffset after
        /// solving. Inside one they are not written, so the smoothing eases toward what they
        /// already hold.
        /// </summary>
        private void FootPlanting()
        {
            var currentState = owningAnimator.GetCurrentAnimatorStateInfo(0);
            var normalizedTime = currentState.normalizedTime % 1.0f; // Clamp to [0, 1]

            float offset = 0;

            float offsetSum = 0.0f;
            if (!IsInTimeline())
            {
                foreach (var footIK in limbChains)
                {
                    // If this is a foot (LeftLeg or RightLeg) and the foot is grounded
                    if (footIK.limb == LimbChain.LeftLeg || footIK.limb == LimbChain.RightLeg)
                    {
                        var isGrounded = footIK.limb == LimbChain.LeftLeg
                            ? owningAnimator.GetFloat("left_foot_grounded")
                            : owningAnimator.GetFloat("right_foot_grounded");
                        
                        // The ray starts 0.5 above the foot target and reaches 1.5 down, so ground
                        // from 0.5 above to 1.0 below the target is found. For example, target y
                        // 1.0, hit y 0.8, offsetFromRayHit 0.05 and grounded 1 give -0.15;
                        // grounded 0.5 gives -0.075.
                        Ray ray = new Ray(footIK.target.position + (Vector3.up * 0.5f), Vector3.down);
                        if (isGrounded > 0.0f && Physics.Raycast(ray, out RaycastHit hitInfo, 1.5f, layerMask))
                        {
                            Vector3 hitPoint = hitInfo.point;
                            hitPoint.y += offsetFromRayHit;
                            footIK.positionOffset.y = (hitPoint - footIK.target.position).y * isGrounded;
                            offsetSum += footIK.positionOffset.y;
                        }
                        else
                        {
                            footIK.positionOffset.y = 0;
                        }

                    }
                }

                // The hip target is a third of the summed foot offsets, sign kept, and only when
                // the sum exceeds 0.1 in size. For example, -0.15 plus -0.05 gives -0.2 and a hip
                // target of about -0.067, while a sum of -0.08 leaves it at zero.
                if (adjustHip && Mathf.Abs(offsetSum) > 0.1f)
                {
                    offset = Mathf.Abs(offsetSum) / 3;
                    offset = offsetSum > 0 ? offset : -offset;
                }
            }
            // Apply smoothing for the hips
            smoothedOffsetHips = Mathf.SmoothDamp(smoothedOffsetHips, offset, ref yVelocityHips, smoothTimeHips);

            // Apply smoothing for each foot
            foreach (var footIK in limbChains)
            {
                // Check if it's the left foot
                if (footIK.limb == LimbChain.LeftLeg)
                {
                    // Each foot keeps its own SmoothDamp state, so the smoothed value trails the
                    // raw one by roughly its smooth time and replaces it in positionOffset.
                    smoothedOffsetLeftLeg = Mathf.SmoothDamp(smoothedOffsetLeftLeg, footIK.positionOffset.y, ref yVelocityLeftLeg, smoothTimeLeftLeg);
                    footIK.positionOffset.y = smoothedOffsetLeftLeg;
                }
                // Check if it's the right foot
                else if (footIK.limb == LimbChain.RightLeg)
                {
                    smoothedOffsetRightLeg = Mathf.SmoothDamp(smoothedOffsetRightLeg, footIK.positionOffset.y, ref yVelocityRightLeg, smoothTimeRightLeg);
                    footIK.positionOffset.y = smoothedOffsetRightLeg;
                }
            }

            HipsGroundingOffset = new Vector3(0, smoothedOffsetHips, 0);
        }

        /// <summary>
        /// Acts only while the layer-0 state is tagged loco. Since the solver uses target.rotation
        /// times the offset, the desired offset makes the final IK rotation target.localRotation
        /// times the tracker's rotation. When nearly still, with velocity sqrMagnitude below 0.2,
        /// both feet blend to it as timer grows. When moving, the feet alternate on a schedule over
        /// the normalised loop time.
        /// </summary>
        void FootRotationAdjustmentForStairs()
        {
            var currentState = owningAnimator.GetCurrentAnimatorStateInfo(0);
            if (currentState.IsTag("loco"))
            {
                Vector3 velocity = owningAnimator.velocity; // Character's velocity
                if (velocity.sqrMagnitude < 0.2f)
                {
                    // rotationOffset was reset to identity after the last solve, so this lerps
                    // from identity. Timer rises by 2 × deltaTime and Quaternion.Lerp clamps it,
                    // so the blend is halfway after 0.25 s and full after 0.5 s.
                    for (int footIndex = 0; footIndex < limbChains.Count; footIndex++)
                    {
                        LimbChainData footIK = limbChains[footIndex];
                        // Determine if this is the left or right foot
                        if (footIK.limb == LimbChain.LeftLeg || footIK.limb == LimbChain.RightLeg)
                        {
                            Quaternion desiredRotation = Quaternion.Inverse(footIK.target.rotation) * footIK.target.localRotation * stateDrivenCharacterBase.OwnerPositionTracker.rotation;
                            footIK.rotationOffset = Quaternion.Lerp(footIK.rotationOffset, desiredRotation, timer);
                        }
                    }

                    timer += Time.deltaTime*2;
                    return;
                }

                // Moving restarts the standing blend from zero next time.
                timer = 0;

                var normalizedTime = currentState.normalizedTime % 1.0f;

                foreach (var footIK in limbChains)
                {
                    // Right foot rotation adjustment
                    if (footIK.limb == LimbChain.RightLeg)
                    {
                        Quaternion desiredRotation = Quaternion.Inverse(footIK.target.rotation) * footIK.target.localRotation * stateDrivenCharacterBase.OwnerPositionTracker.rotation;

                        // The right foot gets the full rotation before 0.24 and after 0.92. It
                        // fades out over 0.24–0.44, has none over 0.44–0.72 (and at exactly 0.24),
                        // and fades in over 0.72–0.92. At 0.82 the factor is (0.82 − 0.72) / 0.2 =
                        // 0.5.
                        if (normalizedTime < 0.24f || normalizedTime > 0.92f)
                        {
                            footIK.rotationOffset = desiredRotation;
                        }
                        else if(normalizedTime > 0.72 && normalizedTime <= 0.92f)
                        {
                            footIK.rotationOffset = Quaternion.Lerp(Quaternion.identity, desiredRotation, (normalizedTime - 0.72f) / 0.2f);
                        }
                        else if(normalizedTime > 0.24f && normalizedTime <= 0.44f)
                        {
                            footIK.rotationOffset = Quaternion.Lerp(desiredRotation, Quaternion.identity, (normalizedTime - 0.24f) / 0.2f);
                        }
                        else
                        {
                            footIK.rotationOffset = Quaternion.identity;
                        }

                    }
                    // Left foot rotation adjustment
                    else if (footIK.limb == LimbChain.LeftLeg)
                    {
                        Quaternion desiredRotation = Quaternion.Inverse(footIK.target.rotation) * footIK.target.localRotation * stateDrivenCharacterBase.OwnerPositionTracker.rotation;

                        // The left foot is the mirror. It gets the full rotation over 0.44–0.72,
                        // fades out over 0.72–0.92, fades in over 0.24–0.44, and has none
                        // otherwise. At 0.82 it is half out while the right foot is half in.
                        if (normalizedTime > 0.44f && normalizedTime < 0.72f)
                        {
                            footIK.rotationOffset = desiredRotation;
                        }
                        else if(normalizedTime > 0.72 && normalizedTime <= 0.92f)
                        {
                            footIK.rotationOffset = Quaternion.Lerp(desiredRotation, Quaternion.identity, (normalizedTime - 0.72f) / 0.2f);
                        }
                        else if(normalizedTime > 0.24f && normalizedTime <= 0.44f)
                        {
                            footIK.rotationOffset = Quaternion.Lerp(Quaternion.identity, desiredRotation, (normalizedTime - 0.24f) / 0.2f);
                        }
                        else
                        {
                            footIK.rotationOffset = Quaternion.identity;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Finds the first chain whose part matches and forwards to SetLimbTarget by that chain's
        /// limb; with no match nothing happens.
        /// </summary>
        public void SetBipedLimbTarget(BipedIKLerp.eIKPart bipedPart, Transform target, float positionWeight, float rotationWeight = 0f, Transform bendGoal=null)
        {
            foreach (LimbChainData limbData in limbChains)
            {
                if (limbData.part == bipedPart)
                {
                    SetLimbTarget(limbData.limb, target, positionWeight, rotationWeight, bendGoal);
                    break;
                }
            }
        }

        /// <summary>
        /// target must not be null; its pose is read here and again each frame in CalculateOffsets.
        /// The request lasts one frame.
        /// </summary>
        public void SetLimbTarget(LimbChain chain, Transform target, float positionWeight, float rotationWeight = 0f, Transform bendGoal=null)
        {
            // Only the first chain with the limb receives the request, and a second call in the
            // same frame replaces it. Without a bendGoal the wanted bend position stays zero, so
            // CalculateOffsets derives the bend offset.
            foreach (LimbChainData limbData in limbChains)
            {
                if (limbData.limb == chain)
                {
                    Vector3 bendGoalPosition = Vector3.zero;
                    if(bendGoal != null)
                    {
                        bendGoalPosition = bendGoal.position;
                    }

                    limbData.wantedLimbChain = new LimbChainWantedData
                    {
                        target = target,
                        bendGoal = bendGoal,
                        targetPosition = target.position,
                        targetRotation = target.rotation,
                        positionWeight = positionWeight,
                        rotationWeight = rotationWeight,
                        bendGoalPosition = bendGoalPosition,
                    };
                    break;
                }
            }
        }

        /// <summary>
        /// Fixed-pose request with no transforms, so the given values are used as they are. The
        /// default zero bendGoalPosition makes CalculateOffsets derive the bend offset, and the
        /// default rotationWeight of 0 leaves rotation untouched; the request lasts one frame.
        /// </summary>
        public void SetLimbTarget(LimbChain chain, Vector3 targetPosition, float positionWeight, Quaternion targetRotation, float rotationWeight = 0f, Vector3 bendGoalPosition = default)
        {
            foreach (LimbChainData limbData in limbChains)
            {
                if (limbData.limb == chain)
                {
                    limbData.wantedLimbChain = new LimbChainWantedData
                    {
                        targetPosition = targetPosition,
                        targetRotation = targetRotation,
                        positionWeight = positionWeight,
                        rotationWeight = rotationWeight,
                        bendGoalPosition = bendGoalPosition,
                    };
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the bend-goal offset on every chain with this limb, unlike the other setters, which
        /// stop at the first. It wins over a request's bend goal in CalculateOffsets and is cleared
        /// after the frame's solve.
        /// </summary>
        public void SetLimbGoalOffset(LimbChain limb, Vector3 globalOffset)
        {
            foreach (LimbChainData limbData in limbChains)
            {
                if (limbData.limb == limb)
                {
                    limbData.bendGoalOffset = globalOffset;
                }
            }
        }
    }
}
