/*
 * Eases a beam's local end point toward a target with SmoothDamp, keeping the damping velocity
 * between updates.
 */
using UnityEngine;

namespace brivatia
{
    public class AnimatedBeam
    {
        public Vector3 LiveLocalEnd { get; protected set; }

        private Vector3 currentVelocity = Vector3.zero;

        public void Create(Vector3 localEndPosition)
        {
            LiveLocalEnd = localEndPosition;
        }

        public bool OnUpdate(float elapsed, Vector3 desiredLocalTarget, float dampPeriod, float checkRange)
        {
            LiveLocalEnd = Vector3.SmoothDamp(LiveLocalEnd, desiredLocalTarget, ref currentVelocity, dampPeriod);

            var distance = LiveLocalEnd - desiredLocalTarget;

            // Compares squared lengths to avoid a square root; e.g. checkRange 0.5 passes once the
            // squared gap is at most 0.25.
            return (distance.sqrMagnitude <= (checkRange * checkRange));
        }
    }
}
