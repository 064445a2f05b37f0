/*
 * Posts an event each time a sampled value crosses a threshold in the configured direction,
 * optionally comparing the value's magnitude. Compare must be called with every new sample,
 * because it keeps the previous one to detect the crossing. isAllowedToPlay can suppress posting,
 * and thresholdMultiplier scales the threshold.
 */
using System;
using UnityEngine;
using AK.Wwise;

namespace brivatia
{
    [System.Serializable]
    public class ThresholdAudioEventWrapper
    {
        public AudioThresholdCompareType comparison;
        public float threshold;
        public AK.Wwise.Event playEvent;
        public bool absoluteValue;

        public AudioObject audioObject { get; set; }
        public float previousValue { get; private set; }
        public bool isAllowedToPlay { get; set; } = true;
        public float thresholdMultiplier { get; set; } = 1f;

        public void Compare(float value)
        {
            float comparisonValue = absoluteValue ? Mathf.Abs(value) : value;

            // Example: threshold 2 with multiplier 1.5 gives an effective threshold of 3.
            // previousValue updates even while playing is blocked, so a crossing made while
            // blocked is not posted later.
            if (AudioThresholdComparison.ShouldStart(comparison, comparisonValue, threshold * thresholdMultiplier, previousValue) && isAllowedToPlay)
            {
                AudioEventInterface.PostEvent(playEvent, audioObject);
            }

            previousValue = comparisonValue;
        }

        public void StopPlayback()
        {
            AudioEventInterface.StopEvent(playEvent, audioObject);
        }
    }
}
