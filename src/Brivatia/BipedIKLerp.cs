/*
 * Static helpers connect a limb or bone enumeration to a FinalIK FullBodyBipedIK rig.
 * HelperSetIKSolver points the effector or bend constraint for an eIKPart at a target transform
 * with the given weights. The two HelperGetIKSolver overloads return the transform in the rig's
 * references that stands for an eIKPart or a BipedSkeletonDefinition.eBone. Each helper logs an
 * error for a value its switch does not handle. The component's own fields hold per-instance
 * settings: the limb, how the target is treated, the target, an enable flag, and a curve with its
 * distance and scale.
 */
using System;
using RootMotion.FinalIK;
using UnityEngine;
using Random = UnityEngine.Random;


namespace brivatia
{
	public class BipedIKLerp : MonoBehaviour
	{
		public enum eIKPart
		{
			LeftFoot,
			RightFoot,
			LeftHand,
			RightHand,
			Body,
			LeftKneeGoal,
			RightKneeGoal,
			LeftElbowGoal,
			RightElbowGoal,
			LeftShoulder,
			RightShoulder,
			/// <summary>
			/// Total comes after the last real part and has no case in either eIKPart helper, so
			/// passing it logs an error.
			/// </summary>
			Total
		}

		public enum eTargetType
		{
			RelativeToFeature,
			RelativeToPlayer,
			UseWorldPositionAndRotationOfTarget
		}

		public eIKPart targetLimb;
		public eTargetType targetType;
		public Transform target;
		public bool isEnabled = true;
		public float distanceAppliedOver = 1.0f;
		public float curveScale = 1.0f;
		public AnimationCurve lerpCurve;


		/// <summary>
		/// Writes into fullBodyBipedIK's solver in place and returns nothing. The weights are
		/// stored as given, with no clamping here.
		/// </summary>
		public static void HelperSetIKSolver(FullBodyBipedIK fullBodyBipedIK, Transform targetTransform, eIKPart limb,
											 float positionWeight, float rotationWeight)
		{
			switch (limb)
			{
				case eIKPart.LeftHand:
					fullBodyBipedIK.solver.leftHandEffector.target = targetTransform;
					fullBodyBipedIK.solver.leftHandEffector.positionWeight = positionWeight;
					fullBodyBipedIK.solver.leftHandEffector.rotationWeight = rotationWeight;
					// Hands also set the arm mapping's maintainRotationWeight to the complement of
					// rotationWeight. For example, 0.25 gives 0.75, so the two always sum to one.
					fullBodyBipedIK.solver.leftArmMapping.maintainRotationWeight = 1f - rotationWeight;
					break;

				case eIKPart.LeftElbowGoal:
					// Elbow and knee goals set a bend goal and use only positionWeight as the
					// constraint weight. rotationWeight is not read for them.
					fullBodyBipedIK.solver.leftArmChain.bendConstraint.bendGoal = targetTransform;
					fullBodyBipedIK.solver.leftArmChain.bendConstraint.weight = positionWeight;
					break;

				case eIKPart.RightHand:
					fullBodyBipedIK.solver.rightHandEffector.target = targetTransform;
					fullBodyBipedIK.solver.rightHandEffector.positionWeight = positionWeight;
					fullBodyBipedIK.solver.rightHandEffector.rotationWeight = rotationWeight;
					fullBodyBipedIK.solver.rightArmMapping.maintainRotationWeight = 1f - rotationWeight;
					break;

				case eIKPart.RightElbowGoal:
					fullBodyBipedIK.solver.rightArmChain.bendConstraint.bendGoal = targetTransform;
					fullBodyBipedIK.solver.rightArmChain.bendConstraint.weight = positionWeight;
					break;

				case eIKPart.LeftFoot:
					// Feet, body and shoulders set the target, position weight and rotation weight
					// on their effector, without touching any mapping.
					fullBodyBipedIK.solver.leftFootEffector.target = targetTransform;
					fullBodyBipedIK.solver.leftFootEffector.positionWeight = positionWeight;
					fullBodyBipedIK.solver.leftFootEffector.rotationWeight = rotationWeight;
					break;

				case eIKPart.LeftKneeGoal:
					fullBodyBipedIK.solver.leftLegChain.bendConstraint.bendGoal = targetTransform;
					fullBodyBipedIK.solver.leftLegChain.bendConstraint.weight = positionWeight;
					break;

				case eIKPart.RightFoot:
					fullBodyBipedIK.solver.rightFootEffector.target = targetTransform;
					fullBodyBipedIK.solver.rightFootEffector.positionWeight = positionWeight;
					fullBodyBipedIK.solver.rightFootEffector.rotationWeight = rotationWeight;
					break;

				case eIKPart.RightKneeGoal:
					fullBodyBipedIK.solver.rightLegChain.bendConstraint.bendGoal = targetTransform;
					fullBodyBipedIK.solver.rightLegChain.bendConstraint.weight = positionWeight;
					break;

				case eIKPart.Body:
					fullBodyBipedIK.solver.bodyEffector.target = targetTransform;
					fullBodyBipedIK.solver.bodyEffector.positionWeight = positionWeight;
					fullBodyBipedIK.solver.bodyEffector.rotationWeight = rotationWeight;
					break;

				case eIKPart.LeftShoulder:
					fullBodyBipedIK.solver.leftShoulderEffector.target = targetTransform;
					fullBodyBipedIK.solver.leftShoulderEffector.positionWeight = positionWeight;
					fullBodyBipedIK.solver.leftShoulderEffector.rotationWeight = rotationWeight;
					break;

				case eIKPart.RightShoulder:
					fullBodyBipedIK.solver.rightShoulderEffector.target = targetTransform;
					fullBodyBipedIK.solver.rightShoulderEffector.positionWeight = positionWeight;
					fullBodyBipedIK.solver.rightShoulderEffector.rotationWeight = rotationWeight;
					break;

				default:
					{
						// Reached for Total or any value outside the enumeration. The solver is
						// left unchanged.
						Debug.LogError($"Unknown IK limb - {limb}");
						break;
					}
			}
		}

