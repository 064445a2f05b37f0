/*
 * Detects the sample on which a value crosses a threshold, given the current and previous samples.
 * ShouldStart is true only on the sample that enters the compared region, and ShouldStop only on
 * the one that leaves it. Callers that store the previous value therefore get one edge per
 * crossing. A comparison type not listed in a switch returns false from both methods.
 */
using UnityEngine;

namespace brivatia
{
    public static class AudioThresholdComparison
    {
        public static bool ShouldStart(AudioThresholdCompareType comparison, float comparisonValue, float threshold, float previousValue)
        {
            bool shouldStart = false;
            switch (comparison)
            {
                case AudioThresholdCompareType.GreaterThan:

                    // Example: with threshold 5, previous 4 and current 6 give true. The next
                    // call, with previous 6 and current 7, gives false because the value was
                    // already above.
                    shouldStart = comparisonValue > threshold && previousValue <= threshold;
                    break;
                case AudioThresholdCompareType.LessThan:

                    shouldStart = comparisonValue < threshold && previousValue >= threshold;
                    break;
                case AudioThresholdCompareType.Equal:

                    // Mathf.Epsilon is the smallest positive float, so "equal" in practice means
                    // an exact match with the threshold.
                    shouldStart =
                        Mathf.Epsilon > Mathf.Abs(comparisonValue - threshold) &&
                        Mathf.Epsilon <= Mathf.Abs(previousValue - threshold);
                    break;
            }

            return shouldStart;
        }

        public static bool ShouldStop(AudioThresholdCompareType comparison, float comparisonValue, float threshold, float previousValue)
        {
            bool shouldStop = false;
            switch (comparison)
            {
                case AudioThresholdCompareType.GreaterThan:

                    // Stop mirrors start: going from 6 to 5 with threshold 5 stops GreaterThan,
                    // because 5 is no longer above the threshold.
                    shouldStop = comparisonValue <= threshold && previousValue > threshold;
                    break;
                case AudioThresholdCompareType.LessThan:

                    shouldStop = comparisonValue >= threshold && previousValue < threshold;
                    break;
                case AudioThresholdCompareType.Equal:

                    shouldStop =
                        Mathf.Epsilon <= Mathf.Abs(comparisonValue - threshold) &&
                        Mathf.Epsilon > Mathf.Abs(previousValue - threshold);
                    break;
            }

            return shouldStop;
        }
    }
}
