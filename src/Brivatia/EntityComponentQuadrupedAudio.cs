/*
 * Plays footstep sounds for a four-legged entity whenever its footstep detector reports a foot,
 * and feeds the animator's velocity into a locomotion speed RTPC. OnOwnerInitialised subscribes to
 * the detector, registers an audio object, builds the footstep asset and takes the animator when
 * the owner is an EntityAnimated. OnOwnerDestroyed unregisters and unsubscribes. The RTPC is
 * refreshed in OnUpdate, or in OnDebugUpdate while the owner's entity update is disabled.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentQuadrupedAudio : EntityComponent
    {
        #region Serialized

        [Header("Footsteps")]
        public AK.Wwise.Event footstepEvent = null;
        public AK.Wwise.RTPC footstepImpactSpeedRtpc = null;

        [Header("Footstep Materials")]
        public AK.Wwise.Switch defaultSurfaceMaterial = null;

        [Header("Locomotion Parameters")]
        public AK.Wwise.RTPC locomotionSpeedRtpc = null;

        #endregion

        private EntityComponentFootstepDetector footstepDetector;
        AudioObject audioObject = null;
        Brivatia.SoundAsset footstepSoundAsset = null;
        Animator ownerAnimator = null;
        float prevLocomotionSpeed = 0f;

        #region API 

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            footstepDetector = _owner.GetEntityComponent<EntityComponentFootstepDetector>();
            if (footstepDetector)
            {
                footstepDetector.footstepDetectedEvent += OnFootstepDetected;
            }

            audioObject = AudioObjectManager.Register(_owner.gameObject);

            footstepSoundAsset = Brivatia.SoundAssetUtils.CreateDynamicSoundAsset(footstepEvent);

            EntityAnimated ownerEntityAnimated = _owner as EntityAnimated;
            if (ownerEntityAnimated != null)
            {
                ownerAnimator = ownerEntityAnimated.SpawnedAnimatorInstance;
            }
        }

        public override void OnOwnerDestroyed()
        {
            if (audioObject != null)
            {
                AudioObjectManager.Unregister(audioObject.gameObject);
                audioObject = null;
            }

            if (footstepDetector)
            {
                footstepDetector.footstepDetectedEvent -= OnFootstepDetected;
            }

            base.OnOwnerDestroyed();
        }

        private void OnFootstepDetected(int footIndex, EntityComponentFootstepDetector.FootInfo footInfo)
        {
            // The surface switch is set only on a report where the foot just hit the ground,
            // falling back to the default switch when no material is given. Other reports keep the
            // last switch but still set impact speed and play a footstep.
            if (footInfo.justHitGround)
            {
                if (footInfo.surfaceMaterial)
                {
                    footInfo.surfaceMaterial.AudioSurfaceMaterial.SetValue(audioObject.gameObject);
                }
                else
                {
                    defaultSurfaceMaterial.SetValue(audioObject.gameObject);
                }
            }
            SetRTPC.SetValueWithParameters(footInfo.impactSpeed, footstepImpactSpeedRtpc, false, audioObject);
            Brivatia.SoundManager.PlaySound(footstepSoundAsset, audioObject.handleId);
        }

        private void UpdateLocomotionParameters()
        {
            float locomotionSpeed = 0f;
            // Without an animator the speed stays 0, which equals the initial previous value, so
            // the RTPC is never sent.
            if (ownerAnimator)
            {
                locomotionSpeed = ownerAnimator.velocity.magnitude;
            }
            if (locomotionSpeed != prevLocomotionSpeed)
            {
                SetRTPC.SetValueWithParameters(locomotionSpeed, locomotionSpeedRtpc, false, audioObject);
            }
            prevLocomotionSpeed = locomotionSpeed;
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            if (elapsed <= 0f)
            {
                return;
            }

            UpdateLocomotionParameters();
        }

        public override void OnDebugUpdate(float elapsed)
        {
            base.OnDebugUpdate(elapsed);

            // Keeps the RTPC current while the regular update is switched off for this owner.
            if (GetOwner().disableEntityUpdate)
            {
                UpdateLocomotionParameters();
            }
        }

        #endregion
    }
}