		/// <summary>
		/// Returns the rig bone tied to each part. Goals give the limb's middle bone (forearm or
		/// calf), Body gives the pelvis, and shoulders give the upper arm.
		/// </summary>
		public static Transform HelperGetIKSolver(FullBodyBipedIK fullBodyBipedIK, eIKPart limb)
		{
			switch (limb)
			{
				case eIKPart.LeftHand:
					return fullBodyBipedIK.references.leftHand;

				case eIKPart.LeftElbowGoal:
					return fullBodyBipedIK.references.leftForearm;

				case eIKPart.RightHand:
					return fullBodyBipedIK.references.rightHand;

				case eIKPart.RightElbowGoal:
					return fullBodyBipedIK.references.rightForearm;

				case eIKPart.LeftFoot:
					return fullBodyBipedIK.references.leftFoot;

				case eIKPart.LeftKneeGoal:
					return fullBodyBipedIK.references.leftCalf;

				case eIKPart.RightFoot:
					return fullBodyBipedIK.references.rightFoot;

				case eIKPart.RightKneeGoal:
					return fullBodyBipedIK.references.rightCalf;

				case eIKPart.Body:
					return fullBodyBipedIK.references.pelvis;

				case eIKPart.LeftShoulder:
					return fullBodyBipedIK.references.leftUpperArm;

				case eIKPart.RightShoulder:
					return fullBodyBipedIK.references.rightUpperArm;

				default:
					{
						Debug.LogError($"Unknown IK limb - {limb}");
						// Returns null for an unhandled part, unlike the eBone overload, which
						// falls back to the root.
						return null;
					}
			}
		}

		/// <summary>
		/// Maps a skeleton bone to a FinalIK reference. Several bones share a transform:
		/// LeftShoulder and LeftUpperArm both give leftUpperArm, and RightHandProp gives rightHand.
		/// </summary>
		public static Transform HelperGetIKSolver(FullBodyBipedIK fullBodyBipedIK, BipedSkeletonDefinition.eBone limb)
		{
			switch (limb)
			{
				case BipedSkeletonDefinition.eBone.LeftHand:
					return fullBodyBipedIK.references.leftHand;

				case BipedSkeletonDefinition.eBone.RightHand:
					return fullBodyBipedIK.references.rightHand;

				case BipedSkeletonDefinition.eBone.Hips:
					return fullBodyBipedIK.references.pelvis;

				case BipedSkeletonDefinition.eBone.LeftFoot:
					return fullBodyBipedIK.references.leftFoot;

				case BipedSkeletonDefinition.eBone.RightFoot:
					return fullBodyBipedIK.references.rightFoot;

				case BipedSkeletonDefinition.eBone.Root:
					return fullBodyBipedIK.references.root;

				case BipedSkeletonDefinition.eBone.LeftUpperLeg:
					return fullBodyBipedIK.references.leftThigh;

				case BipedSkeletonDefinition.eBone.LeftLowerLeg:
					return fullBodyBipedIK.references.leftCalf;

				case BipedSkeletonDefinition.eBone.RightUpperLeg:
					return fullBodyBipedIK.references.rightThigh;

				case BipedSkeletonDefinition.eBone.RightLowerLeg:
					return fullBodyBipedIK.references.rightCalf;

				case BipedSkeletonDefinition.eBone.LeftUpperArm:
					return fullBodyBipedIK.references.leftUpperArm;

				case BipedSkeletonDefinition.eBone.LeftForeArm:
					return fullBodyBipedIK.references.leftForearm;

				case BipedSkeletonDefinition.eBone.RightUpperArm:
					return fullBodyBipedIK.references.rightUpperArm;

				case BipedSkeletonDefinition.eBone.RightForeArm:
					return fullBodyBipedIK.references.rightForearm;

				case BipedSkeletonDefinition.eBone.Head:
					return fullBodyBipedIK.references.head;

				case BipedSkeletonDefinition.eBone.Spine1:
					// Spine1 to Spine4 index spine[0] to spine[3], so each needs the spine array
					// to hold at least that many entries. Otherwise the index throws
					// IndexOutOfRangeException.
					return fullBodyBipedIK.references.spine[0];

				case BipedSkeletonDefinition.eBone.Spine2:
					return fullBodyBipedIK.references.spine[1];

				case BipedSkeletonDefinition.eBone.Spine3:
					return fullBodyBipedIK.references.spine[2];

				case BipedSkeletonDefinition.eBone.LeftShoulder:
					return fullBodyBipedIK.references.leftUpperArm;

				case BipedSkeletonDefinition.eBone.RightShoulder:
					return fullBodyBipedIK.references.rightUpperArm;

	  			case BipedSkeletonDefinition.eBone.Neck:
					// Neck takes the last spine entry. With three spine bones that is spine[2],
					// the same transform Spine3 returns.
					return fullBodyBipedIK.references.spine[fullBodyBipedIK.references.spine.Length - 1];

	  			case BipedSkeletonDefinition.eBone.RightHandProp:
					return fullBodyBipedIK.references.rightHand;

	  			case BipedSkeletonDefinition.eBone.Spine4:
					return fullBodyBipedIK.references.spine[3];

				default:
					{
						Debug.LogError($"Unknown IK limb - {limb}");
						// An unhandled bone falls back to the root transform instead of null, so
						// callers get a transform whenever references.root is set.
						return fullBodyBipedIK.references.root;
					}
			}
		}
	}
}
