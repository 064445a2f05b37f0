/*
 * Drives Wwise audio for a charge light. It plays a light loop that follows the light's switch
 * events, sets RTPCs for player distance, light intensity and flicker, and plays a colour-specific
 * charge layer plus an item rattle loop that follow the light's charge power. Start builds sound
 * assets from start/stop event pairs, subscribes to the light, and tries to register an audio
 * object. Update retries that registration every frame and runs the three updaters only once it
 * has succeeded. Every playback and RTPC goes through the registered audio object, and OnDestroy
 * stops each held instance before unregistering it.
 */
using AK.Wwise;
using UnityEngine;
using Brivatia;
using AudioEvent = AK.Wwise.Event;

namespace brivatia
{
    /// <summary>
    /// Audio events for a Charge Light
    /// </summary>
    public class ChargeLightAudio : MonoBehaviour
    {
        [Header("Config")]
        public ChargeLight chargeLight;

        [Header("Attenuation"), AudioListenerSelection]
        public AudioListenerAsset listener;
        [Min(0)]
        public float attenuationDistanceMultiplier = 1f;


        [Header("Charge Parameters")]
        public RTPC powerToLightDistanceRtpc;


        [Header("Charge Rattle"), Tooltip("A loop that plays when the item is being charged, for rattles and other item specific sounds")]
        public AK.Wwise.Event itemChargeLoopStartEvent;
        [Tooltip("Optional stop event for the item charge loop")]
        public AK.Wwise.Event itemChargeLoopStopEvent;

        [Header("Override Charge Loops (Optional)")]
        public AK.Wwise.Event blueChargeOverrideStartEvent;
        public AK.Wwise.Event blueChargeOverrideStopEvent;
        [Space]
        public AK.Wwise.Event redChargeOverrideStartEvent;
        public AK.Wwise.Event redChargeOverrideStopEvent;
        [Space]
        public AK.Wwise.Event purpleChargeOverrideStartEvent;
        public AK.Wwise.Event purpleChargeOverrideStopEvent;

        [Header("Light Loop")]
        public AK.Wwise.Event lightOnEvent;
        public AK.Wwise.Event lightOffEvent;

        [Header("Light Flicker Events (Deprecated)")]
        public ThresholdAudioEventWrapper lightFlickerThresholdWrapper;

        [Header("Light Parameters")]
        public RTPC lightIntensityRtpc;
        public RTPC lightFlickerMagnitudeRtpc;

        SoundAsset lightLoopSoundAsset;
        SoundAsset itemChargeLoopSoundAsset;
        SoundAsset blueChargeOverrideSoundAsset;
        SoundAsset redChargeOverrideSoundAsset;
        SoundAsset purpleChargeOverrideSoundAsset;

        AudioObject audioObject;
        Brivatia.ISoundInstance lightLoopSound;
        EntityComponentChargePower.Power prevChargePower;
        Brivatia.ISoundInstance chargePowerSound;
        Brivatia.ISoundInstance itemChargeLoopSound;

        /// <summary>
        /// The blue, red and purple selectors all work the same way: when the override asset built
        /// in Start evaluates as false, the shared GameAudioManager sound for that colour is played
        /// instead.
        /// </summary>
        public SoundAsset selectedBlueChargeSoundAsset => !blueChargeOverrideSoundAsset ? GameAudioManager.instance.chargeLightBluePowerSound : blueChargeOverrideSoundAsset;
        public SoundAsset selectedRedChargeSoundAsset => !redChargeOverrideSoundAsset ? GameAudioManager.instance.chargeLightRedPowerSound : redChargeOverrideSoundAsset;
        public SoundAsset selectedPurpleChargeSoundAsset => !purpleChargeOverrideSoundAsset ? GameAudioManager.instance.chargeLightPurplePowerSound : purpleChargeOverrideSoundAsset;

        /// <summary>
        /// The audio object reference is the only initialisation flag; OnDestroy nulls it, which
        /// also makes the switch handlers do nothing.
        /// </summary>
        bool isInitialised => audioObject != null;


        private void Start()
        {
            // The assets are built before EnsureInitialised so the light loop asset already exists
            // when the first PlaySound below runs.
            lightLoopSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(lightOnEvent, lightOffEvent);
            itemChargeLoopSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(itemChargeLoopStartEvent, itemChargeLoopStopEvent);
            blueChargeOverrideSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(blueChargeOverrideStartEvent, blueChargeOverrideStopEvent);
            redChargeOverrideSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(redChargeOverrideStartEvent, redChargeOverrideStopEvent);
            purpleChargeOverrideSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(purpleChargeOverrideStartEvent, purpleChargeOverrideStopEvent);

            if (EnsureInitialised())
            {
                // Starts the loop only for a light that is already active at Start. Later on and
                // off changes arrive through the subscribed events.
                if (chargeLight.isActiveAndEnabled)
                    lightLoopSound = SoundManager.PlaySound(lightLoopSoundAsset, audioObject.handleId);
            }

            // Subscribe to light events
            chargeLight.switchedOn += OnLightSwitchedOn;
            // The subscription happens even when registration failed. If registration only
            // succeeds later in Update, the loop starts on the next switchedOn, because the
            // handler checks isInitialised.
            chargeLight.switchedOff += OnLightSwitchedOff;
        }

