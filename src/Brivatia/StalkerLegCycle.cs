using System;
using UnityEngine;

namespace Brivatia
{
    [Serializable]
    public struct StalkerLegCycle
    {
        /// <summary>
        /// Settings for one gait; cycleDuration covers a full step and the move that follows it.
        /// </summary>
        public float speed; // units per second
        public float cycleDuration; // duration in seconds of the full the cycle (one complete step and move)

        [Range(0, 1)]
        public float liftPeriod;
        public float offsetLeft; // a negative value will move ahead the next cycle of the legs, ordered from left to right
        public float offsetFront; // a negative value will move ahead the next cycle of the legs, ordered from front to back

        public Vector2 hipOffsetScale; // Left/right, Front/back
        public float hipOffsetY;

        [Range(0, 1)]
        public float shrinkAmount;
    }
}
