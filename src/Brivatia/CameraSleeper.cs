/*
 * Turns a camera off once its transform has stayed within a small distance for several frames in a
 * row. It turns the camera back on when the transform moves, when the animation driver sits
 * between its end values, or when the interaction is in use.
 */
using UnityEngine;

namespace brivatia
{
    public class CameraSleeper : MonoBehaviour
    {
        public Camera unityCamera;

        [Header("Wake camera if interation in use")]
        public CharacterItemInteractionBase interaction;
        public AnimationDriverTransform animDriver;

        [Header("Sleep camera if it doesn't move")]
        public float _movementThreshold = 0.001f;
        public int _sleepOnIdleCount = 4;

        Vector3 lastUpdatedPosition;
        int idleCounter;

        void Update()
        {
            // Squared lengths are compared, so no square root is needed; a threshold of 0.001 is
            // compared against 0.000001.
            bool isIdle = (lastUpdatedPosition - transform.position).sqrMagnitude < _movementThreshold * _movementThreshold;

            if (isIdle)
            {
                // Or doors are actually causing the stationary
                if (animDriver != null)
                {
                    float doorInfo = animDriver.GetCurrentValue();
                    isIdle = doorInfo == 0 || doorInfo == 1;
                }

                if (interaction != null && interaction.IsInUse)
                {
                    isIdle = false;
                }
            }

            if (!isIdle)
            {
                idleCounter = 0;
            }
            else if (idleCounter < _sleepOnIdleCount)
            {
                ++idleCounter;
            }

            // The counter stops at the limit. With the default of 4, the camera turns off on the
            // fourth idle frame in a row and back on at the first frame that is not idle.
            bool active = idleCounter < _sleepOnIdleCount;
            
            if(unityCamera.enabled != active)
            {
                unityCamera.enabled = active;
            }

            // Only update known position if not sleeping - if it falls under the radius over multiple frames its an exit
            if (active)
                lastUpdatedPosition = transform.position;
        }

    }
}
