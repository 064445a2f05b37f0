/*
 * Plays a drone's looping locomotion and eye-movement sounds, plus a sediment-cleaning sound, on
 * one registered audio object. These are driven by the rolling mover's velocity, the eye
 * transform's angular speed and the drone core's mode. OnOwnerInitialised registers the object,
 * builds dynamic sound assets from the serialized events and starts the two loops. OnUpdate then
 * refreshes the surface switch and the RTPCs and starts or stops the cleaning sound. Disabling
 * stops every instance, enabling restarts the two loops, and OnOwnerDestroyed stops them and
 * unregisters the object.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentDroneAudio : EntityComponent
    {
        #region Serialized Variables

        [Header("Locomotion")]
        public AK.Wwise.Event droneLocomotionEvent = null;
        public AK.Wwise.RTPC droneLocomotionSpeedRtpc = null;

        [Header("Eye Movement")]
        public Transform eyeTransform = null;
        public AK.Wwise.Event eyeMovementEvent = null;
        public AK.Wwise.RTPC eyeMovementSpeedRTPC = null;

		[Tooltip("The angular speed (degrees per second) noise floor to apply to head movement. Move speed below this threshold will not register as movement, to iron out jitter in the animation.")]
		[Min(0f)]
        public float minAngularSpeedForEyeMovement = 60f;

		[Header("Sediment Cleaning")]
		public AK.Wwise.Event sedimentCleaningStartEvent = null;
		public AK.Wwise.Event sedimentCleaningStopEvent = null;

        [Header("Audio Animation Events")]
        public AudioAnimationEventListener audioEventListener = null;

		[Header("Occlusion")]
		[Tooltip("Should this Drone's audio respond to occlusion testing?")]
		public bool doOcclusionTesting = true;

		#endregion

		EntityComponentRollingMover rollingMover = null;
        EntityComponentDroneCore droneCore = null;
        AudioObject audioObject = null;
        /// <summary>
        /// Dynamic assets are created once at initialisation and reused whenever a loop restarts.
        /// </summary>
        Brivatia.SoundAsset dynamicDroneLocoEventAsset = null;
        Brivatia.ISoundInstance droneLocoSoundInstance = null;

        SurfaceMaterialAsset prevGroundSurfaceMaterialAsset = null;

        /// <summary>
        /// Eye rotation from the previous measured update, used to work out angular speed.
        /// </summary>
        Quaternion prevHeadWorldRotation = new Quaternion();
        Brivatia.SoundAsset dynamicEyeMovementSoundAsset = null;
        Brivatia.ISoundInstance eyeMovementSoundInstance = null;

        Brivatia.SoundAsset dynamicSedimentCleaningSoundAsset = null;
		Brivatia.ISoundInstance sedimentCleaningSoundInstance = null;

		#region API

		public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            rollingMover = _owner.GetEntityComponent<EntityComponentRollingMover>();
            droneCore = _owner.GetEntityComponent<EntityComponentDroneCore>();

			audioObject = AudioObjectManager.Register(owner.gameObject);
			// On failure the method returns before any asset or instance is created. OnUpdate and
			// OnEnable then do nothing, because audioObject stays null.
			if (audioObject == null)
			{
				DebugManager.PostDebugMessageDialog("Drone Audio Failed", $"Failed to create drone audio for {owner.name}", "ok", null);
				return;
			}

			if (doOcclusionTesting)
			{
				Brivatia.AudioPropagationManager.AddAudioObjectToSceneTesting(audioObject.handleId);
			}

            dynamicDroneLocoEventAsset = Brivatia.SoundAssetUtils.CreateDynamicSoundAsset(droneLocomotionEvent);
            dynamicEyeMovementSoundAsset = Brivatia.SoundAssetUtils.CreateDynamicSoundAsset(eyeMovementEvent);
            // The cleaning asset gets both the start and the stop event. It is only played later,
            // when the core enters cleaning mode.
            dynamicSedimentCleaningSoundAsset = Brivatia.SoundAssetUtils.CreateDynamicSoundAsset(sedimentCleaningStartEvent, sedimentCleaningStopEvent);

            droneLocoSoundInstance = Brivatia.SoundManager.PlaySound(dynamicDroneLocoEventAsset, audioObject.handleId);
            eyeMovementSoundInstance = Brivatia.SoundManager.PlaySound(dynamicEyeMovementSoundAsset, audioObject.handleId);

            if (!eyeTransform)
            {
                // Falls back to this component's own transform, so angular speed can still be
                // measured.
                eyeTransform = transform;
            }
            // Seeded so the first update measures rotation from this point, not from a default
            // quaternion.
            prevHeadWorldRotation = eyeTransform.rotation;

            if (audioEventListener)
            {
                audioEventListener.AddMessageTarget(gameObject);
            }
        }

        public override void OnOwnerDestroyed()
        {
            if (audioEventListener)
            {
                audioEventListener.RemoveMessageTarget(gameObject);
            }

            StopAllSounds();

            // Both steps are skipped when registration failed, since audioObject is then null.
            if (audioObject != null && doOcclusionTesting)
            {
                Brivatia.AudioPropagationManager.RemoveAudioObjectFromSceneTesting(audioObject.handleId);
            }

            if (audioObject != null)
            {
                AudioObjectManager.Unregister(audioObject.gameObject);
            }
            audioObject = null;

            base.OnOwnerDestroyed();
        }

        /// <summary>
        /// The cleaning sound is not restarted here. The next update starts it if the drone is
        /// still cleaning.
        /// </summary>
        private void OnEnable()
        {
            if (audioObject != null)
            {
                droneLocoSoundInstance = Brivatia.SoundManager.PlaySound(dynamicDroneLocoEventAsset, audioObject.handleId);
                eyeMovementSoundInstance = Brivatia.SoundManager.PlaySound(dynamicEyeMovementSoundAsset, audioObject.handleId);
            }
        }

        private void OnDisable()
        {
            StopAllSounds();
        }

        /// <summary>
        /// Each instance is nulled after stopping, so a later call cannot stop a stale instance.
        /// The null also lets UpdateSedimentCleaningEvents start cleaning again.
        /// </summary>
        private void StopAllSounds()
        {
            sedimentCleaningSoundInstance?.Stop();
            sedimentCleaningSoundInstance = null;

            eyeMovementSoundInstance?.Stop();
            eyeMovementSoundInstance = null;

            droneLocoSoundInstance?.Stop();
            droneLocoSoundInstance = null;
        }

        private void AudioAnimationEvent(AudioAnimationEventData eventData)
        {
            // A null or destroyed data asset fails the Unity object check and posts nothing.
            if (eventData)
            {
                AudioEventInterface.PostEvent(eventData.audioEvent, audioObject);
            }
        }

        private void UpdateLocomotionParameters()
        {
            if (rollingMover)
            {
                SetRTPC.SetValueWithParameters(rollingMover.SmoothCurrentVelocity.magnitude,
                    droneLocomotionSpeedRtpc,
                    false, audioObject);
            }
        }

        private void UpdateSurfaceSwitch()
        {
            var groundSurfaceMaterialAsset = owner.characterControllerHelper.groundSurfaceMaterial;

            // The switch is set only when the ground material is non-null and differs from the
            // previous one. A frame with no ground stores null, so landing back on the same
            // material sends the switch again.
            if (audioObject != null && groundSurfaceMaterialAsset &&
                groundSurfaceMaterialAsset != prevGroundSurfaceMaterialAsset)
            {
                groundSurfaceMaterialAsset.AudioSurfaceMaterial.SetValue(audioObject.gameObject);
            }

            prevGroundSurfaceMaterialAsset = groundSurfaceMaterialAsset;
        }

		private void UpdateEyeMovementParameters(float elapsed)
		{
            // With zero elapsed, both the RTPC and the stored rotation are left unchanged, so
            // rotation made during that step is measured on the next update.
            if (elapsed > 0f)
            {
                SetRTPC.SetValueWithParameters(AudioUtility.CalculateAngularSpeed(eyeTransform.rotation, prevHeadWorldRotation,
                    elapsed, minAngularSpeedForEyeMovement),
                    eyeMovementSpeedRTPC,
                    false, audioObject);

                prevHeadWorldRotation = eyeTransform.rotation;
            }
        }

		private void UpdateSedimentCleaningEvents()
		{
			// The null check makes the sound start once on entering CleaningSediment instead of
			// replaying every update. The second check stops it once on leaving.
			if (sedimentCleaningSoundInstance == null && droneCore.MasterMode == EntityComponentDroneCore.eMode.CleaningSediment)
			{
                sedimentCleaningSoundInstance = Brivatia.SoundManager.PlaySound(dynamicSedimentCleaningSoundAsset, audioObject.handleId);
            }

			if (sedimentCleaningSoundInstance != null && droneCore.MasterMode != EntityComponentDroneCore.eMode.CleaningSediment)
			{
				sedimentCleaningSoundInstance.Stop();
				sedimentCleaningSoundInstance = null;
			}
		}

		public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            // Registration failed or the owner was destroyed, so there is no object to post on.
            if (audioObject == null)
            {
                return;
            }

            UpdateSurfaceSwitch();

            UpdateLocomotionParameters();
            UpdateEyeMovementParameters(elapsed);
            UpdateSedimentCleaningEvents();
        }

        #endregion
    }
}
