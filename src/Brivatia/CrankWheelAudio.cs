/*
 * Plays a looping turning sound for a crank wheel and sends its angle and normalised turn speed to
 * RTPCs. Awake builds the start/stop asset and a threshold playback wrapper. The audio object is
 * acquired on enable, retried in Update and released on disable, and the wrapper's handle is kept
 * in step with it. Each frame Update feeds the wrapper 1 while the wheel is in use, receiving
 * external data or auto-completing and has positive speed, and 0 otherwise. Because the threshold
 * is 0.001, those values start and stop the loop.
 */
using AK.Wwise;
using UnityEngine;
using Brivatia;
using AudioEvent = AK.Wwise.Event;

namespace brivatia
{
    public class CrankWheelAudio : MonoBehaviour
    {
        [Header("Iteraction")]
        public CharacterItemInteractionCrankWheel crankWheel;

        [Header("Events")]
        public AK.Wwise.Event startTurningEvent;
        public AK.Wwise.Event stopTurningEvent;

        [Header("Parameters")]
        public RTPC currentAngleRtpc;
        public RTPC turnSpeedRtpc;

        AudioObject audioObject;
        SoundAsset turningSoundAsset;
        ThresholdSoundPlaybackWrapper crankTurningPlayback;

        /// <summary>
        /// Runs in Awake so the wrapper already exists when OnEnable's TryAcquireAudioObject writes
        /// its handle.
        /// </summary>
        void Awake()
        {
            turningSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(startTurningEvent, stopTurningEvent);

            crankTurningPlayback = new ThresholdSoundPlaybackWrapper()
            {
                soundAsset = turningSoundAsset,
                absoluteValue = true,
                threshold = 0.001f,
                comparison = AudioThresholdCompareType.GreaterThan
            };
        }

        #region Startup and Cleanup
        void TryAcquireAudioObject()
        {
            if (audioObject == null)
            {
                audioObject = AudioObjectManager.Register(this.gameObject);

                if (audioObject != null)
                {
                    crankTurningPlayback.audioObjectHandle = audioObject.handleId;

                }
            }
        }

        private void OnEnable()
        {
            TryAcquireAudioObject();
        }

        void OnDisable()
        {
            if (audioObject != null)
            {
                AudioObjectManager.Unregister(this.audioObject.gameObject);
                audioObject = null;

                // Invalidates the wrapper's handle together with releasing the audio object, so
                // playback is not left pointing at the unregistered object.
                crankTurningPlayback.audioObjectHandle.Invalidate();
            }
        }
        #endregion


        private void Update()
        {
            TryAcquireAudioObject();

            // Skips frames with no time step as well as frames without an audio object or an
            // active wheel.
            if (audioObject == null || !crankWheel || !crankWheel.isActiveAndEnabled || Time.deltaTime <= 0f)
                return;


            #region Sound Parameters
            float crankWheelCurrentAngle = crankWheel.externalAngle;
            // For example, a rate of 45 with a maximum of 90 gives 0.5, a rate of 180 clamps to 1,
            // and a negative rate clamps to 0, which the check below treats as stopped.
            float turnSpeedNormalised = Mathf.Clamp01(crankWheel.currentTurnRateForFeedback / crankWheel.maxTurnRate);

            SetRTPC.SetValueWithParameters(turnSpeedNormalised, turnSpeedRtpc, false, audioObject);
            SetRTPC.SetValueWithParameters(crankWheelCurrentAngle, currentAngleRtpc, false, audioObject);
            #endregion


            // If we're receiving any data from someone, play the sound
            crankTurningPlayback.Update((crankWheel.IsInUse ||
                crankWheel.isRecievingExternalData ||
                crankWheel.autoCompleteInUse) &&
                turnSpeedNormalised > 0f ? 1f : 0f);
        }
    }
}
