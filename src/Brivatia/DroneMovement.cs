/*
 * Drives two separate procedural animations on a transform it is given: a jump that lifts the
 * transform's local position and a jerk that stretches its local Y scale. Each animation
 * alternates between an active phase, marked by a period above zero, and a random idle delay. That
 * delay counts down only while the matching Enabled flag is set. DoUpdate must be called every
 * frame with the transform. It runs the jerk first and then the jump, so the stored transform is
 * already set when UpdateDroneJump writes to it.
 */
using UnityEngine;

namespace brivatia
{
    public class DroneMovement
    {
        public Vector2 _droneJumpHeightRange = new Vector2(0.1f, 1f);

        /// <summary>
        /// Minimum (x) and maximum (y) seconds of idle delay drawn after each jump ends.
        /// </summary>
        public Vector2 _droneNoJumpPeriodRange = new Vector2(0.5f, 3.5f);

        public Vector2 _droneJerkPeriodRange = new Vector2(0.1f, 0.3f);

        public Vector2 _droneJerkHeightRange = new Vector2(0.2f, 0.8f);

        public Vector2 _droneNoJerkPeriodRange = new Vector2(0.3f, 1.3f);

        private float droneJumpTimer;

        private float droneJumpPeriod;

        private float droneJumpHeight;

        private float droneJumpDelayTimer;

        private float droneJerkTimer;

        private float droneJerkPeriod;

        private float droneJerkHeight;

        private float droneJerkDelayTimer;

        private Transform localAnimationParent;

        private const float gravity = 9.8f;

        public bool EnabledJumping { get; set; }

        public bool EnabledJerking { get; set; }

        public void TriggerDroneJump(float period = -1f)
        {
            droneJumpDelayTimer = 0f;
            droneJumpTimer = 0f;
            // A period above zero from the caller is used as given; zero or the default -1 picks a
            // random period of 0.4 to 0.45 seconds.
            droneJumpPeriod = ((period > 0f) ? period : Random.Range(0.4f, 0.45f));
            float launchSpeed = gravity * droneJumpPeriod;
            float halfPeriod = droneJumpPeriod * 0.5f;
            // The height is how far a ballistic arc launched at g*T rises after half the period,
            // which simplifies to 3*g*T*T/8; for T = 0.4 it is 3.92*0.2 - 0.196 = 0.588.
            droneJumpHeight = launchSpeed * halfPeriod - 0.5f * (gravity * (halfPeriod * halfPeriod));
        }

        private void UpdateDroneJump(float elapsed)
        {
            if (droneJumpPeriod > 0f)
            {
                bool finished = false;
                droneJumpTimer += elapsed;
                // Clamping the timer makes the last frame land exactly on the end of the curve
                // before the cycle closes.
                if (droneJumpTimer >= droneJumpPeriod)
                {
                    droneJumpTimer = droneJumpPeriod;
                    finished = true;
                }

                float height = Utils.JumpCurve(droneJumpTimer / droneJumpPeriod) * droneJumpHeight;
                localAnimationParent.localPosition = new Vector3(0f, height, 0f);
                if (finished)
                {
                    // A zero period marks the idle phase, which IsJumping and the next update both
                    // read.
                    droneJumpPeriod = 0f;
                    droneJumpDelayTimer = Random.Range(_droneNoJumpPeriodRange.x, _droneNoJumpPeriodRange.y);
                }
            }
            else if (EnabledJumping)
            {
                droneJumpDelayTimer -= elapsed;
                if (droneJumpDelayTimer <= 0f)
                {
                    TriggerDroneJump();
                }
            }
        }

        private void TriggerDroneJerk()
        {
            droneJerkDelayTimer = 0f;
            droneJerkTimer = 0f;
            droneJerkPeriod = Random.Range(_droneJerkPeriodRange.x, _droneJerkPeriodRange.y);
            droneJerkHeight = Random.Range(_droneJerkHeightRange.x, _droneJerkHeightRange.y);
        }

        public void DoUpdate(float elapsed, Transform animParent)
        {
            // Stored here so that UpdateDroneJump, called at the end, writes to the same
            // transform.
            localAnimationParent = animParent;
            if (droneJerkPeriod > 0f)
            {
                bool finished = false;
                droneJerkTimer += elapsed;
                if (droneJerkTimer >= droneJerkPeriod)
                {
                    droneJerkTimer = droneJerkPeriod;
                    finished = true;
                }

                float stretch = Utils.JumpCurve(droneJerkTimer / droneJerkPeriod) * droneJerkHeight;
                // The Y scale is 1 plus the curve value times the drawn jerk height, while X and Z
                // stay at 1.
                localAnimationParent.localScale = new Vector3(1f, 1f + stretch, 1f);
                if (finished)
                {
                    droneJerkPeriod = 0f;
                    droneJerkDelayTimer = Random.Range(_droneNoJerkPeriodRange.x, _droneNoJerkPeriodRange.y);
                }
            }
            else if (EnabledJerking)
            {
                droneJerkDelayTimer -= elapsed;
                if (droneJerkDelayTimer <= 0f)
                {
                    TriggerDroneJerk();
                }
            }

            UpdateDroneJump(elapsed);
        }

        public bool IsJumping()
        {
            return droneJumpPeriod > 0f;
        }
    }
}
