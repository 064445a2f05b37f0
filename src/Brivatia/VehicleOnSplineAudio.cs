using Brivatia;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// This script drives the audio for any of the VehicleOnSpline objects in game
    /// </summary>
    public class VehicleOnSplineAudio : MonoBehaviour
    {
        // HEADER('Config')
        [Header("Config")]
        /// <summary>
        /// Reference to the vehicle
        /// </summary>
        public RealityLayersVehicleOnSpline vehicleOnSpline;

        /// <summary>
        /// The extra distance to add before listening for a passby event
        /// </summary>
        [Min(0f)]
        public float extraDistance = 1f;

        /// <summary>
        /// Which listener to use for processing sounds
        /// </summary>
        [AudioListenerSelection(leaveDefaultAsNull = false)]
        public AudioListenerAsset listener;
        
        // HEADER('Vehicle Loop')
        [Header("Vehicle Loop")]
        /// <summary>
        /// What event should we call to start the vehicle's playing?
        /// </summary>
        public AK.Wwise.Event startLoopEvent;
        /// <summary>
        /// What event should we call to stop the vehicle's playing?
        /// </summary>
        public AK.Wwise.Event stopLoopEvent;

        // HEADER('Passby')
        [Header("Passby")]
        /// <summary>
        /// What event should we call to trigger the passby oneshot?
        /// </summary>
        public AK.Wwise.Event passbyOneShotEvent;

        /// <summary>
        /// How much time is there on average until the apex of the passby oneshot? This allows the system to calculate when to start playing it so it hits on time
        /// </summary>
        [Tooltip("How much time is there on average until the apex of the passby oneshot? This allows the system to calculate when to start playing it so it hits on time")]
        [Min(0f)]
        public float passbyTimeToApex = 0f;

        // HEADER('Freeze')
        [Header("Freeze")]
        /// <summary>
        /// What event should we call to trigger the vehicle being frozen by a red power?
        /// </summary>
        public AK.Wwise.Event frozenByRedPowerOneShotEvent;

        // HEADER('Crashing')
        [Header("Crashing")]
        /// <summary>
        /// What event should we call to trigger the vehicle crash?
        /// </summary>
        public AK.Wwise.Event crashOneShotEvent;

        // The audio object used for playing sounds
        private AudioObject audioObject = null;

        // Different sound assets used for sounds
        private SoundAsset vehicleLoopSoundAsset;
        private SoundAsset vehiclePassbySoundAsset;
        private SoundAsset vehicleFrozenSoundAsset;
        private SoundAsset vehicleCrashSoundAsset;

        // Different sound instances
        private ISoundInstance vehicleLoopSoundInstance;
        private ISoundInstance passbySoundInstance;

        // Where was the vehicle last time we did the passby checks and maths?
        private Vector3 prevPosition;

        /// <summary>
        /// Start method is run before the first frame
        /// </summary>
        private void Start()
        {
            if (vehicleOnSpline)
            {
                // Start listening for state events
                vehicleOnSpline.vehicleStateChanged += OnVehicleStateChanged;
            }

            // Create the different sound assets from the in-editor wwise events
            vehicleLoopSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(startLoopEvent, stopLoopEvent);
            vehiclePassbySoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(passbyOneShotEvent);
            vehicleFrozenSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(frozenByRedPowerOneShotEvent);
            vehicleCrashSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(crashOneShotEvent);

            // Register with manager
            audioObject = AudioObjectManager.Register(gameObject);

            // Registration may fail; later handlers check audioObject before use.
            if (audioObject != null) 
            {
                // Set our listener
                Brivatia.AudioListenerManager.OverrideListenerForObject(listener, audioObject.handleId);
            }

            // Seeds the previous position so the first Update's speed estimate is not measured
            // from the origin.
            prevPosition = transform.position;
        }

        private void OnDestroy()
        {
            if (audioObject != null)
            {
                AudioObjectManager.Unregister(audioObject.gameObject);
                audioObject = null;
            }

            if (vehicleOnSpline)
            {
                // Stop listening for state events
                vehicleOnSpline.vehicleStateChanged -= OnVehicleStateChanged;
            }
        }

        // Process vehicle state changes and route to the right audio functions
        private void OnVehicleStateChanged(RealityLayersVehicleOnSpline realityLayersVehicleOnSpline, RealityLayersVehicleOnSpline.eVehicleState vehicleState)
        {
            if (audioObject == null)
            {
                return;
            }

            switch (vehicleState)
            {
                case RealityLayersVehicleOnSpline.eVehicleState.stationary:
                case RealityLayersVehicleOnSpline.eVehicleState.waitingToSpawn:
                    // Loop is stopped and cleared so the next driving state starts a fresh
                    // instance.
                    if (vehicleLoopSoundInstance != null)
                    {
                        vehicleLoopSoundInstance.Stop();
                        vehicleLoopSoundInstance = null;
                    }
                    break;
                case RealityLayersVehicleOnSpline.eVehicleState.driving:
                    // Guards against stacking loops when driving is reported more than once.
                    if (vehicleLoopSoundInstance == null)
                    {
                        vehicleLoopSoundInstance = SoundManager.PlaySound(vehicleLoopSoundAsset, audioObject.handleId);
                    }
                    break;
                case RealityLayersVehicleOnSpline.eVehicleState.frozenByRed:
                    SoundManager.PlaySound(vehicleFrozenSoundAsset, audioObject.handleId);
                    // A frozen or crashing vehicle cancels any pending passby so it does not sound
                    // after the vehicle stops.
                    if (passbySoundInstance != null)
                    {
                        passbySoundInstance.Stop();
                        passbySoundInstance = null;
                    }
                    break;
                case RealityLayersVehicleOnSpline.eVehicleState.crashing:
                    SoundManager.PlaySound(vehicleCrashSoundAsset, audioObject.handleId);
                    if (passbySoundInstance != null)
                    {
                        passbySoundInstance.Stop();
                        passbySoundInstance = null;
                    }
                    break;
            }
        }

        // Update method runs once per frame
        private void Update()
        {
            // Skips paused frames, where a zero deltaTime would divide by zero in the speed
            // estimate.
            if (Time.deltaTime > 0 && vehicleOnSpline
                && vehicleOnSpline.vehicleState == RealityLayersVehicleOnSpline.eVehicleState.driving)
            {
                Vector3 currentPosition = transform.position;

                AudioListenerBase listenerObject;
                if (Brivatia.AudioListenerManager.FindListener(listener, out listenerObject))
                {
                    
                    Vector3 speed = (currentPosition - prevPosition) / Time.deltaTime;
                    // Distance the vehicle covers before the passby apex; e.g. 10 units/s with 0.5
                    // s to apex gives a 5 unit warning radius.
                    float warningDistance = speed.magnitude * passbyTimeToApex;

                    Vector3 distance = listenerObject.transform.position - currentPosition;

                    // extraDistance widens the trigger: with a distance of 6 and extraDistance of
                    // 1, 5 is compared against the warning radius.
                    float actualDistance = distance.magnitude - extraDistance;

                    // Start the sound at the right time
                    if (actualDistance < warningDistance && passbySoundInstance == null && audioObject != null)
                    {
                        passbySoundInstance = SoundManager.PlaySound(vehiclePassbySoundAsset, audioObject.handleId);
                    }
                    else if (actualDistance >= warningDistance && passbySoundInstance != null)
                    {
                        passbySoundInstance.Stop();
                        passbySoundInstance = null;
                    }
                }

                // Only updated while driving, so the first driving frame after a stop measures
                // speed across the whole time it was not driving.
                prevPosition = currentPosition;
            }
        }
    }
}
