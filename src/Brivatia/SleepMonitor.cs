/*
 * Keeps the last seen position for each index and reports whether a transform moved less than a
 * threshold since the previous call for that index.
 */
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Detect whether or not a series of positions stopped moving
    /// </summary>
    public class SleepMonitor
    {
        private UnityEngine.Vector3[] oldPositions;

        public bool MonitorItem(int index, UnityEngine.Transform item, float minMovement)
        {
            if (oldPositions == null || index >= oldPositions.Length)
            {
                // The first call for an unseen index only records the position and returns false.
                System.Array.Resize(ref oldPositions, index + 1);
                oldPositions[index] = item.position;
                return false;
            }

            Vector3 delta = oldPositions[index] - item.position;
            oldPositions[index] = item.position;
            // Squared lengths are compared, so a minMovement of 0.1 counts a move below 0.01
            // squared as still.
            if (delta.sqrMagnitude < minMovement * minMovement)
            {
                return true;
            }

            return false;
        }

    }
}
