/*
 * Turns a float received from a scene transmitter, treated as rope extension, into rope audio.
 * That audio has direction switches on reversal, a smoothed speed that drives a movement event, a
 * normalised speed RTPC, and fully-extended and fully-retracted threshold events. OnReceive only
 * stores the value. OnUpdate does the work each tick by comparing it with the previous tick's
 * value. Start registers the audio object and gives it to the three threshold wrappers.
 * OnGeneratorStartAttempt posts a start event and records its playing ID so OnDestroy can stop it.
 */
using Brivatia;
using UnityEngine;

namespace brivatia
{
    public class GeneratorInteractionAudio : SceneCommunicatorReceiver
    {
        [Header("Rope")]
        [Range(0.5f, 10f), Tooltip("Rope speed is sent as a normalised parameter to Wwise. The rope speed is calculated in full extensions per second, and this value represents the maximum number of full extensions per second that should equal 1 in Wwise")]
        public float ropeMaxSpeed = 5f;
        public AK.Wwise.RTPC ropeSpeedParameter;
        public ThresholdAudioEventWrapper ropeMovementEvent;
        public ThresholdAudioEventWrapper ropeFullyExtendedEvent;
        public ThresholdAudioEventWrapper ropeFullyRetractedEvent;
        public AK.Wwise.Switch ropeDirectionSwitchPull;
        public AK.Wwise.Switch ropeDirectionSwitchRetract;

        [Header("Generator Start")]
        public AK.Wwise.Event[] generatorStartEvents;

        AudioObject audioObject;

        /// <summary>
        /// Holds one playing ID per slot of generatorStartEvents, sized in Start. Zero means
        /// nothing was posted for that slot.
        /// </summary>
        uint[] generatorStartEventIds;

        float currentValue;
        float previousValue;
        float prevDelta;
        float ropeSpeedSmoothed = 0f;

        private void Start()
        {
            audioObject = AudioObjectManager.Register(this.gameObject);

            ropeMovementEvent.audioObject = audioObject;
            ropeFullyExtendedEvent.audioObject = audioObject;
            ropeFullyRetractedEvent.audioObject = audioObject;
            generatorStartEventIds = new uint[generatorStartEvents.Length];
        }

        void OnDestroy()
        {
            for (int i = 0; i < generatorStartEventIds.Length; i++)
            {
                if (generatorStartEventIds[i] > 0)
                    AudioEventInterface.StopEvent(generatorStartEvents[i], audioObject, generatorStartEventIds[i]);
            }

            ropeFullyExtendedEvent.StopPlayback();
            ropeFullyRetractedEvent.StopPlayback();
            ropeMovementEvent.StopPlayback();

            AudioObjectManager.Unregister(this.gameObject);
            audioObject = null;
        }

        public override bool OnReceive(float data)
        {
            currentValue = data;
            return true;
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            float delta = currentValue - previousValue;

            // The switch is set only when the sign of the delta changes, and zero counts as the
            // pull side. For example, a previous delta of -0.1 followed by 0 sets pull, and 0
            // followed by -0.1 sets retract.
            if (delta >= 0f && prevDelta < 0f)
            {
                // change direction
                ropeDirectionSwitchPull.SetValue(audioObject.gameObject);
            }
            else if (delta < 0f && prevDelta >= 0f)
            {
                // change direction
                ropeDirectionSwitchRetract.SetValue(audioObject.gameObject);
            }

            prevDelta = delta;

            // The speed is in value units per second. For example, a delta of 0.1 over 0.02 s
            // gives 5. A zero elapsed time gives 0 instead of dividing.
            float ropeSpeed = Mathf.Abs(elapsed > 0f ? delta / elapsed : 0f);

            // Smooth out the speed considering it's so noisy
            ropeSpeedSmoothed = Utils.ApproachPerFrame(ropeSpeedSmoothed, ropeSpeed, 1f, elapsed * 0.5f);

            // Once the smoothed speed drops to zero after the movement event had last seen a
            // positive value, playback is stopped directly instead of being compared.
            if (ropeMovementEvent.previousValue > 0f && ropeSpeedSmoothed <= 0f)
                ropeMovementEvent.StopPlayback();
            else
                ropeMovementEvent.Compare(ropeSpeedSmoothed);

            // Uses the raw, unsmoothed speed. For example, 2.5 with ropeMaxSpeed 5 gives 0.5, and
            // anything above 5 clamps to 1.
            float ropeSpeedNormalised = Mathf.Clamp01(ropeSpeed / ropeMaxSpeed);
            ropeSpeedParameter.SetValue(audioObject.gameObject, ropeSpeedNormalised);

            ropeFullyExtendedEvent.Compare(currentValue);
            ropeFullyRetractedEvent.Compare(currentValue);

            // Save for the next check
            previousValue = currentValue;
        }

        public void OnGeneratorStartAttempt(int index)
        {
            int numStartEvents = generatorStartEvents.Length;

            if (numStartEvents > 0)
            {
                // The index wraps around the event count. For example, with 3 events an index of 4
                // picks slot 1.
                int eventIndex = index % numStartEvents;
                var audioEvent = generatorStartEvents[eventIndex];

                // Overwrites any earlier ID in this slot, so OnDestroy only stops the most recent
                // event posted per slot.
                generatorStartEventIds[eventIndex] = AudioEventInterface.PostEvent(audioEvent, audioObject, AudioEventInterface.DebugFlags.None);
            }
        }
    }
}
