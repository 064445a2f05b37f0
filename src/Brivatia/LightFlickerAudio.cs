/*
 * Plays a light loop for a flickering light while it is switched on, and sends its current flicker
 * value to an RTPC. Start builds the loop asset, subscribes to the light's switch events,
 * registers the audio object, sets the listener and attenuation, and starts the loop if the light
 * is already active. Update does nothing unless registration succeeded. It sends the flicker value
 * only on frames where it changed.
 */
using AK.Wwise;
using UnityEngine;
using Brivatia;
using AudioEvent = AK.Wwise.Event;

namespace brivatia
{
    public class LightFlickerAudio : MonoBehaviour
    {
        [Header("Config")]
        public Light_Flicker lightFlicker;

        [Header("Attenuation"), AudioListenerSelection]
        public AudioListenerAsset listener;
        [Min(0)]
        public float attenuationDistanceMultiplier = 1f;

        [Header("Light Loop")]
        public AK.Wwise.Event lightOnEvent;
        public AK.Wwise.Event lightOffEvent;

        [Header("Light Parameters")]
        public RTPC lightFlickerMagnitudeRtpc;

        /// <summary>
        /// Starts at -1, so the first reading that differs from -1 is sent.
        /// </summary>
        float prevFlicker = -1f;

        AudioObject audioObject;
        SoundAsset lightLoopSoundAsset;
        Brivatia.ISoundInstance lightLoopSound;

        void Start()
        {
            lightLoopSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(lightOnEvent, lightOffEvent);

            // Subscribe to light events
            lightFlicker.switchedOn += OnLightSwitchedOn;
            lightFlicker.switchedOff += OnLightSwitchedOff;

            audioObject = AudioObjectManager.Register(gameObject);

            if (audioObject != null)
            {
                Brivatia.AudioListenerManager.OverrideListenerForObject(listener, audioObject.handleId);
                audioObject.OverrideAttenuationScalingFactor(attenuationDistanceMultiplier);

                // Calls the switch-on handler directly for a light that is already active when
                // Start runs.
                if (lightFlicker.isActiveAndEnabled)
                    OnLightSwitchedOn(lightFlicker);
            }
        }

        void OnDestroy()
        {
            if (audioObject != null)
            {
                lightLoopSound?.Stop();
                lightLoopSound = null;

                AudioObjectManager.Unregister(this.audioObject.gameObject);
                audioObject = null;
            }


            lightFlicker.switchedOn -= OnLightSwitchedOn;
            lightFlicker.switchedOff -= OnLightSwitchedOff;
        }

        void OnLightSwitchedOn(Light_Flicker lightFlicker)
        {
            // The null check stops a second loop instance from starting. The audio object check
            // makes the handler do nothing after a failed registration or after OnDestroy.
            if (lightLoopSound == null && audioObject != null)
                lightLoopSound = SoundManager.PlaySound(lightLoopSoundAsset, audioObject.handleId);
        }

        void OnLightSwitchedOff(Light_Flicker lightFlicker)
        {
            if (lightLoopSound != null)
            {
                lightLoopSound.Stop();
                lightLoopSound = null;
            }
        }

        void UpdateFlicker()
        {
            if (lightFlicker)
            {
                float lightFlicker = this.lightFlicker.currentLightFlicker;

                if (lightFlicker != prevFlicker)
                {
                    SetRTPC.SetValueWithParameters(lightFlicker, lightFlickerMagnitudeRtpc, false, audioObject);
                }

                // This is stored every frame, but because it only changes when the value changes,
                // the RTPC is sent once per change.
                prevFlicker = lightFlicker;
            }
        }

        void Update()
        {
            if (audioObject == null)
                return;

            UpdateFlicker();
        }

    }
}
