/*
 * Moves targetToMove back and forth along the line from pointA to pointB, reaching pointB at half
 * the period and returning to pointA at the full period, then repeating. It also measures how far
 * the target and the player entity moved since the previous frame.
 */
using UnityEngine;

namespace brivatia {
    public class AITester : MonoBehaviour {
        public float period = 8;
        public Transform pointA;
        public Transform pointB;
        public Transform targetToMove;

        float timer;

        Vector3 lastPosition = new Vector3();
        Vector3 lastPlayerPosition = new Vector3();

        void Update() {
            float elapsed = Time.deltaTime;

            // A zero or negative period is rejected so the wrap loop below always ends, and a zero
            // frame time skips the frame.
            if (!targetToMove || period <= 0 || elapsed == 0) {
                return;
            }

            timer += elapsed;

            // A loop rather than one subtraction keeps timer in range even after a frame longer
            // than a whole period.
            while (timer >= period) {
                timer -= period;
            }

            float half = period * 0.5f;
            float fraction = 0.0f;

            if (timer > half) {
                // The second half runs the fraction back down: period 8 and timer 6 give 1 - (2 /
                // 4) = 0.5, halfway back to pointA.
                fraction = (timer - half) / half;
                fraction = 1.0f - fraction;
            } else {
                fraction = (timer) / half;
            }

            targetToMove.position = ((pointB.position - pointA.position) * fraction) + pointA.position;

            float dist = (targetToMove.position - lastPosition).magnitude;
            lastPosition = targetToMove.position;

            if (AppManagerSomerville.Helper_PlayerEntity) {
                float playerDist = (AppManagerSomerville.Helper_PlayerEntity.WorldPosition - lastPlayerPosition).magnitude;
                lastPlayerPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            }
        }
    }
}
