/*
 * Plays a looping door-moving sound while a PushableDoor turns, and sends its absolute angular
 * speed to an RTPC while the loop plays. Start registers the audio object and builds a threshold
 * wrapper that compares the absolute speed against Mathf.Epsilon, so any non-zero speed in either
 * direction starts the loop. Update feeds the signed speed to the wrapper every frame.
 */
using UnityEngine;
using Brivatia;
using AK.Wwise;
using AudioEvent = AK.Wwise.Event;

namespace brivatia
{
    public class PushableDoorAudio : MonoBehaviour
    {
        [Header("Interaction Setup"), Tooltip("The PushableDoor component to play sounds for. Required.")]
        public PushableDoor pushableDoor;

        [Header("Door Moving Sounds")]
        public AK.Wwise.Event doorMovingLoopStartEvent;
        public AK.Wwise.Event doorMovingLoopStopEvent;

        [Header("Sound Parameters")]
        public RTPC doorAngularSpeedRtpc;

        AudioObject audioObject;
        SoundAsset dynamicDoorMovingSoundAsset;
        ThresholdSoundPlaybackWrapper doorMovingThresholdPlayback;

        void Start()
        {
            audioObject = AudioObjectManager.Register(this.gameObject);
            dynamicDoorMovingSoundAsset = SoundAssetUtils.CreateDynamicSoundAsset(doorMovingLoopStartEvent, doorMovingLoopStopEvent);

            doorMovingThresholdPlayback = new ThresholdSoundPlaybackWrapper()
            {
                comparison = AudioThresholdCompareType.GreaterThan,
                soundAsset = dynamicDoorMovingSoundAsset,
                threshold = Mathf.Epsilon,
                absoluteValue = true,
                audioObjectHandle = audioObject.handleId
            };
        }

        void OnDestroy()
        {
            AudioObjectManager.Unregister(this.gameObject);
            audioObject = null;
        }

        private void Update()
        {
            // The wrapper check covers any Update that runs before Start has built the wrapper.
            if (pushableDoor && doorMovingThresholdPlayback != null)
            {
                doorMovingThresholdPlayback.Update(pushableDoor.doorAngularSpeed);

                // The RTPC is only sent while the loop plays, so it keeps the last moving speed
                // after the door stops.
                if (doorMovingThresholdPlayback.isPlaying)
                {
                    SetRTPC.SetValueWithParameters(Mathf.Abs(pushableDoor.doorAngularSpeed), doorAngularSpeedRtpc, false, audioObject);
                }
            }
        }
    }
}