        /// <summary>
        /// Registers at most once. Later calls return true at once. On a successful first
        /// registration it binds the flicker wrapper, sets the attenuation scaling and overrides
        /// the listener. The result is whether an audio object is now held.
        /// </summary>
        bool EnsureInitialised()
        {
            if (isInitialised)
                return true;
            
            audioObject = AudioObjectManager.Register(this.gameObject);

            if (isInitialised)
            {
                lightFlickerThresholdWrapper.audioObject = audioObject;
                audioObject.OverrideAttenuationScalingFactor(attenuationDistanceMultiplier);
                Brivatia.AudioListenerManager.OverrideListenerForObject(listener, audioObject.handleId);
            }

            return isInitialised;
        }

        /// <summary>
        /// Unsubscribes even when registration never succeeded, since Start subscribes
        /// regardless of registration and removing an absent handler does nothing.
        /// </summary>
        private void OnDestroy()
        {
            chargeLight.switchedOn -= OnLightSwitchedOn;
            chargeLight.switchedOff -= OnLightSwitchedOff;

            // Sounds are only ever started through the registered handle, so there is nothing to
            // stop when registration never succeeded.
            if (isInitialised)
            {
                lightLoopSound?.Stop();
                lightLoopSound = null;

                itemChargeLoopSound?.Stop();
                itemChargeLoopSound = null;

                chargePowerSound?.Stop();
                chargePowerSound = null;

                AudioObjectManager.Unregister(this.audioObject.gameObject);
                audioObject = null;
            }
        }


        /// <summary>
        /// The null check keeps a second loop instance from starting if switchedOn fires while the
        /// loop is already playing.
        /// </summary>
        void OnLightSwitchedOn(ChargeLight chargeLight)
        {
            if (lightLoopSound == null && isInitialised)
                lightLoopSound = SoundManager.PlaySound(lightLoopSoundAsset, audioObject.handleId);
        }

        /// <summary>
        /// No initialisation check is needed here, because the loop reference is only non-null
        /// after a successful PlaySound.
        /// </summary>
        void OnLightSwitchedOff(ChargeLight chargeLight)
        {
            if (lightLoopSound != null)
            {
                lightLoopSound.Stop();
                lightLoopSound = null;
            }
        }

        void UpdatePowerSourceDistanceParameter()
        {
            // A fallback of 1000 m is sent while the player is not ready, so the RTPC always
            // receives a value.
            float distanceMeters = 1000f;

            // Player must be ready for us to be able to access their position
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // Measure the distance in meters from the light to the player
                distanceMeters = (chargeLight.transform.position - AppManagerSomerville.Helper_PlayerEntity.WorldPosition).magnitude;
            }

            // Push the distance RTPC value
            SetRTPC.SetValueWithParameters(distanceMeters, powerToLightDistanceRtpc, false, audioObject);
        }

        /// <summary>
        /// Intensity is the inverse of the dimmer. For example, a dimmer of 0.25 gives an intensity
        /// of 0.75, and that intensity is also what the flicker threshold wrapper compares.
        /// </summary>
        void UpdateFlicker()
        {
            // Read the settings parameters off the charge light
            float lightIntensity = 1f - chargeLight.currentLightDimmerValue;

            // Update RTPC values
            SetRTPC.SetValueWithParameters(lightIntensity, lightIntensityRtpc, false, audioObject);
            SetRTPC.SetValueWithParameters(chargeLight.currentFlickerMagnitude, lightFlickerMagnitudeRtpc, false, audioObject);

            // Handle the flicking light warning event
            lightFlickerThresholdWrapper.Compare(lightIntensity);
        }

        /// <summary>
        /// Acts only on frames where the charge differs from the last frame's. A change from Blue
        /// to Red stops the blue layer, starts the red one and restarts the item loop. A change
        /// from Red to any non-colour value stops both sounds and leaves them null.
        /// </summary>
        void UpdateChargeLightPowerLayer()
        {
            // Manage the lifetime of the charge light layer sound
            EntityComponentChargePower.Power currentChargePower = chargeLight.currentCharge;
            if (currentChargePower != prevChargePower)
            {
                chargePowerSound?.Stop();
                chargePowerSound = null;

                // There is no default case, so any other power value leaves chargePowerSound null
                // after the stop above.
                switch (currentChargePower)
                {
                    case EntityComponentChargePower.Power.Blue: chargePowerSound = SoundManager.PlaySound(selectedBlueChargeSoundAsset, audioObject.handleId); break;
                    case EntityComponentChargePower.Power.Red: chargePowerSound = SoundManager.PlaySound(selectedRedChargeSoundAsset, audioObject.handleId); break;
                    case EntityComponentChargePower.Power.Purple: chargePowerSound = SoundManager.PlaySound(selectedPurpleChargeSoundAsset, audioObject.handleId); break;
                }

                // Play the charge loop effect for the item
                if (currentChargePower == EntityComponentChargePower.Power.Blue ||
                    currentChargePower == EntityComponentChargePower.Power.Red ||
                    currentChargePower == EntityComponentChargePower.Power.Purple)
                {
                    // A colour-to-colour change stops the old item loop instance held here before
                    // starting a fresh one.
                    itemChargeLoopSound?.Stop();
                    itemChargeLoopSound = SoundManager.PlaySound(itemChargeLoopSoundAsset, audioObject.handleId);
                }
                else
                {
                    itemChargeLoopSound?.Stop();
                    itemChargeLoopSound = null;
                }
            }

            // This is updated every frame, so a later return to the same colour counts as a new
            // change.
            prevChargePower = currentChargePower;
        }

        private void Update()
        {
            // Nothing below runs until an audio object is held, so each updater can use
            // audioObject without a null check.
            if (!EnsureInitialised())
                return;

            UpdatePowerSourceDistanceParameter();

            UpdateFlicker();

            UpdateChargeLightPowerLayer();
        }
    }
}
