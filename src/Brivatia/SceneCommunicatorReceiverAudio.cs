/*
 * Plays threshold events driven by a float received through the scene communicator, both on the
 * value itself and on its change per tick, and mirrors both as RTPCs. Start registers the audio
 * object, binds every wrapper with playback disabled, seeds both RTPCs, hooks scene loads and
 * starts a coroutine that enables playback after initDelay seconds. OnReceive stores the value.
 * OnUpdate computes the delta, sends each RTPC only when it changed, and runs both sets of
 * comparisons. Delta thresholds are scaled by the frame time, so a faster frame rate, with smaller
 * per-tick changes, uses a proportionally lower threshold.
 */
using UnityEngine;
using Brivatia;
using UnityEngine.SceneManagement;

namespace brivatia
{
    /// <summary>
    /// Plays back audio events in response to data from transmitters
    /// </summary>
    public class SceneCommunicatorReceiverAudio : SceneCommunicatorReceiver
    {
        /// <summary>
        /// The frame rate at which delta thresholds apply unscaled. Slower frames also use the full
        /// threshold.
        /// </summary>
        public const float ReferenceFrameRate = 30f;

        [Separator]
        [Header("Config", order = 1), AudioListenerSelection]
        public AudioListenerAsset listener;

        [Header("Value Based Events"), InspectorNote("Events that are triggered when the value received by this script passes above or below the given threshold.", order = 2)]
        public ThresholdAudioEventWrapper[] thresholdEvents;
        [InspectorNote("Events that are triggered when the amount the value changes by passes above or below the given threshold")]
        public ThresholdAudioEventWrapper[] valueDeltaEvents;


        [Header("Delays"), Tooltip("Delay playing sounds from this object by this many seconds. Prevents spawn clangs."), Min(0)]
        public float initDelay = 0.5f;

        [Header("Value Parameters")]
        [Tooltip("The value used to trigger Threshold Events")]
        public AK.Wwise.RTPC valueRtpc;
        [Tooltip("The value used to trigger Value Delta Events")]
        public AK.Wwise.RTPC valueDeltaRtpc;

        AudioObject audioObject;
        float currentDataValue;
        float previousDataValue;
        float previousDeltaValue;


        void Start()
        {
            audioObject = AudioObjectManager.Register(this.gameObject);

            // When registration fails, nothing else is set up: the wrappers are left unbound, no
            // scene hook is added and no delay coroutine runs.
            if (audioObject == null)
                return;

            Brivatia.AudioListenerManager.OverrideListenerForObject(listener, audioObject.handleId);

            foreach (var thresholdEvent in thresholdEvents)
            {
                thresholdEvent.audioObject = audioObject;
                // Playback stays disabled until DelayInit enables it, so values received during
                // the first initDelay seconds move the RTPCs but trigger no events.
                thresholdEvent.isAllowedToPlay = false;
            }

            foreach (var deltaEvent in valueDeltaEvents)
            {
                deltaEvent.audioObject = audioObject;
                deltaEvent.isAllowedToPlay = false;
            }

            // Init RTPCs
            SetRTPC.SetValueWithParameters(currentDataValue, valueRtpc, false, audioObject);
            // The delta RTPC starts at 0, matching the zero initial delta before any data arrives.
            SetRTPC.SetValueWithParameters(0, valueDeltaRtpc, false, audioObject);

            SceneManager.sceneLoaded += OnSceneLoaded;
            StartCoroutine(DelayInit());
        }

        System.Collections.IEnumerator DelayInit()
        {
            yield return new WaitForSeconds(initDelay);

            for (int i = 0; i < thresholdEvents.Length; i++)
            {
                thresholdEvents[i].isAllowedToPlay = true;
            }

            for (int i = 0; i < valueDeltaEvents.Length; i++)
            {
                valueDeltaEvents[i].isAllowedToPlay = true;
            }
        }

        protected override void OnDestroyed()
        {
            // Stops DelayInit if the object is destroyed before the delay has elapsed.
            StopAllCoroutines();
            SceneManager.sceneLoaded -= OnSceneLoaded;

            base.OnDestroyed();

            AudioObjectManager.Unregister(this.gameObject);
            audioObject = null;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Fixes bug with events failing to play on first enabled.
            audioObject?.RequestEnvironmentUpdate();
        }

        public override bool OnReceive(float data)
        {
            base.OnReceive(data);
            currentDataValue = data;

            return true;
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            // Set RTPC on value if value has changed
            float deltaValue = currentDataValue - previousDataValue;

            // The value RTPC is sent only on ticks where the received value differs from the
            // previous tick's.
            if (currentDataValue != previousDataValue)
            {
                SetRTPC.SetValueWithParameters(currentDataValue, valueRtpc, false, audioObject);
            }

            if (deltaValue != previousDeltaValue)
            {
                SetRTPC.SetValueWithParameters(deltaValue, valueDeltaRtpc, false, audioObject);
            }

            // Handle Events
            // Standard events
            for (int i = 0; i < thresholdEvents.Length; i++)
                thresholdEvents[i].Compare(currentDataValue);

            // Delta events
            float normalFrameTimeScale = elapsed > 0f ? 1f / elapsed : ReferenceFrameRate;

            for (int i = 0; i < valueDeltaEvents.Length; i++)
            {
                var deltaEvent = valueDeltaEvents[i];

                // This works out to min(30 × elapsed, 1). At 60 fps the elapsed time is 1/60,
                // giving 0.5, so the threshold is halved to match the smaller per-tick change. At
                // 30 fps or slower it is 1. A zero elapsed time falls back to 30 and gives 1.
                deltaEvent.thresholdMultiplier = Mathf.Min(ReferenceFrameRate / normalFrameTimeScale, 1f);
                deltaEvent.Compare(deltaValue);
            }

            // Save for next check
            previousDataValue = currentDataValue;
            // The delta is stored so the delta RTPC is sent again only when the change itself
            // changes.
            previousDeltaValue = deltaValue;
        }
    }
}
