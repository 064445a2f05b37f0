/*
 * Once the game and main player are ready, an instance flagged as focus registers itself every
 * frame as the current camera helper in the game settings. It also exposes a skeleton bone for the
 * camera to follow, falling back to the look-at transform.
 */
using UnityEngine;

namespace brivatia
{
    public class CameraTargetHelper : MonoBehaviour
    {
        [Header("Here we define what the camera should follow/look at on the player")]
        public bool weAreCameraFocus = true;

        [Header("MainPlayerLook uses:")]
        public Transform lookAtTransform;

        [Header("MainPlayerRoot uses:")]
        public Transform followTransform;

        [Header("MainPlayerBone uses:")]
        public BipedSkeletonDefinition.eBone followBone = BipedSkeletonDefinition.eBone.Spine1;
        public BipedSkeletonRuntimeInstance runtimeSkeletonInstance;

        BipedSkeletonDefinition.eBone boneUsed;
        Transform followBoneRuntimeTransform;
        public Transform followBoneTransform
        {
            get { return followBoneRuntimeTransform; }
        }

        void Update()
        {
            if (weAreCameraFocus && AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                AppManagerSomerville.singleton.gameSettings.currentCameraHelper = this;

                if (runtimeSkeletonInstance && runtimeSkeletonInstance.IsReady)
                {
                    // The bone is fetched only when followBone differs from boneUsed, which starts
                    // at the enum's zero value.
                    if(boneUsed != followBone)
                    {
                        followBoneRuntimeTransform = runtimeSkeletonInstance.GetBone(followBone, false).transform;
                        boneUsed = followBone;
                    }
                }

                // Until a bone has been found, followBoneTransform points at lookAtTransform.
                if (followBoneRuntimeTransform == null)
                {
                    followBoneRuntimeTransform = lookAtTransform;
                }
            }
        }
    }
}
