using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Measures how this transform moves, once per frame after everything has moved, and smooths
    /// it: speed (units per second), direction of travel (unit length; the last one is kept while
    /// standing still) and distance (how far the smoothed motion carried us this frame, so the sum
    /// over frames follows speed). Paused frames (no time passing) are skipped.
    /// </summary>
    public class SmoothVelocity : MonoBehaviour
    {
        [Header("How quickly (seconds) the measured velocity follows the real one")]
        public float dampPeriod = 0.2f;

        public float speed { get; private set; }
        public Vector3 direction { get; private set; } = Vector3.forward;
        public float distance { get; private set; }

        private const float StationarySpeed = 0.0001f;

        private Vector3 lastPosition;
        private Vector3 smoothedVelocity;

        private void OnEnable()
        {
            lastPosition = transform.position;
            smoothedVelocity = Vector3.zero;
            speed = 0.0f;
            distance = 0.0f;
            direction = transform.forward;
        }

        private void LateUpdate()
        {
            float elapsed = Time.deltaTime;
            if (elapsed <= 0.0f)
            {
                distance = 0.0f;
                return;
            }

            Vector3 position = transform.position;
            Vector3 velocity = (position - lastPosition) / elapsed;
            lastPosition = position;

            // Exponential smoothing that does not depend on the frame rate: after dampPeriod the
            // measurement has covered about 63% of a change.
            float blend = dampPeriod > 0.0f ? 1.0f - System.MathF.Exp(-elapsed / dampPeriod) : 1.0f;
            smoothedVelocity = Vector3.Lerp(smoothedVelocity, velocity, blend);

            speed = smoothedVelocity.magnitude;
            if (speed > StationarySpeed)
            {
                direction = smoothedVelocity / speed;
            }
            distance = speed * elapsed;
        }
    }
}
