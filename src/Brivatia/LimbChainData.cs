/*
 * Per-limb IK settings for a FinalIK LimbIK, saved by Unity, and a separate holder for a requested
 * target pose with its position and rotation weights.
 */
using System;
using UnityEngine;

using RootMotion.FinalIK;

namespace brivatia
{
    [Serializable]
    public class LimbChainData
    {
        public LimbIK limbIK;
        public BipedIKLerp.eIKPart part = BipedIKLerp.eIKPart.Body;

        public LimbChain limb;

        public bool enabled;
        public Transform target;
        public Transform bendGoal;

        public bool setThisFrame;

        public Vector3 positionOffset;
        /// <summary>
        /// Defaults to identity, not the all-zero quaternion a new field would otherwise get.
        /// </summary>
        public Quaternion rotationOffset = Quaternion.identity;
        public Vector3 bendGoalOffset;
        /// <summary>
        /// Shown in the inspector as a 0 to 1 slider.
        /// </summary>
        [Range(0f, 1f)]
        public float weight;

        /// <summary>
        /// LimbChainWantedData has no Serializable attribute, so Unity does not save this field
        /// with the rest of the class.
        /// </summary>
        public LimbChainWantedData wantedLimbChain;
    };

    public class LimbChainWantedData
    {
        public Transform target;
        public Transform bendGoal;

        public Vector3 targetPosition;
        public float positionWeight;
        /// <summary>
        /// Defaults to identity, so it starts as a valid rotation.
        /// </summary>
        public Quaternion targetRotation = Quaternion.identity;
        public float rotationWeight;
        public Vector3 bendGoalPosition;
    };
}
