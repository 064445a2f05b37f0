/*
 * Holds, as inspector-set data on the skeleton's parent object, the naming scheme and bone
 * basenames that BipedSkeletonRuntimeInstance uses to find bones by name in a character hierarchy.
 * The eBone enumeration is the shared key: its integer values index the runtime instance's bone
 * and pre-IK arrays and this class's idle offsets, and Total sizes those arrays. skeletonType
 * decides whether the quadruped-only bones are searched for at all.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Names and sets up a biped-like character skeleton.
    /// Used on the skeleton-parent object.
    /// </summary>
    public class BipedSkeletonDefinition : MonoBehaviour
    {
        /// <summary>
        /// Each value is used as an array index, so new bones belong before Total; inserting one in
        /// the middle shifts the indices that offsetsAtIdle entries line up with.
        /// </summary>
        public enum eBone
        {
            /// <summary>
            /// No name lookup ever fills slot 0, so None works as the "no bone" value, as in
            /// aimThisBone's default.
            /// </summary>
            None = 0,
            LeftHand,
            RightHand,
            Hips,
            LeftFoot,
            RightFoot,
            Root,
            LeftUpperLeg,
            LeftLowerLeg,
            RightUpperLeg,
            RightLowerLeg,
            LeftUpperArm,
            LeftForeArm,
            RightUpperArm,
            RightForeArm,
            Head,
            Spine1,
            Spine2,
            Spine3,
            LeftShoulder,
            RightShoulder,
            Neck,
            ObjectWithAnimatorComponent,
            RightHandProp,
            Spine4,
            LeftBallOfFoot,
            RightBallOfFoot,
            Attach,
            MBackProp,

            // Quad
            Jaw,
            Neck1,
            Neck2,
            Nose,
            GroundPlane,
            RightFootIK,
            RightKneeUpVector,
            RightHandIK,
            RightElbowUpVector,
            LeftFootIK,
            LeftKneeUpVector,
            LeftHandIK,
            LeftElbowUpVector,
            LHipProp,

            // More quad
            Spine5,
            Spine6,
            Neck3,
            Neck4,
            LeftHandProp,
            Shield,



            /// <summary>
            /// Not a bone: its value is the bone count, used to size the per-bone arrays and to
            /// bound loops over every bone.
            /// </summary>
            Total,
        }

        /// <summary>
        /// Quadruped makes the runtime instance also resolve Neck3, Neck4 and Spine6;
        /// DebugDrawSkeleton draws only for BipedHumanoid.
        /// </summary>
        public enum eSkeletonType
        {
            BipedHumanoid,
            Quadruped,
        }

        public eSkeletonType skeletonType = eSkeletonType.BipedHumanoid;

        [Header("Aim IK Auto Setup - e.g. Spine1+Spine2+Spine3+RightShoulder+RightUpperArm+RightForeArm+RightHand")]
        public bool setUpAimIK = false;
        public List<eBone> aimBoneChain = null;
        public List<float> aimBoneChainWeights = null;
        public eBone aimThisBone = eBone.None;

        /// <summary>
        /// Read by GetIdlePositionOfBone at index (int)eBone, rotated by the caller's base rotation
        /// and added to its base position. Bones at or past the array length get no offset; e.g. a
        /// 3-entry array offsets only None, LeftHand and RightHand.
        /// </summary>
        [Header("Here was can define an idle stance - used to get bone positions at rest")]
        public Vector3[] offsetsAtIdle = null;

        /// <summary>
        /// FindAsset first seeks prefix + basename + postfix, then prefix + basename; e.g. for
        /// "L_hand" it tries the name ending in "L_hand_skel" before the one ending in "L_hand".
        /// </summary>
        [Header("How is this skeleton named:")]
        public string prefix = "john:";
        public string postfix = "_skel";

        /// <summary>
        /// Each string is a basename passed to SetUpBone, and an empty one leaves that bone
        /// unresolved. The IK and up-vector names are looked up only when the runtime instance has
        /// hasIKJoints set.
        /// </summary>
        [Header("Arms")]
        public string leftShoulder = "L_shoulder";
        public string leftUpperArm = "L_arm";
        public string leftForeArm = "L_elbow";
        public string leftHand = "L_hand";
        public string leftHandIK = "L_hand_ik";
        public string leftElbowUpVector = "L_elbow_ik";
        public string leftHandProp = ""; // Currently empty

        public string rightShoulder = "R_shoulder";
        public string rightUpperArm = "R_arm";
        public string rightForeArm = "R_elbow";
        public string rightHand = "R_hand";
        public string rightHandProp = "R_hand_prop";
        public string rightHandIK = "R_hand_ik";
        public string rightElbowUpVector = "R_elbow_ik";

        /// <summary>
        /// The foot IK, knee up-vector and groundPlane names also depend on hasIKJoints.
        /// </summary>
        [Header("Legs")]
        public string leftUpperLeg = "L_leg";
        public string leftLowerLeg = "L_knee";
        public string leftFoot = "L_foot";
        public string leftBallOfFoot = "L_ball";
        public string leftFootIK = "L_foot_ik";
        public string leftKneeUpVector = "L_knee_ik";

        public string rightUpperLeg = "R_leg";
        public string rightLowerLeg = "R_knee";
        public string rightFoot = "R_foot";
        public string rightBallOfFoot = "R_ball";
        public string rightFootIK = "R_foot_ik";
        public string rightKneeUpVector = "R_knee_ik";

        public string groundPlane = "ground_plane";

        [Header("Misc")]
        public string hips = "hips";
        public string spine1 = "spine_1";
        public string spine2 = "";
        public string spine3 = "spine_3";
        public string spine4 = "spine_4";
        public string root = "ROOT";
        public string neck = "spine_5";
        public string head = "head";
        public string attach = "attach";
        public string MBackProp = "M_back_prop";
        public string LHipProp = "L_hip_prop";
        public string AnimDrivenIKParameter_RightHandWeight = "";
        public string AnimDrivenIKParameter_LeftHandWeight = "";
        public string AnimDrivenParameter_PropAttachSpeed = "AD_Attach_Speed";

        [Header("When idle where would the elbow goals be - used for IK hand rail placement")]
        public Vector3 idleElbowGoalLeft = new Vector3(-0.4f, 1.2f, 0.2f);
        public Vector3 idleElbowGoalRight = new Vector3(0.4f, 1.2f, 0.2f);

        // Quad Extended:
        public string jaw = "";
        /// <summary>
        /// jaw, neck1, neck2 and nose are looked up for both skeleton types, and neck3, neck4 and
        /// spine6 only for Quadruped, all with the error flag off. shield is looked up with it on.
        /// </summary>
        public string neck1 = "";
        public string neck2 = "";
        public string neck3 = "";
        public string neck4 = "";
        public string nose = "";
        public string spine5 = "";
        public string spine6 = "";
        public string shield = "";
    }
}
