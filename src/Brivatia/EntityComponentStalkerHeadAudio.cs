/*
 * Plays a stalker head's beam and head-movement loops while its AI brain is not frozen. It plays a
 * one-shot on each frozen or unfrozen transition and feeds the head's angular speed to an RTPC.
 * Initialisation caches the brain and its frozen state, registers the audio object and builds the
 * sound assets. OnLateUpdate reconciles the loops with the brain's state every frame. It also
 * compares the current rotation with the one stored at the last measurement.
 */
namespace brivatia
{
    using Unity.Mathematics;
    using UnityEngine;

    using Brivatia;

    public class EntityComponentStalkerHeadAudio : EntityComponent
    {
        [Header("Beam")]
        public AK.Wwise.Event beamEvent;

        [Header("Head Movement")]
        public AK.Wwise.Event headMovementEvent;
        public AK.Wwise.RTPC headMovementSpeedRTPC;
        [Tooltip("The angular speed (degrees per second) noise floor to apply to head movement. Move speed below this threshold will not register as movement, to iron out jitter in the animation."), Min(0f)]
        public float angularSpeedNoiseFloor = 60f;

        [Header("Freeze / Unfreeze")]
        public AK.Wwise.Event onFrozenEvent;
        public AK.Wwise.Event onUnfrozenEvent;

        private EntityComponentAIStalkerBrain stalkerBrain;
        private AudioObject audioObject;
        
        private SoundAsset beamSoundAsset;
        private SoundAsset headMovementSoundAsset;
        private SoundAsset frozenSoundAsset;
        private SoundAsset unfrozenSoundAsset;

        private ISoundInstance beamSoundInstance;
        private ISoundInstance headMovementSoundInstance;
        /// <summary>
        /// Frozen state seen on the previous late update, compared with the current state to detect
        /// the transitions that trigger the one-shots.
        /// </summary>
        private bool wasFrozen;

        private Quaternion prevWorldRotation;

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            stalkerBrain = _owner.GetEntityComponent<EntityComponentAIStalkerBrain>();
            // Seeded from the current state so that no transition one-shot fires on the first
            // update.
            wasFrozen = stalkerBrain.IsFrozen;

            audioObject = AudioObjectManager.Register(gameObject);
            // If registration fails, an error dialog is posted and setup stops before any asset is
            // created; OnLateUpdate then returns early on every frame because audioObject stays
            // null.
            if(audioObject == null)
            {
                DebugManager.PostErrorDialog("Stalker Head Audio Failed", $"Stalker Head Audio Failed for {owner.name}", "ok", true);
                return;
            }

            beamSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(beamEvent);
            headMovementSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(headMovementEvent);
            frozenSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(onFrozenEvent);
            unfrozenSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(onUnfrozenEvent);

            if (!stalkerBrain.IsFrozen)
            {
                beamSoundInstance = SoundManager.PlaySound(beamSoundAsset, audioObject.handleId);
                headMovementSoundInstance = SoundManager.PlaySound(headMovementSoundAsset, audioObject.handleId);
            }

            // Baseline rotation for the first angular speed measurement.
            prevWorldRotation = transform.rotation;
        }

        public override void OnOwnerDestroyed()
        {
            headMovementSoundInstance?.Stop();
            headMovementSoundInstance = null;
            beamSoundInstance?.Stop();
            beamSoundInstance = null;

            if (audioObject != null)
            {
                AudioObjectManager.Unregister(audioObject.gameObject);
                audioObject = null;
            }

            base.OnOwnerDestroyed();
        }

        public override void OnLateUpdate(float elapsed)
        {
            base.OnLateUpdate(elapsed);

            if (audioObject == null)
            {
                return;
            }

            // Only play the beam and head movement sounds while stalker is not frozen
            if (stalkerBrain.IsFrozen)
            {
                // The loops are stopped on every frozen frame; once cleared, the null-conditional
                // calls make repeated stops do nothing.
                beamSoundInstance?.Stop();
                beamSoundInstance = null;
                headMovementSoundInstance?.Stop();
                headMovementSoundInstance = null;
                if (!wasFrozen)
                {
                    SoundManager.PlaySound(frozenSoundAsset, audioObject.handleId);
                }
            }
            else
            {
                // Loops are recreated only when missing, so the first unfrozen frame after a
                // freeze restarts both, while steady frames change nothing.
                if (beamSoundInstance == null)
                {
                    beamSoundInstance = SoundManager.PlaySound(beamSoundAsset, audioObject.handleId);
                }
                if (headMovementSoundInstance == null)
                {
                    headMovementSoundInstance = SoundManager.PlaySound(headMovementSoundAsset, audioObject.handleId);
                }
                if (wasFrozen)
                {
                    SoundManager.PlaySound(unfrozenSoundAsset, audioObject.handleId);
                }
            }
            wasFrozen = stalkerBrain.IsFrozen;

            // A zero elapsed time skips the speed update and keeps the old rotation, so the next
            // non-zero frame measures the whole rotation since the last measurement.
            if (elapsed > 0f)
            {
                // The speed comes from AudioUtility using the rotation change over elapsed, with
                // angularSpeedNoiseFloor passed in; per the field's tooltip, speeds below that
                // floor do not register as movement.
                SetRTPC.SetValueWithParameters(AudioUtility.CalculateAngularSpeed(transform.rotation, prevWorldRotation, elapsed, angularSpeedNoiseFloor), headMovementSpeedRTPC, false, audioObject);
                prevWorldRotation = transform.rotation;
            }
        }
    }
}
