/*
 * Polls each frame until the biped skeleton instance is ready, then fills each Amplifier body's
 * transform and relativeTo from bones in the list and stops updating.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using RootMotion.FinalIK;

namespace brivatia
{
    public class FinalIKAmplifierHelper : MonoBehaviour
    {
        [Header("Amplifier to initialise")]
        public Amplifier amplifier;

        [Header("Where we find the bone data")]
        public BipedSkeletonRuntimeInstance bipedSkeletonRuntimeInstance;

        [Header("Body bones to be filled in")]
        public List<BipedSkeletonDefinition.eBone> bones;

        void Update()
        {
            if (!bipedSkeletonRuntimeInstance.IsReady) return;

            // Disabled before the size check, so a mismatch is reported once and never retried.
            enabled = false;

            Int32 currBoneIndex = 0;

            // The list holds a pair per body: even entries give the body's bone and odd entries
            // the bone it is relative to, so 3 bodies need exactly 6 entries.
            if ((amplifier.bodies.Length*2) != bones.Count)
            {
                DebugManager.PostError("FinalIKAmplifierHelper {0} has bone mis-match with Amplifier we are trying to fill in!");
                return;
            }

            for (Int32 i = 0; i < amplifier.bodies.Length; ++i)
            {
                amplifier.bodies[i].transform = bipedSkeletonRuntimeInstance.GetBone(bones[currBoneIndex++]).transform;
                amplifier.bodies[i].relativeTo = bipedSkeletonRuntimeInstance.GetBone(bones[currBoneIndex++]).transform;
            }
        }
    }
}
