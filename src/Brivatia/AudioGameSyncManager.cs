/*
 * Holds a single instance that gathers global RTPC values into an accumulator sized by
 * MaxGlobalRtpcs and sends them on when OnUpdate commits them. Awake must run before any setter,
 * because the accumulator is created there and the setters assume it exists.
 */
using UnityEngine;

namespace brivatia
{
    public class AudioGameSyncManager : MonoBehaviour
    {
        [Header("Config")]
        public int MaxGlobalRtpcs = 64;
        public static AudioGameSyncManager? instance { get; private set; }

        RTPCValueAccumulator? rtpcValueAccumulator;

        public void Awake()
        {
            instance = this;

            rtpcValueAccumulator = new RTPCValueAccumulator(MaxGlobalRtpcs);
        }

        public void OnDestroy()
        {
            instance = null;
        }

        public void SetRtpcValueMax(uint rtpcId, float value)
        {
            rtpcValueAccumulator!.SetRtpcValueMax(rtpcId, value);
        }

        public void SetRtpcValueWithPriority(uint rtpcId, float value, int priority, float priorityRelevance)
        {
            rtpcValueAccumulator!.SetRtpcValueWithPriority(rtpcId, value, priority, priorityRelevance);
        }

        public void OnUpdate()
        {
            rtpcValueAccumulator!.CommitRtpcValues();
        }
    }
}
