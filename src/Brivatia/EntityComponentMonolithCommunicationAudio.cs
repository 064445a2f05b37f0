/*
 * Plays one communication sound at a time for an entity, choosing the sound from the colour of the
 * communication power reported by events. On initialisation it registers an audio object and
 * subscribes to power start and finish events. It uses the drone core component if the owner has
 * one, otherwise the optional animation component. On destruction it unsubscribes from the same
 * source, stops the sound and unregisters. The current power is tracked so that a repeated start
 * for the same power does not restart the sound.
 */
namespace brivatia
{
    using AK.Wwise;
    using Unity.Mathematics;
    using UnityEngine;

    using Brivatia;

    public class EntityComponentMonolithCommunicationAudio : EntityComponent
    {
        #region Serialisation

        [Header("Sounds")]
        public SoundAsset bluePowerCommunicationSoundAsset;
        public SoundAsset redPowerCommunicationSoundAsset;
        public SoundAsset purplePowerCommunicationSoundAsset;

        [Header("Animation")]
        public EntityComponentDroneCommunicationAnimation optionalCommunicationAnimation;

        #endregion

        #region Private Data

        private AudioObject audioObject;
        private ISoundInstance currentCommunicationSoundInstance;
        /// <summary>
        /// Power whose sound is playing, or None; it is reset to None whenever a playing sound is
        /// stopped, so the next start of any power plays again.
        /// </summary>
        private CommunicationSequence.Power currentPower;

        #endregion

        #region Event Handling

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);
            audioObject = AudioObjectManager.Register(_owner.gameObject);
            currentPower = CommunicationSequence.Power.None;

            // Hook up for power changes so that we can play the correct sound
            var entityComponentDroneCore = _owner.GetEntityComponent<EntityComponentDroneCore>();
            if (entityComponentDroneCore)
            {
                entityComponentDroneCore.communicationPowerStarted += OnCommunicationPowerStarted;
                entityComponentDroneCore.communicationPowerFinished += OnCommunicationPowerFinished;
            }
            else if (optionalCommunicationAnimation)
            {
                optionalCommunicationAnimation.communicationPowerStarted += OnCommunicationPowerStarted;
                optionalCommunicationAnimation.communicationPowerFinished += OnCommunicationPowerFinished;
            }
        }

        public override void OnOwnerDestroyed()
        {
            // Uses the same drone-core-first rule as initialisation, so the handlers are removed
            // from the object they were added to.
            var entityComponentDroneCore = owner.GetEntityComponent<EntityComponentDroneCore>();
            if (entityComponentDroneCore)
            {
                entityComponentDroneCore.communicationPowerStarted -= OnCommunicationPowerStarted;
                entityComponentDroneCore.communicationPowerFinished -= OnCommunicationPowerFinished;
            }
            else if (optionalCommunicationAnimation)
            {
                optionalCommunicationAnimation.communicationPowerStarted -= OnCommunicationPowerStarted;
                optionalCommunicationAnimation.communicationPowerFinished -= OnCommunicationPowerFinished;
            }

            StopCurrentCommunicationSound();
            if (audioObject != null)
            {
                AudioObjectManager.Unregister(audioObject.gameObject);
                audioObject = null;
            }

            base.OnOwnerDestroyed();
        }

        /// <summary>
        /// Disabling only stops the sound; the event subscriptions stay in place until the owner is
        /// destroyed, so a later power start plays again.
        /// </summary>
        private void OnDisable()
        {
            StopCurrentCommunicationSound();
        }
        #endregion

        #region Utility
        private void StopCurrentCommunicationSound()
        {
            // currentPower is reset only when an instance exists, so a power recorded while no
            // audio object was available stays recorded.
            if (currentCommunicationSoundInstance != null)
            {
                currentCommunicationSoundInstance.Stop();
                currentCommunicationSoundInstance = null;
                currentPower = CommunicationSequence.Power.None;
            }
        }

        private void StartCommunicationPowerSound(CommunicationSequence.Power communicationPower, SoundAsset soundAsset)
        {
            // Example: RedCharge followed by RedBurst differ, so the red sound is stopped and
            // started again even though both use the red asset. RedCharge received twice plays
            // only once.
            if (currentPower != communicationPower)
            {
                StopCurrentCommunicationSound();
                if (audioObject != null)
                {
                    currentCommunicationSoundInstance = SoundManager.PlaySound(soundAsset, audioObject.handleId);
                }
                currentPower = communicationPower;
            }
        }

        private void OnCommunicationPowerStarted(CommunicationSequence.Power communicationPower)
        {
            // Powers not listed here, including None, leave any current sound playing; only the
            // finished event or teardown stops it.
            switch (communicationPower)
            {
                case CommunicationSequence.Power.BlueCharge:
                    StartCommunicationPowerSound(communicationPower, bluePowerCommunicationSoundAsset);
                    break;
                case CommunicationSequence.Power.RedCharge:
                    StartCommunicationPowerSound(communicationPower, redPowerCommunicationSoundAsset);
                    break;
                case CommunicationSequence.Power.RedBurst:
                    StartCommunicationPowerSound(communicationPower, redPowerCommunicationSoundAsset);
                    break;
                case CommunicationSequence.Power.PurpleCharge:
                    StartCommunicationPowerSound(communicationPower, purplePowerCommunicationSoundAsset);
                    break;
            }
        }

        private void OnCommunicationPowerFinished(CommunicationSequence.Power communicationPower)
        {
            // Stops whatever is playing regardless of which power finished, since only one sound
            // instance is tracked.
            StopCurrentCommunicationSound();
        }
        #endregion
    }
}
